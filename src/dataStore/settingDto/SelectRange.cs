/*
 * Holds a selection in the score, effect or scale area as start/end pairs that may arrive in
 * either order while a drag is in progress.
 */
namespace Scorerol.dataStore.settingDto
{
    public class SelectRange
    {
        public bool IsScoreSelected;
        public bool IsEffectSelected;
        public bool IsScaleSelected;
        public bool RestrictToSelectedTr;
        public int StartTiming;
        public int EndTiming;
        public double EffectStartPercentValue;
        public double EffectEndPercentValue;
        public int NoteStartNumber;
        public int NoteEndNumber;

        /// <summary>
        /// Returns a copy with each start/end pair swapped where start exceeds end; e.g.
        /// StartTiming 960 and EndTiming 240 come back as 240 and 960.
        /// </summary>
        public SelectRange GetSortedSelectRange()
        {
            // Every field is a value type, so swaps on the clone leave this instance unchanged.
            SelectRange range = (SelectRange)MemberwiseClone();
            if (range.StartTiming > range.EndTiming)
            {
                int buf = range.EndTiming;
                range.EndTiming = range.StartTiming;
                range.StartTiming = buf;
            }
            if (range.EffectStartPercentValue > range.EffectEndPercentValue)
            {
                double buf = range.EffectEndPercentValue;
                range.EffectEndPercentValue = range.EffectStartPercentValue;
                range.EffectStartPercentValue = buf;
            }
            if (range.NoteStartNumber > range.NoteEndNumber)
            {
                int buf = range.NoteEndNumber;
                range.NoteEndNumber = range.NoteStartNumber;
                range.NoteStartNumber = buf;
            }

            return range;
        }
    }
}
