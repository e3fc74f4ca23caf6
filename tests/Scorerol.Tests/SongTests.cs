/*
 * Tests the song model through its services: a new song's layout, saving and reopening a .scrl
 * file, undo and redo history, and how commit trims notes and bars. Each test starts from the new
 * song that TestApp's constructor makes. Edits go through ChangeService and take effect in
 * StaticStore.DbInstance and StaticStore.History only when Commit is called.
 */
using System.IO;
using System.Linq;
using Scorerol.dataStore;
using Scorerol.io.file.common;
using Scorerol.io.music;
using Scorerol.service.music;
using Xunit;

namespace Scorerol.Tests
{
    /// <summary>
    /// Jobs 2, 3, 4 and 10: a new song, saving and opening a .scrl song, undo and redo.
    /// </summary>
    public class SongTests : TestApp
    {
        /// <summary>
        /// A new song has ten tracks numbered 0 to 9, each on the channel equal to its number, all
        /// on the first port.
        /// </summary>
        [Fact]
        public void NewSongHasTenTracksTwoBarsAndTempo120()
        {
            MusicDb db = StaticStore.DbInstance;
            Assert.Equal(Enumerable.Range(0, 10), db.TRACK.Select(tr => tr.TRACK_NUMBER));
            Assert.Equal(Enumerable.Range(0, 10), db.TRACK.Select(tr => (int)tr.CH));
            Assert.All(db.TRACK, tr => Assert.Equal("Stand-in MIDI Out 1", tr.PORT_NAME));
            // Two bars of 576 ticks: a lead-in bar from -576 to 0, and the first bar from 0 to
            // 576.
            Assert.Equal(new[] { -576, 0 }, db.BAR.Select(bar => bar.START_TIMING));
            Assert.Equal(new[] { 0, 576 }, db.BAR.Select(bar => bar.END_TIMING));
            Assert.Equal(120, MusicServiceBase.GetInitTempo());
            // An untouched new song can be closed without saving, and there is nothing to undo.
            Assert.True(HistoryService.IsfileClosable());
            Assert.False(HistoryService.CanUndo());
        }

        [Fact]
        public void SavedSongOpensWithItsNotesEffectsTracksAndSysEx()
        {
            // These edits touch tracks 0, 3 and 9. The SysEx uses the 1-based track 4, which is
            // track 3. Commit records the edits before the save.
            AddNote(0, 0, 144, 60);
            AddNote(3, 576, 720, 64, 90);
            // The effect value 40 is stored at the end timing, 288, of the range from 0 to 288.
            ChangeService.ChangeEffect(0, 288, 40, 3, 7);
            ChangeService.ChangeCh(3, 9);
            SetSongSysEx("4 F0 7E 7F 09 01 F7");
            ChangeService.Commit();
            string path = Path.Combine(Path.GetTempPath(), "song-" + System.Guid.NewGuid() + ".scrl");
            FileSaver.SaveToCompressedBinaryFile(FileService.GetDb(), path);
            // Note ids are kept so the reload can be shown to keep them, not renumber them.
            long[] savedNids = StaticStore.DbInstance.NOTE.Select(n => n.NID).ToArray();

            // Starts a different song, on port 1 with instrument 5, so that every value checked
            // next must have come from the file.
            ChangeService.NewMusic(MIDIFacade.GetPortInfo()[1].Name, MIDIFacade.GetPortInfo()[1].Instruments[5]);
            FileService.SetDb((MusicDb)FileReader.LoadFromCompressedBinaryFile(path));
            File.Delete(path);

            MusicDb db = StaticStore.DbInstance;
            Assert.Equal(new[] { "0 144 60 100", "576 720 64 90" },
                db.NOTE.Select(n => n.NOTE_ON_TIMING + " " + n.NOTE_OFF_TIMING + " " + n.KEY + " " + n.VELOCITY));
            Assert.Equal(savedNids, db.NOTE.Select(n => n.NID));
            Assert.Equal("288 3 7 40", db.EFFECT.Select(e => e.TIMING + " " + e.TRACK_NUMBER + " " + e.EFFECT_NUMBER + " " + e.VALUE).Single());
            Assert.Equal(9, MusicServiceBase.GetTrack(3).CH);
            // Track 9's port is the first port again, as saved, not port 1 from NewMusic.
            Assert.Equal("Stand-in MIDI Out 1", MusicServiceBase.GetTrack(9).PORT_NAME);
            Assert.Equal("4 F0 7E 7F 09 01 F7", db.SYSEX.Select(s => s.TRACK_NUMBER + " " + s.CMD_STR).Single());
            // A song just opened counts as saved.
            Assert.True(HistoryService.IsfileClosable());
            // A note written after opening gets an id that no note of the song has.
            Assert.DoesNotContain(db.NOTE.NewNOTERow().NID, savedNids);
        }

        /// <summary>
        /// Two commits make two undo steps: inserting the note, then changing its velocity from 100
        /// to 30.
        /// </summary>
        [Fact]
        public void UndoAndRedoStepThroughCommits()
        {
            MusicDb.NOTERow note = AddNote(0, 0, 144, 60);
            ChangeService.Commit();
            // After the first commit the song differs from its saved state.
            Assert.False(HistoryService.IsfileClosable());
            ChangeService.ChangeVelocity(note.NID, 30);
            ChangeService.Commit();

            HistoryService.Undo();
            Assert.Equal(100, StaticStore.DbInstance.NOTE.Single().VELOCITY);
            HistoryService.Undo();
            Assert.Empty(StaticStore.DbInstance.NOTE);
            Assert.False(HistoryService.CanUndo());
            // Undoing back to the state at creation makes the song closable again.
            Assert.True(HistoryService.IsfileClosable());

            HistoryService.Redo();
            HistoryService.Redo();
            Assert.Equal(30, StaticStore.DbInstance.NOTE.Single().VELOCITY);
            Assert.False(HistoryService.CanRedo());

            // A commit after an undo drops the steps that could have been redone.
            HistoryService.Undo();
            // Inserting and committing here, after one undo, removes the redo step that held the
            // velocity change.
            AddNote(0, 288, 432, 62);
            ChangeService.Commit();
            Assert.False(HistoryService.CanRedo());
            Assert.Equal(new[] { 100, 100 }, StaticStore.DbInstance.NOTE.Select(n => (int)n.VELOCITY));
            // Notes written after an undo get ids that no note of the history has.
            Assert.Equal(2, StaticStore.History.Last().NOTE.Select(n => n.NID).Distinct().Count());
        }
        /// <summary>
        /// The note at -100 starts before 0 and is dropped at commit. The note at 2000 makes bars
        /// get added through the one that starts at 1728 (1728 + 576 = 2304, which covers its end
        /// at 2100).
        /// </summary>
        [Fact]
        public void CommitDropsNotesBeforeTheStartAndFitsTheBarsToTheSong()
        {
            AddNote(0, -100, 44, 60);
            AddNote(0, 2000, 2100, 62);
            ChangeService.Commit();
            Assert.Equal(2000, StaticStore.DbInstance.NOTE.Single().NOTE_ON_TIMING);
            Assert.Equal(new[] { -576, 0, 576, 1152, 1728 }, StaticStore.DbInstance.BAR.Select(b => b.START_TIMING));

            // Empty bars after the song are dropped, but not those up to the last meter change.
            ChangeService.DeleteNotes(StaticStore.DbInstance.NOTE.ToList());
            ChangeService.Commit();
            Assert.Equal(new[] { -576, 0, 576 }, StaticStore.DbInstance.BAR.Select(b => b.START_TIMING));
            AddNote(0, 2000, 2100, 62);
            // A meter change at 1152 keeps bars up to that one, even with no notes.
            ChangeService.ChangeMetronome(1152, 3, 4);
            ChangeService.DeleteNotes(StaticStore.DbInstance.NOTE.ToList());
            ChangeService.Commit();
            Assert.Equal(new[] { -576, 0, 576, 1152 }, StaticStore.DbInstance.BAR.Select(b => b.START_TIMING));
        }

        /// <summary>
        /// 500 commits fill the history. The undo pointer points at the newest entry, index 499.
        /// </summary>
        [Fact]
        public void HistoryKeepsTheLast500Steps()
        {
            for (int i = 0; i < 500; i++)
            {
                ChangeService.ChangeInitTempo(i + 1);
                ChangeService.Commit();
            }
            Assert.Equal(500, StaticStore.History.Count);
            Assert.Equal(499, StaticStore.NextUndoPointer);

            while (HistoryService.CanUndo())
            {
                HistoryService.Undo();
            }
            // After undoing all the way, the tempo is 1, the value of the first kept step, not the
            // starting 120.
            Assert.Equal(1, MusicServiceBase.GetInitTempo());
            // The song as it was before the oldest kept step is gone, so it is not the saved one.
            Assert.False(HistoryService.IsfileClosable());
        }
    }
}
