/*
 * Checks what goes out through MIDIFacade and MusicPlayer: the port list with its 128 built-in
 * programs, a full reset, a previewed note and a played song. SentMidi returns the messages sent
 * so far as "port hex bytes" strings in send order, and the tests assert exact byte sequences. The
 * playback test runs a WPF dispatcher frame with a polling timer until the player stops or 20
 * seconds pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Scorerol.dataStore;
using Scorerol.io.music;
using Scorerol.service.generalStatus;
using Scorerol.service.music;
using Xunit;

namespace Scorerol.Tests
{
    /// <summary>
    /// MIDI out through winmm (the stand-in on Linux): the port list, a reset and playback.
    /// </summary>
    public class MidiOutTests : TestApp
    {
        [Fact]
        public void StartListsEachPortWithTheBuiltInProgramList()
        {
            MIDIFacade.RefreshPortList();

            Assert.Equal(new[] { "Stand-in MIDI Out 1", "Stand-in MIDI Out 2" }, MIDIFacade.GetPortInfo().Select(p => p.Name));
            Assert.Equal(new[] { 0, 1 }, MIDIFacade.GetPortInfo().Select(p => (int)p.Number));
            Assert.All(MIDIFacade.GetPortInfo(), p => Assert.Equal(128, p.Instruments.Count));
            // Program 127 of the second port is named "no." plus its number.
            Assert.Equal("no.127", MIDIFacade.GetPortInfo()[1].Instruments[127].Name);
        }

        [Fact]
        public void ResetSendsTheSongSysExAndEachTracksSettingsToItsPortAndChannel()
        {
            // Track 1 moves to the second port, so its messages below start with port 1 and carry
            // the channel 1 status bytes B1 and C1.
            ChangeService.ChangePort(1, "Stand-in MIDI Out 2");
            ChangeService.ChangeInst(1, new dataStore.settingDto.InstrumentCatalog() { MSB = 1, LSB = 2, ProgramNumber = 48, Name = "x" });
            ChangeService.ChangePan(1, 10);
            ChangeService.ChangeVolume(1, 90);
            ChangeService.ChangeChorus(1, 5);
            ChangeService.ChangeReverb(1, 6);
            // Track numbers here are 1-based. Track 2 is track index 1, now on port 1, and track 1
            // stays on port 0.
            SetSongSysEx("2 F0 43 10 4C 00 00 7E 00 F7", "1 F0 41 10 42 12 40 00 7F 00 41 F7");

            MIDIFacade.RefreshAll();

            List<string> sent = SentMidi();
            // Each track sends seven messages: bank MSB (CC 0), bank LSB (CC 32), program, pan (CC
            // 10), volume (CC 7), chorus (CC 93) and reverb (CC 91). Track 1's values 1, 2, 48,
            // 10, 90, 5 and 6 appear as 01, 02, 30, 0A, 5A, 05 and 06. Track 0 shows the defaults:
            // pan 64, volume 100, chorus 0 and reverb 40.
            Assert.Equal(new[]
            {
                "0 F0 7E 7F 09 01 F7", "1 F0 7E 7F 09 01 F7",
                // SysEx in its order, to the port of its (1-based) track.
                "1 F0 43 10 4C 00 00 7E 00 F7", "0 F0 41 10 42 12 40 00 7F 00 41 F7",
                "0 B0 00 00", "0 B0 20 00", "0 C0 00", "0 B0 0A 40", "0 B0 07 64", "0 B0 5D 00", "0 B0 5B 28",
                "1 B1 00 01", "1 B1 20 02", "1 C1 30", "1 B1 0A 0A", "1 B1 07 5A", "1 B1 5D 05", "1 B1 5B 06",
            }, sent.Take(18));
            // Two resets and two SysEx make 4, plus 7 messages for each of 10 tracks, giving 74.
            Assert.Equal(4 + 10 * 7, sent.Count);
            // The last track sends on channel 9 of port 0 and ends with its default reverb 40
            // (0x28).
            Assert.Equal("0 B9 5B 28", sent.Last());
        }

        [Fact]
        public void NotePreviewSoundsOnTheSelectedTracksPortAndChannel()
        {
            ChangeService.ChangePort(4, "Stand-in MIDI Out 2");
            GeneralStatusService.SetSelectedTrackNumber(4);

            // As MainScore.doSound and StopSound on a right drag.
            MusicDb.TRACKRow track = MusicServiceBase.GetTrack(GeneralStatusService.GetSelectedTrackNumber());
            byte port = GeneralStatusService.GetPortNumber(track.PORT_NAME);
            // Track 4 plays on channel 4 (note-on 0x94) with key 62 = 0x3E and velocity 100 =
            // 0x64.
            MIDIFacade.SoundSingleNote(port, track.CH, 62, 100);
            MIDIFacade.StopSingleNote(port, track.CH, 62, 100);

            // The previewed note-off (0x84) keeps the given velocity, while playback sends
            // velocity 0.
            Assert.Equal(new[] { "1 94 3E 64", "1 84 3E 64" }, SentMidi());
            // A port that is gone plays on the first one.
            Assert.Equal(0, GeneralStatusService.GetPortNumber("gone"));
        }

        [Fact]
        public void PlaybackSendsEachNoteAtItsPlaceAndStopsByItself()
        {
            AddNote(0, 0, 72, 60);
            AddNote(2, 72, 144, 64, 80);
            // Track 2's velocity offset of 10 makes the note's 80 go out as 90 (0x5A).
            ChangeService.ChangeVelocity(2, 10);
            ChangeService.Commit();
            // Playback starts at tick 0, where the final check expects it to return.
            MusicPlayer.CurrentTiming = 0;

            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            DispatcherFrame frame = new DispatcherFrame();
            DateTime limit = DateTime.Now.AddSeconds(20);
            // Every 20 ms on this thread's dispatcher, the timer ends the pushed frame once
            // playback has stopped or the 20-second limit has passed. A hung player therefore
            // fails the assertion instead of blocking the run.
            DispatcherTimer watch = new DispatcherTimer(TimeSpan.FromMilliseconds(20), DispatcherPriority.Normal, (s, e) =>
            {
                if (!MusicPlayer.IsPlaying || DateTime.Now > limit)
                {
                    frame.Continue = false;
                }
            }, dispatcher);
            watch.Start();
            MusicPlayer.Play();
            // PushFrame runs a nested message loop until frame.Continue is false, so queued
            // dispatcher work, the timer included, runs while the test waits.
            Dispatcher.PushFrame(frame);
            watch.Stop();

            Assert.False(MusicPlayer.IsPlaying);
            // Note on with the track's velocity offset added, note off with velocity 0.
            Assert.Equal(new[] { "0 90 3C 64", "0 80 3C 00", "0 92 40 5A", "0 82 40 00" },
                SentMidi().Where(m => m.StartsWith("0 9") || m.StartsWith("0 8")));
            // At the end it goes back to the start of the selection.
            Assert.Equal(0, MusicPlayer.CurrentTiming);
        }
    }
}
