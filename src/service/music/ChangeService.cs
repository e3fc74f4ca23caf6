/*
 * Edits the song data held in StaticStore.DbInstance: notes, effects, bars, tracks,
 * system-exclusive rows and the setting row. It also keeps the undo history as copies of that
 * data. Editing methods change rows in place and do not record anything themselves. Commit then
 * removes notes that start before 0, trims and regrows trailing bars to fit the content, drops
 * redo states and appends a copy of the data to History. Note edits go through AvoidConflict,
 * hasConflict and checkRightConflict, which shift a note one tick at a time until no other note on
 * the same track with the same KEY minus CHROMATIC_TYPE overlaps it. DeleteTrack removes a track's
 * notes, its effects except number -3, and its system-exclusive rows.
 */
using Scorerol.dataStore;
using Scorerol.dataStore.settingDto;
using Scorerol.io.music;
using Scorerol.io.music.midi.dto.comparer;
using Scorerol.service.generalStatus;
using System;
using System.Collections.Generic;
using System.Linq;
using NOTERow = Scorerol.dataStore.MusicDb.NOTERow;
using EFFECTRow = Scorerol.dataStore.MusicDb.EFFECTRow;
using SYSEXRow = Scorerol.dataStore.MusicDb.SYSEXRow;

namespace Scorerol.service.music
{
    /// <summary>
    /// All members are static and act on whichever song StaticStore.DbInstance holds at the moment.
    /// Only NewMusic calls Commit, so after any other edit the caller must call Commit for the
    /// change to become an undo step.
    /// </summary>
    public class ChangeService:MusicServiceBase
    {
        /// <summary>
        /// コミットをする。
        /// </summary>
        public static void Commit()
        {
            // 開始位置が0未満のNoteを削除
            NOTERow[] removeNotes = Scorerol.dataStore.StaticStore.DbInstance.NOTE.Where(note => note.NOTE_ON_TIMING < 0).ToArray<NOTERow>();

            // The notes were copied into an array first, because removing rows from the table
            // while enumerating that same table would break the enumeration. These removals happen
            // before the bar steps, so both bar steps see the pruned note set.
            foreach (NOTERow note in removeNotes)
            {
                StaticStore.DbInstance.NOTE.RemoveNOTERow(note);
            }

            //不要な小節を削除
            deleteEmptyBar();

            // デフォルト小節生成
            makeDefaultBars(GetLastNoteOrEffect());

            // Undoポインタよりうしろをすべて削除
            StaticStore.History.RemoveRange(StaticStore.NextUndoPointer + 1, StaticStore.History.Count - (StaticStore.NextUndoPointer) - 1);

            //履歴保存
            StaticStore.History.Add((MusicDb)StaticStore.DbInstance.Copy());
            // Before the add, every snapshot after the pointer was removed, so any redo states are
            // lost once a new edit commits. For example, with 6 snapshots and the pointer at 3,
            // indices 4 and 5 are dropped, the new copy lands at index 4 and the pointer becomes
            // 4.
            StaticStore.NextUndoPointer = StaticStore.History.Count - 1;

            // History holds at most 500 snapshots. When the 501st is added, the oldest is dropped.
            // Every index then shifts down by one, so the pointer is decremented to stay on the
            // newest entry (500 becomes 499).
            if (StaticStore.History.Count > 500)
            {
                StaticStore.History.RemoveAt(0);
                StaticStore.NextUndoPointer--;
            }

            //ファイル変更中
            StaticStore.fileClosable = false;
        }

        /// <summary>
        /// 指定楽器で新規作成
        /// </summary>
        /// <param name="defaultTrackName"></param>
        /// <param name="inst"></param>
        public static void NewMusic(string defaultTrackName, InstrumentCatalog inst)
        {
            // Dbを新規生成
            StaticStore.DbInstance = new MusicDb();
            // 前の曲へはUndoで戻れないように履歴をクリアしておく
            StaticStore.History.Clear();
            // A pointer of -1 makes the first Commit remove nothing: with an empty History,
            // RemoveRange(0, 0 - (-1) - 1) removes 0 items. The first snapshot then lands at index
            // 0.
            StaticStore.NextUndoPointer = -1;

            // デフォルトトラックを代入
            for (int i = 0; i < 10; ++i)
            {
                // Each of the ten tracks gets the same instrument taken from inst. The loop index
                // is passed as the last argument, and the same index, 0 through 9, is added to the
                // visible list.
                AddTrack(defaultTrackName,
                    inst.MSB,
                    inst.LSB,
                    inst.ProgramNumber,
                    inst.Name,
                    i);

                // トラック1〜10を可視にセット
                GeneralStatusService.GetVisibleList().Add(i);
            }

            // SETTINGを代入
            MusicDb.SETTINGRow settingRow = StaticStore.DbInstance.SETTING.NewSETTINGRow();
            // Exactly one SETTING row is created. ChangeInitTempo reads this table with Single(),
            // which throws if the table holds no row or more than one.
            StaticStore.DbInstance.SETTING.AddSETTINGRow(settingRow);

            // 小節符を二つ生成
            AddBar(-576, // 開始位置 
                0, // 終了位置
                0, // ハーモニー
                1, // 拍子割
                1  // 拍子
                );
            // The first bar runs from -576 to 0 as 1/1, and this bar runs from 0 to 576 as 4/4.
            // Both are 576 ticks long, which matches the length formula in ChangeMetronome: 576 *
            // 4 / 4 = 576 and 576 * 1 / 1 = 576.
            AddBar(0, // 開始位置
                576, // 終了位置
                0, // ハーモニー
                4, // 拍子割
                4 // 拍子
                );

            // Commit stores this empty song as the first undo snapshot. It also regrows bars
            // through makeDefaultBars, so the song starts with at least these two bars.
            Commit(); // 履歴保存

            // This call must come after Commit, because Commit sets fileClosable to false on every
            // call.
            HistoryService.SetfileClosable(true); // ファイルを切り替えられる状態にする
        }

        /// <summary>
        /// Creates bars up to timing first, so that a bar exists there. The key is then set on
        /// every bar whose end is after timing, so the bar containing timing and all later bars
        /// change. With bars 0-576 and 576-1152 and timing 600, only the second bar and later bars
        /// change.
        /// </summary>
        public static void ChangeHarmoney(int timing, int harmoneyKey)
        {
            // Without this call, a timing beyond the last bar would match no bar and the change
            // would be lost.
            makeDefaultBars(timing);

            var bars = StaticStore.DbInstance.BAR.Where(bar => bar.END_TIMING > timing);

            foreach (MusicDb.BARRow row in bars)
            {
                row.HARMONEY = (sbyte)harmoneyKey;
            }
        }

        /// <summary>
        /// Keeps the key of the bar that GetBarByTiming returns for timing. It then removes every
        /// bar ending after timing and appends one bar with the new meter. Later bars are regrown
        /// by Commit as copies of that new bar.
        /// </summary>
        public static void ChangeMetronome(int timing, int meter, int note)
        {
            makeDefaultBars(timing);

            int harmoney = GetBarByTiming(timing).HARMONEY;

            var bars = StaticStore.DbInstance.BAR.Where(
                bar => bar.END_TIMING > timing);

            // The bars are copied into an array before removal, so the lazy query is not
            // enumerated while the BAR table changes.
            var removeBars = bars.ToArray<MusicDb.BARRow>();

            foreach (var bar in removeBars)
            {
                StaticStore.DbInstance.BAR.RemoveBARRow(bar);
            }

            // 小節を追加
            int lastTiming = GetLastBar().END_TIMING;

            // The new bar starts where the remaining last bar ends. With bars 0-576 and 576-1152
            // and timing 700, the second bar is removed and the new bar starts at 576. The length
            // uses integer arithmetic with the multiplication first: 3/4 gives 1728 / 4 = 432
            // ticks, 6/8 gives 3456 / 8 = 432, and 3/16 gives 108.
            AddBar(lastTiming, // 開始位置
                    lastTiming + 576 * meter / note, // 終了位置
                    (sbyte)harmoney, // ハーモニー
                    note, // 拍子割
                    meter // 拍子
                  );
        }

        /// <summary>
        /// デフォルトの小節を生成する
        /// </summary>
        private static void makeDefaultBars(int timing)
        {
            MusicDb.BARRow defaultBar = GetDefaultBar();

            // ノートの最終位置の小節まで生成
            while (GetBar(GetFollowBarNumber() - 1).END_TIMING <= timing)
            {
                // GetFollowBarNumber() - 1 is the number of the current last bar. Each pass
                // appends a copy of that bar directly after it. The loop uses <=, so a timing
                // exactly on the last bar's end still adds one more bar: for example, a last bar
                // of 576-1152 with timing 1152 adds 1152-1728.
                MusicDb.BARRow lastBar = GetBar(GetFollowBarNumber() - 1);
                MusicDb.BARRow newBar = StaticStore.DbInstance.BAR.NewBARRow();

                newBar.BAR_NUMBER = GetFollowBarNumber();
                newBar.HARMONEY = lastBar.HARMONEY;
                newBar.METER = lastBar.METER;
                newBar.NOTE = lastBar.NOTE;
                newBar.START_TIMING = lastBar.END_TIMING;
                // The new bar keeps the last bar's length. For example, a last bar of 576-1152
                // produces 1152-1728.
                newBar.END_TIMING = lastBar.END_TIMING + lastBar.END_TIMING - lastBar.START_TIMING;

                StaticStore.DbInstance.BAR.AddBARRow(newBar);
            }
        }

        /// <summary>
        /// 新しくノートを挿入
        /// </summary>
        /// <param name="timing"></param>
        /// <param name="gatetime"></param>
        /// <param name="velocity"></param>
        /// <param name="track"></param>
        /// <param name="key"></param>
        public static NOTERow GetNewNoteForInsert(int timing, int gatetime, int velocity, int track,
                int key, common.ChromaticType chromaticKey)
        {
            // The row is created but not added to the table. The caller adds it with
            // InsertNewNote, usually after deciding where it fits. The note ends at timing +
            // gatetime.
            NOTERow newNote = StaticStore.DbInstance.NOTE.NewNOTERow();

            newNote.TRACK_NUMBER = track;
            newNote.NOTE_ON_TIMING = timing;
            newNote.NOTE_OFF_TIMING = timing + gatetime;
            newNote.VELOCITY = (sbyte)velocity;
            newNote.KEY = (sbyte)key;
            newNote.CHROMATIC_TYPE = (sbyte)chromaticKey;

            return newNote;
        }

        /// <summary>
        /// ノートを挿入する
        /// </summary>
        /// <param name="note"></param>
        public static void InsertNewNote(NOTERow note)
        {
            // Adds the row without any overlap check. Callers that need overlaps resolved run
            // AvoidConflict on the inserted notes afterwards.
            StaticStore.DbInstance.NOTE.AddNOTERow(note);
        }

        /// <summary>
        /// ノーツ挿入時のコンフリクト避け
        /// </summary>
        /// <param name="notes"></param>
        public static void AvoidConflict(List<NOTERow> notes)
        {
            // Notes are handled one at a time in comparer order. Each note is checked against the
            // table as earlier notes already left it.
            notes.Sort(new NoteEndTimingComparer());

            // 終了が早い順に終了時を縮めていく。
            foreach (NOTERow note in notes)
            {
                // The direction is chosen once per note. If another matching note starts before
                // this note's end and ends at or after it, the note moves left; otherwise it moves
                // right. For example, with this note at 100-200 and another at 150-300, the note
                // moves left until it sits at 50-150, where the end touching the other note's
                // start no longer counts as an overlap.
                bool flg = checkRightConflict(note.NOTE_ON_TIMING, note.NOTE_OFF_TIMING, note.KEY, note.TRACK_NUMBER, note.NID, note.CHROMATIC_TYPE);

                // On and off timings shift together, so the note keeps its length. A note pushed
                // left past 0 is later deleted by Commit, which removes notes that start before 0.
                // Each loop pass rescans all notes.
                while (hasConflict(note.NOTE_ON_TIMING, note.NOTE_OFF_TIMING, note.KEY, note.TRACK_NUMBER, note.NID, note.CHROMATIC_TYPE))
                {
                    if(flg)
                    {
                        note.NOTE_OFF_TIMING -= 1;
                        note.NOTE_ON_TIMING -= 1;
                    }
                    else
                    {
                        note.NOTE_OFF_TIMING += 1;
                        note.NOTE_ON_TIMING += 1;
                    }
                }
            }
        }

        /// <summary>
        /// 指定ノーツが被っているかどうかを判定
        /// </summary>
        /// <param name="startTiming"></param>
        /// <param name="endTiming"></param>
        /// <param name="noteNum"></param>
        /// <param name="trackNum"></param>
        /// <param name="nid"></param>
        /// <returns></returns>
        private static bool hasConflict(int startTiming, int endTiming, int noteNum, int trackNum, long nid, int chromatic)
        {

            // IDが違う音のうち、同じトラック、同じ音階
            var notesQuery
                = from note in StaticStore.DbInstance.NOTE
                  where note.TRACK_NUMBER == trackNum && note.KEY - note.CHROMATIC_TYPE == noteNum - chromatic && note.NID != nid

                  && (
                          // 音符始点が自身の終端前、音符終点が自身の終端以降
                          note.NOTE_ON_TIMING < endTiming && note.NOTE_OFF_TIMING >= endTiming
                          // 音符始点が自身の始点以前、音符終点が自身の始点より後
                       || note.NOTE_ON_TIMING <= startTiming && note.NOTE_OFF_TIMING > startTiming
                          // 音符が自身の内側に収まっている
                       || note.NOTE_ON_TIMING >= startTiming && note.NOTE_OFF_TIMING <= endTiming
                          // 音符が自身を包含している
                       || note.NOTE_OFF_TIMING >= endTiming && note.NOTE_ON_TIMING <= startTiming
                    )
                  select note;

            // The four clauses cover another note overlapping this note's end, overlapping its
            // start, lying inside it, or containing it. Touching intervals match none of them:
            // with this note at 100-200, a note at 200-300 or at 0-100 is not a conflict. The note
            // itself is excluded by its NID.
            return notesQuery.Count() > 0;
        }

        /// <summary>
        /// 側のみチェック
        /// </summary>
        /// <param name="startTiming"></param>
        /// <param name="endTiming"></param>
        /// <param name="noteNum"></param>
        /// <param name="trackNum"></param>
        /// <returns></returns>
        private static bool checkRightConflict(int startTiming, int endTiming, int noteNum, int trackNum, long nid, int chromatic)
        {
            // IDが違う音のうち、同じトラック、同じ音階
            var notesQuery
                = from note in StaticStore.DbInstance.NOTE
                  where note.TRACK_NUMBER == trackNum && note.KEY -  note.CHROMATIC_TYPE == noteNum - chromatic && note.NID != nid

                  && (
                          // 音符始点が自身の終端前   
                                 //音符終点が自身の終端以降
                          note.NOTE_ON_TIMING < endTiming && (note.NOTE_OFF_TIMING >= endTiming)
                        
                    )
                  select note;

            // Checks only the first clause of hasConflict: true when another matching note starts
            // before endTiming and lasts to endTiming or beyond.
            return notesQuery.Count() > 0;
        }

        /// <summary>
        /// 選択されたノーツを削除する
        /// </summary>
        /// <param name="notes"></param>
        public static void DeleteNotes(List<NOTERow> notes)
        {
            // The loop runs over the caller's list rather than over the table, so removing rows
            // inside the loop is fine.
            foreach (NOTERow note in notes)
            {
                StaticStore.DbInstance.NOTE.RemoveNOTERow(note);
            }
        }

        /// <summary>
        /// 選択されたエフェクトを削除する
        /// </summary>
        /// <param name="effects"></param>
        public static void DeleteEffects(List<EFFECTRow> effects)
        {
            // As with DeleteNotes, only the caller's list is enumerated, so the EFFECT table can
            // change inside the loop.
            foreach (EFFECTRow eff in effects)
            {
                StaticStore.DbInstance.EFFECT.RemoveEFFECTRow(eff);
            }
        }

        /// <summary>
        /// 含まれているから要素のない小節を削除する
        /// </summary>
        private static void deleteEmptyBar()
        {
            // Keeps the bars needed to reach the last note or effect, and removes bars that start
            // after that point. Commit then calls makeDefaultBars, which regrows bars as copies of
            // the last remaining bar.
            int lastTiming = GetLastNoteOrEffect();

            // n-1拍子とたたき時間を比較
            var barsQuery
                = from bar in StaticStore.DbInstance.BAR
                  select bar;

            MusicDb.BARRow[] bars = barsQuery.ToArray<MusicDb.BARRow>();

            // Walks backwards, comparing each bar with the one before it in table order. bars[0]
            // is never the bar being tested, and an empty or single-bar table skips the loop.
            for (int i = bars.Length - 1; i > 0; i--)
            {
                MusicDb.BARRow bar = bars[i];
                MusicDb.BARRow lastBar = bars[i - 1];

                if (bar.HARMONEY != lastBar.HARMONEY ||
                    bar.METER != lastBar.METER ||
                    bar.NOTE != lastBar.NOTE)
                {
                    // The last change of key, meter or note value is kept by moving the cutoff to
                    // that bar's end. With a last note at 100 and a 3/4 bar at 1152-1584 following
                    // 4/4 bars, the cutoff becomes 1584. The 3/4 bar survives and becomes the
                    // pattern for regrown bars.
                    lastTiming = Math.Max(lastTiming, bar.END_TIMING);
                    break;
                }
            }

            // 最終要素以降を削除
            var notesQuery
                = from bar in StaticStore.DbInstance.BAR
                  where bar.START_TIMING > lastTiming
                  select bar;

            // START_TIMING must be strictly greater than the cutoff, so a bar starting exactly at
            // the cutoff is kept.
            MusicDb.BARRow[] removeBars = notesQuery.ToArray<MusicDb.BARRow>();

            foreach (MusicDb.BARRow bar in removeBars)
            {
                StaticStore.DbInstance.BAR.RemoveBARRow(bar);
            }
        }

        /// <summary>
        /// ノーツを移動
        /// </summary>
        /// <param name="nid"></param>
        /// <param name="newTiming"></param>
        public static void MoveNote(long nid, int newTiming)
        {
            // The nid must exist. SingleOrDefault returns null when nothing matches, and the next
            // line would then dereference it.
            NOTERow note = StaticStore.DbInstance.NOTE.Where(n => n.NID == nid).SingleOrDefault();

            int duration = note.NOTE_OFF_TIMING - note.NOTE_ON_TIMING;

            note.NOTE_ON_TIMING = newTiming;
            note.NOTE_OFF_TIMING = newTiming + duration;

            // Moves the whole note, keeping its length. AvoidConflict may then shift it further,
            // so the final start can differ from newTiming.
            AvoidConflict(new List<NOTERow>() { note });
        }

        /// <summary>
        /// ゲートタイムを変える
        /// </summary>
        /// <param name="nid"></param>
        /// <param name="newNoteOff"></param>
        public static void ChangeGateTime(long nid, int newNoteOff)
        {
            NOTERow note = StaticStore.DbInstance.NOTE.Where(n => n.NID == nid).SingleOrDefault();

            note.NOTE_OFF_TIMING = newNoteOff;

            // Only the end moves here: it is pulled back one tick at a time while an overlap
            // remains. For example, with this note starting at 100, newNoteOff 400 and another
            // note at 300-500, the end stops at 300.
            while (hasConflict(note.NOTE_ON_TIMING, note.NOTE_OFF_TIMING, note.KEY, note.TRACK_NUMBER, note.NID, note.CHROMATIC_TYPE))
            {
                note.NOTE_OFF_TIMING -= 1;
            }

            // The note is kept at least 10 ticks long. A note starting at 100 with a requested end
            // of 105 ends at 110.
            if(note.NOTE_OFF_TIMING < note.NOTE_ON_TIMING + 10)
            {
                note.NOTE_OFF_TIMING = note.NOTE_ON_TIMING + 10;
            }
        }

        /// <summary>
        /// 選択したノーツのゲートタイムを変える
        /// </summary>
        /// <param name="addTiming"></param>
        /// <param name="addedTiming"></param>
        public static void ChangeSelectNotesGateTime(int addTiming, int addedTiming)
        {
            var notesQuery
                = from note in StaticStore.DbInstance.NOTE
                  where note.IS_SELECTED
                  select note;

            // Results are copied into a list because AvoidConflict needs a list it can sort.
            List<NOTERow> notes = notesQuery.ToList();
            notes.Sort(new NoteEndTimingComparer());

            foreach(NOTERow note in notes)
            {
                // Every selected note's end moves by the same difference. For example, addTiming
                // 48 and addedTiming 24 lengthen each note by 24 ticks.
                note.NOTE_OFF_TIMING += (addTiming - addedTiming);
            }

            // AvoidConflict shifts whole notes rather than trimming their ends, so a lengthened
            // note that now overlaps another moves as a block.
            AvoidConflict(notes);
        }

        /// <summary>
        /// 指定範囲のノーツのベロシティを変える
        /// </summary>
        /// <param name="startTiming"></param>
        /// <param name="endTiming"></param>
        /// <param name="value"></param>
        /// <param name="trackNum"></param>
        public static void ChangeVelocity(int startTiming, int endTiming, int value, int trackNum)
        {
            // Matches notes on one track whose start lies between the two timings, inclusive, in
            // either order. A right-to-left range of start 500 and end 100 goes through the second
            // clause and matches notes starting at 100 through 500. Note ends are not considered.
            var notesQuery
                = from note in StaticStore.DbInstance.NOTE
                  where note.TRACK_NUMBER == trackNum && (
                      (note.NOTE_ON_TIMING >= startTiming && note.NOTE_ON_TIMING <= endTiming) ||
                      (note.NOTE_ON_TIMING <= startTiming && note.NOTE_ON_TIMING >= endTiming)
                  )
                  select note;
            
            foreach(NOTERow note in notesQuery)
            {
                note.VELOCITY = (sbyte)value;
            }
        }

        /// <summary>
        /// 指定ノーツのベロシティを変える
        /// </summary>
        /// <param name="nid"></param>
        /// <param name="value"></param>
        public static void ChangeVelocity(long nid, int value)
        {
            // A nid that matches nothing leaves every note unchanged.
            var notesQuery
                = from note in StaticStore.DbInstance.NOTE
                  where note.NID == nid
                  select note;

            foreach (NOTERow note in notesQuery)
            {
                note.VELOCITY = (sbyte)value;
            }
        }
        /// <summary>
        /// 指定範囲のエフェクトを変える
        /// </summary>
        /// <param name="startTiming"></param>
        /// <param name="endTiming"></param>
        /// <param name="value"></param>
        /// <param name="trackNum"></param>
        /// <param name="effectNum"></param>
        public static void ChangeEffect(int startTiming, int endTiming, int value, int trackNum, int effectNum)
        {
            // Effect number -3 is matched on every track, while other numbers must match both
            // track and number. The range excludes startTiming and includes endTiming in either
            // order. With start 100 and end 300, effects at 101-300 are removed; with start 300
            // and end 100, effects at 100-299 are removed.
            var effQuery
                = from eff in StaticStore.DbInstance.EFFECT
                  where (
                    (eff.TRACK_NUMBER == trackNum && eff.EFFECT_NUMBER == effectNum) ||
                           (eff.EFFECT_NUMBER == -3 && effectNum == -3)
                      )
                      && (
                      (eff.TIMING > startTiming && eff.TIMING <= endTiming) ||
                      (eff.TIMING < startTiming && eff.TIMING >= endTiming)
                  )
                  select eff;

            // Results are copied into a list before deletion, so the EFFECT table is not
            // enumerated while rows are removed.
            List<EFFECTRow> effs = effQuery.ToList();

            // 範囲内にあるエフェクトを削除
            DeleteEffects(effs);
            
            // The single new effect always lands at endTiming, replacing any effect that was
            // there.
            EFFECTRow row = StaticStore.DbInstance.EFFECT.NewEFFECTRow();

            row.TIMING = endTiming;
            row.TRACK_NUMBER = trackNum;
            row.VALUE = value;
            row.EFFECT_NUMBER = effectNum;

            if(effectNum == -3)
            {
                // Effects numbered -3 are always stored on track 0, whatever track was given.
                // DeleteTrack also leaves effects with this number in place.
                row.TRACK_NUMBER = 0;
            }

            StaticStore.DbInstance.EFFECT.AddEFFECTRow(row);
        }

        /// <summary>
        /// 貼り付け
        /// </summary>
        /// <param name="notes"></param>
        /// <param name="copyToTiming"></param>
        public static void Paste(List<NOTERow> notes, List<EFFECTRow> effs,
            int copyStartTiming, int copyEndTiming, int copyToTiming,
            bool restlictToSelectedTr, int currentTr, 
            bool allEffSelected)
        {
            // Nothing is pasted when the paste is limited to the selected track but currentTr is
            // negative.
            if(!restlictToSelectedTr || currentTr >= 0)
            {
                // Every pasted item keeps its offset from the copy start. For example, a copy
                // start of 576 and a target of 1152 give addTime 576, so a note at 600-700 becomes
                // 1176-1276.
                int addTime = copyToTiming - copyStartTiming;

                foreach (NOTERow note in notes)
                {
                    NOTERow newNote = StaticStore.DbInstance.NOTE.NewNOTERow();

                    newNote.NOTE_ON_TIMING = note.NOTE_ON_TIMING + addTime;
                    newNote.NOTE_OFF_TIMING = note.NOTE_OFF_TIMING + addTime;
                    newNote.VELOCITY = note.VELOCITY;
                    newNote.CHROMATIC_TYPE = note.CHROMATIC_TYPE;
                    newNote.KEY = note.KEY;
                    newNote.TRACK_NUMBER = note.TRACK_NUMBER;

                    //選択トラック範囲にコピー
                    if (restlictToSelectedTr)
                    {
                        newNote.TRACK_NUMBER = currentTr;
                    }

                    // 始点より前にnoteを生成しない
                    if (!hasConflict(newNote.NOTE_ON_TIMING, newNote.NOTE_OFF_TIMING, newNote.KEY, newNote.TRACK_NUMBER, newNote.NID, newNote.CHROMATIC_TYPE) && newNote.NOTE_ON_TIMING >= 0)
                    {
                        // A pasted note is added only if it overlaps nothing and starts at 0 or
                        // later. A conflicting note is dropped rather than shifted as
                        // AvoidConflict would do.
                        StaticStore.DbInstance.NOTE.AddNOTERow(newNote);
                    }
                }

                // effectに含まれているeffectnumを取得
                var effectQuery
                    = from eff in effs
                      select eff.EFFECT_NUMBER;

                // Collects each effect number found in the pasted effects once. These numbers
                // decide which existing effects are cleared at the target.
                List<int> effectNumList = new List<int>();

                foreach(int effNum in effectQuery)
                {
                    if(!effectNumList.Contains(effNum))
                    {
                        effectNumList.Add(effNum);
                    }
                }
                
                // 元々そのエリアにあったEffectを削除
                var delEffQuery
                    = from eff in StaticStore.DbInstance.EFFECT
                      where (
                          eff.TRACK_NUMBER == currentTr
                          || !restlictToSelectedTr
                          ) &&
                          (
                            (effectNumList.Contains(eff.EFFECT_NUMBER) || allEffSelected)
                          )
                          && eff.TIMING >= copyStartTiming + addTime
                          && eff.TIMING <= copyEndTiming + addTime
                      select eff;

                // Clears the inclusive target range, copyStartTiming + addTime through
                // copyEndTiming + addTime. It clears effects on currentTr, or on all tracks when
                // the paste is not limited to the selected track. Only numbers present in the
                // pasted effects are cleared, or every number when allEffSelected is true. The
                // rows are copied to an array before removal.
                EFFECTRow[] toDelEffs = delEffQuery.ToArray<EFFECTRow>();

                foreach(EFFECTRow eff in toDelEffs)
                {
                    StaticStore.DbInstance.EFFECT.RemoveEFFECTRow(eff);
                }

                foreach (EFFECTRow eff in effs)
                {
                    EFFECTRow newEff = StaticStore.DbInstance.EFFECT.NewEFFECTRow();

                    newEff.TIMING = eff.TIMING + addTime;
                    newEff.TRACK_NUMBER = eff.TRACK_NUMBER;
                    newEff.VALUE = eff.VALUE;
                    newEff.EFFECT_NUMBER = eff.EFFECT_NUMBER;

                    //選択トラック範囲にコピー
                    if (restlictToSelectedTr)
                    {
                        newEff.TRACK_NUMBER = currentTr;
                    }

                    // Effects may land as early as -576, which is the start of the lead-in bar
                    // NewMusic creates. Notes, in contrast, must start at 0 or later.
                    if (newEff.TIMING >= -576)
                    {

                        StaticStore.DbInstance.EFFECT.AddEFFECTRow(newEff);
                    }
                }

            }
        }

        /// <summary>
        /// キー変更
        /// </summary>
        /// <param name="addKey"></param>
        /// <param name="notes"></param>
        public static void ChangeKey(int addKey, List<NOTERow> notes)
        {
            // The loop runs over the caller's list, so removing rows from the table inside it is
            // fine.
            foreach (NOTERow note in notes)
            {
                int key = note.KEY + addKey;

                // Notes are kept within 0 to 127. For example, KEY 120 transposed by +12 gives
                // 132, so that note is removed instead of moved.
                if (key > 127 || key < 0)
                {
                    StaticStore.DbInstance.NOTE.RemoveNOTERow(note);
                }
                else
                {
                    note.KEY = (sbyte)key;
                }
            }
        }

        /// <summary>
        /// 楽器を変更
        /// </summary>
        /// <param name="trackNum"></param>
        /// <param name="inst"></param>
        public static void ChangeInst(int trackNum, InstrumentCatalog inst)
        {
            var query
                = from tr in StaticStore.DbInstance.TRACK
                  where tr.TRACK_NUMBER == trackNum
                  select tr;

            // Exactly one TRACK row must have this number; Single() throws when there is none or
            // more than one.
            MusicDb.TRACKRow row = query.Single();

            row.INST_MSB = inst.MSB;
            row.INST_LSB = inst.LSB;
            row.INST_PROGRAM_NUMBER = inst.ProgramNumber;
            row.INST_NAME = inst.Name;
        }

        /// <summary>
        /// ポートを変更
        /// </summary>
        /// <param name="trackNum"></param>
        /// <param name="portName"></param>
        public static void ChangePort(int trackNum, string portName)
        {
            // GetTrack supplies the row. The port name is stored as given.
            MusicDb.TRACKRow row = GetTrack(trackNum);
            row.PORT_NAME = portName;
        }

        /// <summary>
        /// Channelを変更
        /// </summary>
        /// <param name="trackNum"></param>
        /// <param name="ch"></param>
        public static void ChangeCh(int trackNum, int ch)
        {
            MusicDb.TRACKRow row = GetTrack(trackNum);
            // The channel is stored as an sbyte, so callers pass values within that type's range.
            row.CH = (sbyte)ch;
        }

        /// <summary>
        /// パンを変更
        /// </summary>
        /// <param name="trackNum"></param>
        /// <param name="pan"></param>
        public static void ChangePan(int trackNum, int pan)
        {
            MusicDb.TRACKRow row = GetTrack(trackNum);
            // Pan, volume, chorus and reverb are stored as bytes, so callers keep the values
            // within 0 to 255.
            row.INIT_PAN = (byte)pan;
        }

        /// <summary>
        /// ベロシティを変更
        /// </summary>
        /// <param name="trackNum"></param>
        /// <param name="velocity"></param>
        public static void ChangeVelocity(int trackNum, int velocity)
        {
            // This overload and ChangeVelocity(long nid, int value) differ only in the first
            // parameter's type. An int first argument picks this track-default version, so a note
            // id held in an int must be passed as long to reach the note overload.
            MusicDb.TRACKRow row = GetTrack(trackNum);
            row.INIT_VELOCITY = (sbyte)velocity;
        }

        /// <summary>
        /// ボリュームを変更
        /// </summary>
        /// <param name="trackNum"></param>
        /// <param name="vol"></param>
        public static void ChangeVolume(int trackNum, int vol)
        {
            MusicDb.TRACKRow row = GetTrack(trackNum);
            row.INIT_VOLUME = (byte)vol;
        }

        /// <summary>
        /// コーラス変更
        /// </summary>
        /// <param name="trackNum"></param>
        /// <param name="chorus"></param>
        public static void ChangeChorus(int trackNum, int chorus)
        {
            MusicDb.TRACKRow row = GetTrack(trackNum);
            row.INIT_CHORUS = (byte)chorus;
        }

        /// <summary>
        /// リバーヴ変更
        /// </summary>
        /// <param name="trackNum"></param>
        /// <param name="reverb"></param>
        public static void ChangeReverb(int trackNum, int reverb)
        {
            MusicDb.TRACKRow row = GetTrack(trackNum);
            row.INIT_REVERB = (byte)reverb;
        }

        /// <summary>
        /// タイミング変更
        /// </summary>
        /// <param name="trackNum"></param>
        /// <param name="timing"></param>
        public static void ChangeTiming(int trackNum, int timing)
        {
            MusicDb.TRACKRow row = GetTrack(trackNum);
            // Stores the value in the track row's TIME field.
            row.TIME = timing;
        }

        /// <summary>
        /// エクスクルーシブをアップデート
        /// </summary>
        /// <param name="table"></param>
        public static void UpdateSysExTable(MusicDb.SYSEXDataTable table)
        {
            // Replaces every system-exclusive row with copies of the given table's rows. Only
            // ORDER, CMD_STR and TRACK_NUMBER are copied. New rows are built from this table
            // because a DataRow cannot be added to a second table. An empty table leaves no rows.
            StaticStore.DbInstance.SYSEX.Clear();

            foreach (MusicDb.SYSEXRow row in table.Rows)
            {
                MusicDb.SYSEXRow copy = StaticStore.DbInstance.SYSEX.NewSYSEXRow();

                copy.ORDER = row.ORDER;
                copy.CMD_STR = row.CMD_STR;
                copy.TRACK_NUMBER = row.TRACK_NUMBER;

                StaticStore.DbInstance.SYSEX.AddSYSEXRow(copy);
            }
        }

        /// <summary>
        /// 初期テンポを変更
        /// </summary>
        /// <param name="tempo"></param>
        public static void ChangeInitTempo(int tempo)
        {
            var settingQuery
                = from @set in StaticStore.DbInstance.SETTING
                  select @set;

            // Relies on the single SETTING row that NewMusic creates. Single() throws if that row
            // is missing or repeated.
            settingQuery.Single().INIT_TEMPO = tempo;
        }

        /// <summary>
        /// トラックを追加。
        /// </summary>
        public static int AddTrack()
        {
            // デフォルトのポートを取得
            MIDIPortCatalog port = MIDIFacade.GetPortInfo()[0];

            // 一つ目の楽器で登録
            int newTrack = AddTrack(
                port.Name,
                port.Instruments[0].MSB,
                port.Instruments[0].LSB,
                port.Instruments[0].ProgramNumber,
                port.Instruments[0].Name,
                0);

            // The new track uses the first reported MIDI port's name and that port's first
            // instrument, so at least one port with one instrument must exist. The number returned
            // by the six-argument AddTrack is passed straight back.
            return newTrack;
        }

        /// <summary>
        /// トラックを削除。紐づいているデータも削除
        /// </summary>
        /// <param name="track"></param>
        public static void DeleteTrack(int track)
        {
            var delTrackQuery
                = from tr in StaticStore.DbInstance.TRACK
                  where tr.TRACK_NUMBER == track
                  select tr;

            // Exactly one track row must have this number. The remaining tracks keep their
            // numbers; nothing is renumbered here.
            StaticStore.DbInstance.TRACK.RemoveTRACKRow(delTrackQuery.Single());

            var delNotesQuery
                = from note in StaticStore.DbInstance.NOTE
                  where note.TRACK_NUMBER == track
                  select note;

            NOTERow[] notes = delNotesQuery.ToArray<NOTERow>();

            foreach (var note in notes)
            {
                StaticStore.DbInstance.NOTE.RemoveNOTERow(note);
            }

            var delEffsQuery
                = from eff in StaticStore.DbInstance.EFFECT
                  where eff.TRACK_NUMBER == track && eff.EFFECT_NUMBER != -3
                  select eff;

            // Effects numbered -3 are left in place because they are not bound to a single track.
            EFFECTRow[] effs = delEffsQuery.ToArray<EFFECTRow>();

            foreach (var eff in effs)
            {
                StaticStore.DbInstance.EFFECT.RemoveEFFECTRow(eff);
            }

            // System-exclusive rows store a number one above the track number. Deleting track 2
            // removes rows with TRACK_NUMBER 3.
            var delSysQuery
                = from sys in StaticStore.DbInstance.SYSEX
                  where sys.TRACK_NUMBER - 1 == track
                  select sys;

            SYSEXRow[] syss = delSysQuery.ToArray<SYSEXRow>();

            foreach (var sys in syss)
            {
                StaticStore.DbInstance.SYSEX.RemoveSYSEXRow(sys);
            }

            // 選択トラック範囲貼り付けならば削除処理はスルー
            if(!GeneralStatusService.GetCopyedRestlictToSelectedTr())
            {
                // Copied data for this track is dropped only when the copy was not limited to the
                // selected track.
                SelectService.DeleteCopyedTrack(track);
            }
        }
    }
}
