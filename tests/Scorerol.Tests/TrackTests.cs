/*
 * Tests the track panel's operations through the services it calls. DeleteTrack takes a track's
 * notes, effects, SysEx and copied notes along with it. AddTrack then reuses the freed track
 * number. Playback caches leave out muted tracks' notes and effects, but not the tempo lane.
 */
using System.Collections.Generic;
using System.Linq;
using Scorerol.dataStore;
using Scorerol.io.music;
using Scorerol.service.generalStatus;
using Scorerol.service.music;
using Xunit;

namespace Scorerol.Tests
{
    /// <summary>
    /// Job 16: the track panel's add, delete and mute, through the services it calls.
    /// </summary>
    public class TrackTests : TestApp
    {
        /// <summary>
        /// Track 0 gets a note, an effect on controller 11 and a tempo effect. It also gets SysEx
        /// on 1-based track 1. Track 3 keeps matching items that must survive the delete.
        /// </summary>
        [Fact]
        public void DeletedTrackTakesItsNotesEffectsAndSysExAndAddedTrackTakesTheFreeNumber()
        {
            AddNote(0, 0, 144, 60);
            AddNote(3, 0, 144, 60);
            ChangeService.ChangeEffect(0, 100, 64, 0, 11);
            ChangeService.ChangeEffect(0, 200, 90, 0, -3);
            SetSongSysEx("1 F0 7E 7F 09 01 F7", "4 F0 7E 7F 09 01 F7");
            // The selection covers timings 0 to 576 and keys up to 127. With copying not limited
            // to the selected track, both notes go into the copy buffer.
            GeneralStatusService.SetSelectionData(new dataStore.settingDto.SelectRange() { IsScoreSelected = true, StartTiming = 0, EndTiming = 576, NoteEndNumber = 127 });
            GeneralStatusService.ComputeSelection();
            GeneralStatusService.SetCopyedRestlictToSelectedTr(false);
            SelectService.Copy();

            ChangeService.DeleteTrack(0);
            ChangeService.Commit();

            Assert.Equal(Enumerable.Range(1, 9), MusicServiceBase.GetAllTracks().Select(t => t.TRACK_NUMBER));
            Assert.Equal(3, StaticStore.DbInstance.NOTE.Single().TRACK_NUMBER);
            // The tempo lane belongs to no track and stays.
            Assert.Equal(-3, StaticStore.DbInstance.EFFECT.Single().EFFECT_NUMBER);
            Assert.Equal(4, StaticStore.DbInstance.SYSEX.Single().TRACK_NUMBER);
            // The copy buffer also loses the deleted track's note.
            Assert.Equal(3, SelectService.GetCopyedNotes().Single().TRACK_NUMBER);

            // The lowest free number, 0, is reused. The new track gets the first port, channel 0,
            // and pan and volume of 64 and 100.
            int added = ChangeService.AddTrack();
            Assert.Equal(0, added);
            MusicDb.TRACKRow track0 = MusicServiceBase.GetTrack(0);
            Assert.Equal("Stand-in MIDI Out 1 0 no.0 64 100", track0.PORT_NAME + " " + track0.CH + " " + track0.INST_NAME + " " + track0.INIT_PAN + " " + track0.INIT_VOLUME);
        }

        /// <summary>
        /// Track 2 is muted. Its note, and its controller 11 effect at 100, must be missing from
        /// the caches read from timing 0.
        /// </summary>
        [Fact]
        public void MutedTracksAreLeftOutOfPlayback()
        {
            AddNote(0, 0, 144, 60);
            AddNote(2, 0, 144, 62);
            ChangeService.ChangeEffect(0, 100, 64, 2, 11);
            List<int> mute = new List<int>() { 2 };

            Assert.Equal(new[] { 0 }, PlayService.GetNoteOnCache(0, mute).Select(n => n.TRACK_NUMBER));
            Assert.Equal(new[] { 0 }, PlayService.GetNoteOffCache(0, mute).Select(n => n.TRACK_NUMBER));
            Assert.Empty(PlayService.GetEffectCache(0, mute));
            // Tempo, kept on track 0, plays for all tracks even with track 0 muted.
            ChangeService.ChangeEffect(0, 200, 90, 0, -3);
            // Even with tracks 0 and 2 both muted, the tempo effect is still returned.
            Assert.Equal(new[] { -3 }, PlayService.GetEffectCache(0, new List<int>() { 0, 2 }).Select(e => e.EFFECT_NUMBER));
        }
    }
}
