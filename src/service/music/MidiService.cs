/*
 * Runs static LINQ queries over the tables of StaticStore.DbInstance. ToList runs each query at
 * call time, so each call returns a new list of the matching row objects.
 */
using System.Collections.Generic;
using System.Linq;
using Scorerol.dataStore;
using static Scorerol.dataStore.MusicDb;

namespace Scorerol.service.music
{
    public class MidiService : MusicServiceBase
    {
        public static List<BARRow> GetAllBar()
        {
            // Returns every bar row, with no filtering or sorting.
            var res = from bar in StaticStore.DbInstance.BAR select bar;

            return res.ToList();
        }

        /// <summary>
        /// Matches on note-on timing within the half-open range [barStart, barEnd), so barStart 0
        /// and barEnd 1920 take timings 0 through 1919. A note that starts before barStart is
        /// excluded even if it sounds into the range.
        /// </summary>
        public static List<NOTERow> GetNotesOfTrack(int trackNum, int barStart, int barEnd)
        {
            var res = from note in StaticStore.DbInstance.NOTE
                      where note.NOTE_ON_TIMING >= barStart
                      && note.NOTE_ON_TIMING < barEnd
                      && note.TRACK_NUMBER == trackNum
                      select note;

            return res.ToList();
        }

        /// <summary>
        /// Uses the same half-open range as GetNotesOfTrack, but on the effect's TIMING.
        /// </summary>
        public static List<EFFECTRow> GetEffectsOfTrack(int trackNum, int barStart, int barEnd)
        {
            var res = from eff in StaticStore.DbInstance.EFFECT
                where eff.TIMING >= barStart
                      && eff.TIMING < barEnd
                      && eff.TRACK_NUMBER == trackNum
                select eff;

            return res.ToList();
        }

        /// <summary>
        /// Filters only on effect number -3, across all tracks and timings.
        /// </summary>
        public static List<EFFECTRow> GetTempo()
        {
            var res = from eff in StaticStore.DbInstance.EFFECT
                where eff.EFFECT_NUMBER == -3
                select eff;

            return res.ToList();
        }

    }
}
