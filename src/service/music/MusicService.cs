/*
 * Service helpers that read and write the shared in-memory dataset in StaticStore.DbInstance,
 * covering its bar, track, note, effect, setting and sysex tables. MusicServiceBase holds bar and
 * track bookkeeping: bars are numbered by taking the highest existing number plus one, and lookups
 * by timing treat each bar as the half-open range from START_TIMING up to but not including
 * END_TIMING. DisplayService builds on those helpers to return what falls inside a visible timing
 * window. For bars and effect values it adds rows that are never put in the tables, so the
 * returned list spans the whole window. Several lookups use Single, so they throw unless exactly
 * one row matches.
 */
namespace Scorerol.service.music
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Data;
    using Scorerol.dataStore;
    using static Scorerol.dataStore.MusicDb;

    public class MusicServiceBase
    {
        /// <summary>
        /// The new bar takes the next free bar number, so bars added in timing order keep numbers
        /// and positions aligned.
        /// </summary>
        protected static void AddBar(int startTiming, int endTiming, sbyte harmoney, int note, int meter)
        {
            BARRow newRow = StaticStore.DbInstance.BAR.NewBARRow ();
            newRow.BAR_NUMBER = GetFollowBarNumber ();
            newRow.START_TIMING = startTiming;
            newRow.END_TIMING = endTiming;
            newRow.HARMONEY = harmoney;
            newRow.NOTE = note;
            newRow.METER = meter;

            StaticStore.DbInstance.BAR.AddBARRow (newRow);
        }

        protected static int GetBarNumber(int timing)
        {
            // Single throws if no bar covers the timing or if two bars overlap it; GetBarByTiming
            // is the non-throwing variant.
            int result = StaticStore.DbInstance.BAR.Single (x => x.START_TIMING <= timing && x.END_TIMING > timing).BAR_NUMBER;
            return result;
        }

        /// <summary>
        /// Returns the highest bar number plus one, or 0 for an empty table; for example, bars 0, 1
        /// and 2 give 3.
        /// </summary>
        protected static int GetFollowBarNumber()
        {
            EnumerableRowCollection<int> orderedBar = from bar in StaticStore.DbInstance.BAR
                                  select bar.BAR_NUMBER;

            int followNumber = 0;
            if (orderedBar.Count () > 0) {
                followNumber = orderedBar.Max () + 1;
            }

            return followNumber;
        }

        public static BARRow GetBar(int barNum)
        {
            BARRow bar = StaticStore.DbInstance.BAR.Single (x => x.BAR_NUMBER.Equals (barNum));
            return bar;
        }

        /// <summary>
        /// A timing past every stored bar, or in a gap, falls back to the highest-numbered bar
        /// instead of failing.
        /// </summary>
        protected static BARRow GetBarByTiming(int timing)
        {
            BARRow bar = StaticStore.DbInstance.BAR.FirstOrDefault (x => x.START_TIMING <= timing && x.END_TIMING > timing);

            if (bar == null) {
                bar = GetDefaultBar();
            }

            return bar;
        }

        /// <summary>
        /// The default is the bar with the highest number; with no bars this asks for bar -1, and
        /// Single throws.
        /// </summary>
        protected static BARRow GetDefaultBar()
        {
            int barNum = GetFollowBarNumber() - 1;
            BARRow result = GetBar (barNum);

            return result;
        }

        protected static BARRow GetLastBar()
        {
            return GetBar (GetFollowBarNumber() - 1);
        }

        public static TRACKRow GetTrack(int num)
        {
            var track = from tr in StaticStore.DbInstance.TRACK
                        where tr.TRACK_NUMBER.Equals (num)
                        select tr;

            return track.Single ();
        }

        public static bool CheckTrackExistence(int num)
        {
            var track = from tr in StaticStore.DbInstance.TRACK
                        where tr.TRACK_NUMBER.Equals (num)
                        select tr;

            return track.Count () > 0;
        }

        /// <summary>
        /// Uses the lowest track number from 0 to 31 that has no row yet. The byte and sbyte casts
        /// keep only the low 8 bits, so an out-of-range channel such as 200 is stored as -56.
        /// </summary>
        public static int AddTrack(string portName, int msb, int lsb, int programNumber, string instName, int ch)
        {
            int trackNum = 0;
            for (int i = 0; i < 32; i++) {
                if (!CheckTrackExistence (i)) {
                    trackNum = i;
                    break;
                }
            }

            TRACKRow newTrack = StaticStore.DbInstance.TRACK.NewTRACKRow();
            newTrack.TRACK_NUMBER = trackNum;
            newTrack.INST_MSB = (byte)msb;
            newTrack.INST_LSB = (byte)lsb;
            newTrack.INST_PROGRAM_NUMBER = (byte)programNumber;
            newTrack.PORT_NAME = portName;
            newTrack.INST_NAME = instName;
            newTrack.CH = (sbyte)ch;
            StaticStore.DbInstance.TRACK.AddTRACKRow (newTrack);

            return trackNum;
        }

        /// <summary>
        /// Gives the latest note-off timing or effect timing, whichever is larger, and 0 when both
        /// tables are empty.
        /// </summary>
        public static int GetLastNoteOrEffect()
        {
            int result = 0;

            var noteOff = from note in StaticStore.DbInstance.NOTE
                          select note.NOTE_OFF_TIMING;

            if (noteOff.Count () > 0) {
                result = noteOff.Max ();
            }

            var effect = from eff in StaticStore.DbInstance.EFFECT
                         select eff.TIMING;

            if (effect.Count () > 0) {
                result = Math.Max (result, effect.Max ());
            }

            return result;
        }

        public static List<TRACKRow> GetAllTracks()
        {
            var tracks = from tr in StaticStore.DbInstance.TRACK
                         orderby tr.TRACK_NUMBER
                         select tr;

            return tracks.ToList();
        }

        /// <summary>
        /// Gives the lowest track number; with no tracks, indexing the empty array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static int GetTopTrackNum()
        {
            int result = (from tr in StaticStore.DbInstance.TRACK
                          orderby tr.TRACK_NUMBER
                          select tr).ToArray()[0].TRACK_NUMBER;

            return result;
        }

        /// <summary>
        /// Expects exactly one setting row; Single throws on none or several.
        /// </summary>
        public static int GetInitTempo()
        {
            var result = from set in StaticStore.DbInstance.SETTING
                         select set.INIT_TEMPO;

            return result.Single();
        }
    }

    public class DisplayService : MusicServiceBase
    {
        public static List<NOTERow> GetDisplayNotes(int startTiming, int endTiming, int trackNum)
        {
            // Keeps notes that overlap the window, with a note-on at or before its end and a
            // note-off after its start. Ordering by a bool puts false first, so other tracks'
            // notes come before those of trackNum, and the stable sort keeps table order within
            // each group.
            var noteList = from note in StaticStore.DbInstance.NOTE
                           where note.NOTE_ON_TIMING <= endTiming && note.NOTE_OFF_TIMING > startTiming
                           orderby note.TRACK_NUMBER == trackNum
                           select note;

            List<NOTERow> result = noteList.ToList();

            return result;
        }

        /// <summary>
        /// When no stored bar overlaps the window, the list starts from the highest-numbered bar.
        /// </summary>
        public static List<BARRow> GetDisplayingBar(int startTiming, int endTiming)
        {
            var barList = from bar in StaticStore.DbInstance.BAR
                          where bar.START_TIMING <= endTiming && bar.END_TIMING > startTiming
                          select bar;

            List<BARRow> bars = barList.ToList();
            BARRow defaultBar = GetDefaultBar ();

            if (bars.Count == 0) {
                bars.Add (defaultBar);
            }

            // Keeps appending bars, each repeating the previous one's length, until one ends at or
            // after endTiming. For example, a last bar of 1920 to 3840 with endTiming 8000 adds
            // 3840 to 5760, 5760 to 7680 and 7680 to 9600. These rows come from NewBARRow but are
            // never added to the table.
            while (bars[bars.Count - 1].END_TIMING < endTiming) {
                BARRow lastBar = bars[bars.Count - 1];
                BARRow newBar = StaticStore.DbInstance.BAR.NewBARRow ();

                newBar.BAR_NUMBER = lastBar.BAR_NUMBER + 1;
                newBar.HARMONEY = lastBar.HARMONEY;
                newBar.METER = lastBar.METER;
                newBar.NOTE = lastBar.NOTE;
                newBar.START_TIMING = lastBar.END_TIMING;

                newBar.END_TIMING = lastBar.END_TIMING + lastBar.END_TIMING - lastBar.START_TIMING;

                bars.Add (newBar);
            }

            return bars;
        }

        /// <summary>
        /// Matches on KEY minus CHROMATIC_TYPE, so a row with KEY 61 and CHROMATIC_TYPE 1 matches
        /// noteNumber 60. Returns null when no note of that track sounds at the timing.
        /// </summary>
        public static NOTERow GetNote(int timing, int track, int noteNumber)
        {
            var note = from note2 in StaticStore.DbInstance.NOTE
                       where note2.KEY - note2.CHROMATIC_TYPE == noteNumber
                           && note2.TRACK_NUMBER == track
                           && note2.NOTE_ON_TIMING <= timing
                           && note2.NOTE_OFF_TIMING > timing
                       select note2;

            return note.FirstOrDefault();
        }

        public static List<EFFECTRow> GetEffects(int track, int effectNum, int startTiming, int endTiming)
        {
            // Because && binds tighter than ||, effect number -3 matches rows from any track when
            // -3 is requested; other numbers must match both the track and the number.
            var effect = from eff in StaticStore.DbInstance.EFFECT
                         where (eff.TRACK_NUMBER == track && eff.EFFECT_NUMBER == effectNum || eff.EFFECT_NUMBER == -3 && effectNum == -3)  && eff.TIMING >= startTiming && eff.TIMING <= endTiming
                         orderby eff.TIMING
                         select eff;

            var before = from eff in StaticStore.DbInstance.EFFECT
                         where (eff.TRACK_NUMBER == track && eff.EFFECT_NUMBER == effectNum || eff.EFFECT_NUMBER == -3 && effectNum == -3) && eff.TIMING < startTiming
                         orderby eff.TIMING descending
                         select eff;

            // The value in force at startTiming is the latest earlier event's value. Without one,
            // it falls back to a per-number default: a track's initial field, the setting tempo or
            // a fixed constant, and 0 for any number not listed.
            int beforeValue = 0;

            if (before.Count () > 0) {
                beforeValue = before.ToArray ()[0].VALUE;
            } else {
                switch (effectNum) {
                    case 8:
                    case 9:
                    case 92:
                        beforeValue = 0;
                        break;
                    case 7:
                        beforeValue = MusicServiceBase.GetTrack(track).INIT_VOLUME;
                        break;
                    case 10:
                        beforeValue = MusicServiceBase.GetTrack (track).INIT_PAN;
                        break;
                    case 93:
                        beforeValue = MusicServiceBase.GetTrack (track).INIT_CHORUS;
                        break;
                    case 91:
                        beforeValue = MusicServiceBase.GetTrack (track).INIT_REVERB;
                        break;
                    case 11:
                        beforeValue = 127;
                        break;
                    case -2:
                        beforeValue = 8191;
                        break;
                    case -3:
                        beforeValue = MusicServiceBase.GetInitTempo ();
                        break;
                }
            }

            // The result is a synthetic row at startTiming, then the in-range events in timing
            // order, then a synthetic row at endTiming repeating the last value. For example, a
            // window of 0 to 960 with one event at 480 of value 100 gives (0, prior), (480, 100),
            // (960, 100).
            List<EFFECTRow> result = new List<EFFECTRow> ();
            EFFECTRow firstRow = StaticStore.DbInstance.EFFECT.NewEFFECTRow ();

            firstRow.TIMING = startTiming;
            firstRow.VALUE = beforeValue;

            result.Add (firstRow);

            foreach (EFFECTRow eff in effect) {
                result.Add (eff);
            }

            EFFECTRow lastRow = StaticStore.DbInstance.EFFECT.NewEFFECTRow ();
            int lastVal = result.Last ().VALUE;

            lastRow.TIMING = endTiming;
            lastRow.VALUE = lastVal;
            result.Add (lastRow);

            return result;
        }

        /// <summary>
        /// The end of the highest-numbered bar; throws when there are no bars.
        /// </summary>
        public static int GetLastBarTiming()
        {
            int number = GetFollowBarNumber();
            return GetBar(number - 1).END_TIMING;
        }

        /// <summary>
        /// DataTable.Copy duplicates structure and rows, so changes to the returned table do not
        /// reach the shared dataset.
        /// </summary>
        public static SYSEXDataTable GetSysExTableCopy()
        {
            return (SYSEXDataTable)StaticStore.DbInstance.SYSEX.Copy ();
        }
    }
}
