using System.Collections.Generic;
using System.Linq;
using Scorerol.common;
using Scorerol.dataStore;
using Scorerol.service.music;
using Scorerol.util;
using Xunit;

namespace Scorerol.Tests
{
    /// <summary>
    /// Jobs 6, 13, 14 and 15: writing notes, the controller lane, key signature and meter, and
    /// the initial tempo, through the services the score and lane helpers call.
    /// </summary>
    public class WritingTests : TestApp
    {
        private static string notes()
        {
            return string.Join(", ", StaticStore.DbInstance.NOTE.OrderBy(n => n.NOTE_ON_TIMING).Select(n => n.NOTE_ON_TIMING + "-" + n.NOTE_OFF_TIMING + ":" + n.KEY));
        }

        /// <summary>
        /// As MainScoreWriter writes a click: the row is built, moved out of conflicts, then
        /// inserted unless it was pushed before 0.
        /// </summary>
        private static MusicDb.NOTERow write(int on, int length, int key, ChromaticType chromatic = ChromaticType.Natural)
        {
            MusicDb.NOTERow row = ChangeService.GetNewNoteForInsert(on, length, 100, 0, key, chromatic);
            ChangeService.AvoidConflict(new List<MusicDb.NOTERow> { row });
            if (row.NOTE_ON_TIMING < 0)
            {
                return null;
            }
            ChangeService.InsertNewNote(row);
            ChangeService.Commit();
            return row;
        }

        [Fact]
        public void WriterInsertsMovesResizesAndDeletesNotes()
        {
            // In F major's key signature (one flat) a written B is B flat.
            ChangeService.ChangeHarmoney(0, -1);
            Assert.Contains(71, MusicalUtil.GetHarmoneyKeyNumbers(PlayService.GetHarmoneyKey(144)));
            // A dotted eighth is 576 / 8 * 1.5 ticks.
            MusicDb.NOTERow note = write(144, 108, 70, ChromaticType.Flat);
            Assert.Equal("144-252:70", notes());
            Assert.Equal(-1, note.CHROMATIC_TYPE);
            Assert.Equal(100, note.VELOCITY);

            ChangeService.MoveNote(note.NID, 288);
            ChangeService.ChangeGateTime(note.NID, 430);
            ChangeService.Commit();
            Assert.Equal("288-430:70", notes());
            // A note is never shorter than 10 ticks.
            ChangeService.ChangeGateTime(note.NID, 100);
            Assert.Equal("288-298:70", notes());

            ChangeService.DeleteNotes(new List<MusicDb.NOTERow> { note });
            ChangeService.Commit();
            Assert.Empty(StaticStore.DbInstance.NOTE);
        }

        [Fact]
        public void AConflictingNoteSlidesAwayFromTheNoteItOverlaps()
        {
            write(144, 144, 60);
            // Its end lies inside the other note, so it slides left until it ends where that starts.
            write(100, 144, 60);
            // Its start lies inside, so it slides right until it starts where that ends.
            write(200, 144, 60);
            // The same pitch written as a sharp of the note below is the same key.
            write(400, 50, 61, ChromaticType.Sharp);
            Assert.Equal("0-144:60, 144-288:60, 288-432:60, 432-482:61", notes());
            // With no room on the left the note is pushed before 0 and not written.
            Assert.Null(write(0, 144, 60));
            // Moving onto another note slides it off again; stretching into one pulls the end back.
            MusicDb.NOTERow last = StaticStore.DbInstance.NOTE.Single(n => n.KEY == 61);
            ChangeService.ChangeGateTime(StaticStore.DbInstance.NOTE.Single(n => n.NOTE_ON_TIMING == 0).NID, 200);
            ChangeService.MoveNote(last.NID, 400);
            Assert.Equal("0-144:60, 144-288:60, 288-432:60, 432-482:61", notes());
        }

        [Fact]
        public void ControllerLaneDrawsEffectsAndVelocitiesOverARange()
        {
            AddNote(0, 0, 100, 60);
            AddNote(0, 144, 244, 62);
            AddNote(1, 144, 244, 64);
            // EffectWriter draws velocity from the previous point to this one, in either direction.
            ChangeService.ChangeVelocity(200, 0, 40, 0);
            Assert.Equal(new[] { 40, 40, 100 }, StaticStore.DbInstance.NOTE.Select(n => (int)n.VELOCITY));

            // Each drag step replaces the effects after its start up to its end with one at its end.
            ChangeService.ChangeEffect(0, 100, 30, 0, 11);
            ChangeService.ChangeEffect(100, 200, 50, 0, 11);
            ChangeService.ChangeEffect(0, 150, 60, 0, 11);
            ChangeService.ChangeEffect(0, 300, 90, 1, 11);
            ChangeService.Commit();

            // The lane shows the value in force at its left edge, the events, and the last value
            // held to its right edge.
            Assert.Equal(new[] { "0:127", "150:60", "200:50", "480:50" }, DisplayService.GetEffects(0, 11, 0, 480).Select(e => e.TIMING + ":" + e.VALUE));
            Assert.Equal(new[] { "160:60", "200:50", "480:50" }, DisplayService.GetEffects(0, 11, 160, 480).Select(e => e.TIMING + ":" + e.VALUE));
            // Before any event a lane starts from the track's level or the controller's rest value.
            ChangeService.ChangeVolume(0, 77);
            Assert.Equal(new[] { 77, 77 }, DisplayService.GetEffects(0, 7, 0, 100).Select(e => e.VALUE));
            Assert.Equal(8191, DisplayService.GetEffects(0, -2, 0, 100)[0].VALUE);
        }

        [Fact]
        public void TempoIsOneLaneForAllTracks()
        {
            ChangeService.ChangeInitTempo(90);
            ChangeService.ChangeEffect(0, 288, 150, 4, -3);
            ChangeService.ChangeEffect(400, 576, 80, 7, -3);
            ChangeService.Commit();

            Assert.Equal(90, MusicServiceBase.GetInitTempo());
            Assert.All(StaticStore.DbInstance.EFFECT, e => Assert.Equal(0, e.TRACK_NUMBER));
            Assert.Equal(new[] { "0:90", "288:150", "576:80", "600:80" }, DisplayService.GetEffects(5, -3, 0, 600).Select(e => e.TIMING + ":" + e.VALUE));
            HistoryService.Undo();
            Assert.Equal(120, MusicServiceBase.GetInitTempo());
        }

        [Fact]
        public void KeySignatureAndMeterApplyFromTheirBarOn()
        {
            AddNote(0, 2000, 2100, 60);
            ChangeService.Commit();
            // Bars are made up to the last note, each as long as the one before.
            Assert.Equal(new[] { -576, 0, 576, 1152, 1728 }, StaticStore.DbInstance.BAR.Select(b => b.START_TIMING));

            ChangeService.ChangeHarmoney(600, 3);
            ChangeService.ChangeMetronome(1200, 3, 4);
            ChangeService.Commit();

            Assert.Equal(new[] { "-576:0:1/1", "0:0:4/4", "576:3:4/4", "1152:3:3/4", "1584:3:3/4", "2016:3:3/4" },
                StaticStore.DbInstance.BAR.Select(b => b.START_TIMING + ":" + b.HARMONEY + ":" + b.METER + "/" + b.NOTE));
            Assert.Equal(3, PlayService.GetHarmoneyKey(1600));
            // The view goes on past the stored bars with bars like the last one, not stored.
            Assert.Equal(new[] { 2016, 2448, 2880 }, DisplayService.GetDisplayingBar(2100, 2900).Select(b => b.START_TIMING));
            Assert.Equal(6, StaticStore.DbInstance.BAR.Rows.Count);
        }
    }
}
