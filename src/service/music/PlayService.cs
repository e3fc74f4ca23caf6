/*
 * Selects score rows for playback. Three queries return the note-ons, note-offs and effects within
 * a window around a given timing, leaving out muted tracks, and getLastNoteOff gives the timing at
 * which playback ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Scorerol.dataStore;
using static Scorerol.dataStore.MusicDb;
using Scorerol.service.generalStatus;
using Scorerol.ui.common.callBack;

namespace Scorerol.service.music
{
    /// <summary>
    /// 楽譜データを再生用に加工します
    /// </summary>
    public class PlayService : MusicServiceBase
    {
        #region 定数

        // シグナル準備で参照する拍数
        private const int TARGET_TIMING = 1000;
        #endregion

        #region 公開メソッド

        /// <summary>
        /// Returns the HARMONEY value of the row that GetBarByTiming finds for the given timing.
        /// </summary>
        public static int GetHarmoneyKey(int timing)
        {
            var targetRow = GetBarByTiming(timing);
            return targetRow.HARMONEY;
        }

        /// <summary>
        /// ノートオフ対象のNOTERowを取得します
        /// </summary>
        /// <param name="currentTiming"></param>
        /// <param name="muteList"></param>
        public static List<NOTERow> GetNoteOffCache(int currentTiming, List<int> muteList)
        {
            // The query runs on a copy of the NOTE table. Note-offs are kept when they fall
            // strictly between currentTiming - 1000 and currentTiming + 2000, for example 4001
            // through 6999 for a timing of 5000. The span behind the position means signals
            // delayed by their add time are still in the cache when playback reaches them.
            var queryResult = ((NOTEDataTable)StaticStore.DbInstance.NOTE.Copy()).Where(note => note.NOTE_OFF_TIMING > currentTiming - TARGET_TIMING
                                                            && note.NOTE_OFF_TIMING < currentTiming + 2000
                                                            && !muteList.Contains(note.TRACK_NUMBER));
            return queryResult.ToList();
        }

        /// <summary>
        /// ノートオン対象のNOTERowを取得します
        /// </summary>
        /// <param name="currentTiming"></param>
        /// <param name="muteList"></param>
        public static List<NOTERow> GetNoteOnCache(int currentTiming, List<int> muteList)
        {
            // Note-ons look one TARGET_TIMING further ahead than note-offs: for a timing of 5000
            // the range is 4001 through 7999.
            var targetTiming = currentTiming + TARGET_TIMING;
            var queryResult = ((NOTEDataTable)StaticStore.DbInstance.NOTE.Copy()).Where(note => note.NOTE_ON_TIMING > currentTiming - TARGET_TIMING
                                                            && note.NOTE_ON_TIMING < targetTiming + 2000
                                                            && !muteList.Contains(note.TRACK_NUMBER));
            return queryResult.ToList();
        }

        public static List<EFFECTRow> GetEffectCache(int currentTiming, List<int> muteList)
        {
            var targetTiming = currentTiming + TARGET_TIMING;
            // Effects use the same window as note-ons, including the tempo changes that playback
            // applies. Tempo (-3) is stored on track 0 but applies to all tracks, so no mute
            // leaves it out.
            var queryResult = ((EFFECTDataTable)StaticStore.DbInstance.EFFECT.Copy()).Where(eff => eff.TIMING > currentTiming - TARGET_TIMING && eff.TIMING < targetTiming + 2000
                                                            && (!muteList.Contains(eff.TRACK_NUMBER) || eff.EFFECT_NUMBER == -3));
            return queryResult.ToList();
        }

        /// <summary>
        /// SYSEXを取得します
        /// </summary>
        public static List<SYSEXRow> GetAllSysEx()
        {
            // The rows are returned in ascending ORDER.
            var query = StaticStore.DbInstance.SYSEX.OrderBy(sys => sys.ORDER);
            return query.ToList();
        }

        /// <summary>
        /// 最後の音のnote_offが何拍目か
        /// </summary>
        public static int getLastNoteOff()
        {
            // The end timing is the latest note-off (0 when there are no notes), plus the largest
            // track TIME, plus a margin of 300. For example, a last note-off of 2000 and TIME
            // values of 50 and 80 give 2000 + 80 + 300 = 2380. MusicPlayer stops once
            // CurrentTiming reaches this value.
            var endTiming = 0;
            var endTimingList = StaticStore.DbInstance.NOTE.Select(note => note.NOTE_OFF_TIMING);
            if (endTimingList.Count() > 0)
            {
                endTiming = endTimingList.Max();
            }
            var trackList = GetAllTracks();
            var endTrackSound = 0;
            foreach (var endTrack in trackList)
            {
                endTrackSound = Math.Max(endTrackSound, endTrack.TIME);
            }
            return endTiming + endTrackSound + 300;
        }

        #endregion
    }
}
