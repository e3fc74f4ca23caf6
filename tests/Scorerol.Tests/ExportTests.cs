/*
 * Builds a song with notes on two tracks, a high-precision controller, tempo, meter and key
 * changes and a SysEx, and exports it through MusicByteFormatter and FileSaver to a temporary .mid
 * file. It reads the file back with NAudio and checks the header, the first track and the events
 * of track 2 on channel 4. describe turns each NAudio event into a short "tick kind channel
 * values" string, so whole tracks compare as lists of strings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Midi;
using Scorerol.dataStore;
using Scorerol.dataStore.settingDto;
using Scorerol.io.file.common;
using Scorerol.service.generalStatus;
using Scorerol.service.music;
using Scorerol.util;
using Xunit;

namespace Scorerol.Tests
{
    /// <summary>
    /// Job 5: a song exported as a Standard MIDI File, read back with NAudio.
    /// </summary>
    public class ExportTests : TestApp
    {
        private static string describe(MidiEvent e)
        {
            switch (e)
            {
                // NAudio also reads a note-on with velocity 0 as a NoteOnEvent, so only a velocity
                // above 0 counts as on. The next case treats both 0x80 and velocity-0 0x90 as off.
                case NoteOnEvent on when on.Velocity > 0:
                    return e.AbsoluteTime + " on " + e.Channel + " " + on.NoteNumber + " " + on.Velocity;
                case NoteEvent off when off.CommandCode == MidiCommandCode.NoteOff || off.CommandCode == MidiCommandCode.NoteOn:
                    return e.AbsoluteTime + " off " + e.Channel + " " + off.NoteNumber;
                case ControlChangeEvent cc:
                    return e.AbsoluteTime + " cc " + e.Channel + " " + (int)cc.Controller + " " + cc.ControllerValue;
                case PatchChangeEvent patch:
                    return e.AbsoluteTime + " program " + e.Channel + " " + patch.Patch;
                case TempoEvent tempo:
                    return e.AbsoluteTime + " tempo " + tempo.MicrosecondsPerQuarterNote;
                case TimeSignatureEvent meter:
                    // NAudio keeps the denominator as a power of two, so a stored 2 becomes 1 << 2
                    // = 4.
                    return e.AbsoluteTime + " meter " + meter.Numerator + "/" + (1 << meter.Denominator);
                case KeySignatureEvent key:
                    return e.AbsoluteTime + " key " + key.SharpsFlats + " " + key.MajorMinor;
                case SysexEvent sysEx:
                    return e.AbsoluteTime + " sysex " + sysEx.ToString().Split('\n')[1].Trim();
                default:
                    return e.AbsoluteTime + " " + e.CommandCode;
            }
        }

        [Fact]
        public void ExportedFileHoldsEachEventAtItsTick()
        {
            // Marks controller 2 as high precision, so its value is written as two controller
            // messages.
            GeneralStatusService.GetEventCatalog().Add(new MIDIEventCatalog() { Name = "breath", ControlNumber = 2, UseHighPrecision = true });
            // Puts track 2 on zero-based channel 3, which NAudio reports as the 1-based channel 4.
            ChangeService.ChangeCh(2, 3);
            AddNote(0, 0, 144, 60);
            AddNote(2, 576, 720, 67, 90);
            AddNote(2, 720, 864, 67, 91);
            // A value of 1000 splits into 1000 / 128 = 7 on controller 2 and 1000 % 128 = 104 on
            // controller 34.
            ChangeService.ChangeEffect(0, 288, 1000, 2, 2);
            // Tempo 60 at tick 576 gives 60,000,000 / 60 = 1,000,000 microseconds per quarter
            // note, against the 500,000 of the default 120.
            ChangeService.ChangeEffect(0, 576, 60, 0, -3);
            // Two sharps from tick 0, and two flats (-2) from tick 576 below.
            ChangeService.ChangeHarmoney(0, 2);
            ChangeService.ChangeMetronome(576, 3, 4);
            ChangeService.ChangeHarmoney(576, -2);
            SetSongSysEx("3 F0 43 10 4C 00 00 7E 00 F7");
            ChangeService.Commit();

            string path = Path.Combine(Path.GetTempPath(), "export-" + System.Guid.NewGuid() + ".mid");
            FileSaver.SaveToBinaryFile(MusicByteFormatter.ConvertToByte(), path);
            // The second argument turns on NAudio's strict checking, so a malformed chunk fails
            // the read.
            MidiFile file = new MidiFile(path, true);
            File.Delete(path);

            Assert.Equal(1, file.FileFormat);
            // At 144 ticks per quarter note, 576 is four quarters, the start of the second 4/4
            // bar.
            Assert.Equal(144, file.DeltaTicksPerQuarterNote);
            Assert.Equal(10, file.Tracks);
            // Track 0's notes share the first chunk with tempo, meter and key, while song track 2
            // is file.Events[2].
            List<string> conductor = file.Events[0].Select(describe).ToList();
            Assert.Equal(new[] { "0 tempo 500000", "0 meter 4/4", "0 key 2 0", "576 tempo 1000000", "576 meter 3/4", "576 key -2 0" },
                conductor.Where(e => e.Contains("tempo") || e.Contains("meter") || e.Contains("key")));
            Assert.Contains("0 on 1 60 100", conductor);
            Assert.Contains("144 off 1 60", conductor);
            Assert.Equal(new[]
            {
                // NAudio reads a SysEx up to F7 and keeps the count after F0 as its first byte.
                "0 sysex 08 43 10 4C 00 00 7E 00",
                "0 cc 4 0 0", "0 cc 4 32 0", "0 program 4 0",
                // A high-precision controller: the high part on n, the low part on n+32.
                "288 cc 4 2 7", "288 cc 4 34 104",
                // At one tick a note ends before the next one starts.
                "576 on 4 67 90", "720 off 4 67", "720 on 4 67 91", "864 off 4 67",
            }, file.Events[2].Select(describe).Where(e => !e.Contains("Meta") && !e.Contains("EndTrack")));
            // Each track names its port in a device name meta event (FF 09).
            Assert.Equal("Stand-in MIDI Out 1", file.Events[2].OfType<TextEvent>().Single(e => e.MetaEventType == MetaEventType.DeviceName).Text);
        }
    }
}
