using System;
using System.Collections.Generic;
using System.IO;
using Scorerol.dataStore;
using Scorerol.dataStore.settingDto;
using Scorerol.io.file;
using Scorerol.io.music;
using Scorerol.service.generalStatus;
using Scorerol.service.music;
using Xunit;

// The program keeps its song, settings and ports in static state, as one window does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scorerol.Tests
{
    /// <summary>
    /// Starts the program's parts as MainWindow does (the window itself is WPF, which does not
    /// load under Mono) and gives each test a new song.
    /// </summary>
    public abstract class TestApp
    {
        public static readonly string Folder = Path.GetDirectoryName(typeof(TestApp).Assembly.Location);
        private static readonly string midiLog = Path.Combine(Path.GetTempPath(), "scorerol-midi-" + Guid.NewGuid() + ".log");
        private static bool started;
        private static bool shortcutsAdded;

        protected TestApp()
        {
            Directory.SetCurrentDirectory(Folder);
            if (!started)
            {
                Environment.SetEnvironmentVariable("SCOREROL_MIDI_LOG", midiLog);
                TextLoader.SetUpLanguageList();
                MIDIFacade.RefreshPortList();
                GeneralStatusService.SetPortCatalog(MIDIFacade.GetPortInfo());
                MIDIFacade.OpenAllPort();
                started = true;
            }
            GeneralStatusService.SetLanguage("en");
            SettingLoader.LoadEventCatalog();
            SettingLoader.LoadSysEx();
            MIDIPortCatalog port = MIDIFacade.GetPortInfo()[0];
            ChangeService.NewMusic(port.Name, port.Instruments[0]);
            GeneralStatusService.SetSelectedTrackNumber(0);
            GeneralStatusService.SetSelectionData(new SelectRange());
            GeneralStatusService.SetSelectedEffect(GeneralStatusService.GetEventCatalog()[0]);
            ClearMidi();
        }

        protected static void ClearMidi()
        {
            File.Delete(midiLog);
        }

        /// <summary>
        /// What the winmm stand-in received since the last clear: the port and the hex bytes of
        /// each message.
        /// </summary>
        protected static List<string> SentMidi()
        {
            return File.Exists(midiLog) ? new List<string>(File.ReadAllLines(midiLog)) : new List<string>();
        }

        /// <summary>
        /// A key as MainWindow.Window_KeyDown hands it to the shortcut commands.
        /// </summary>
        protected static void Press(System.Windows.Input.Key key, bool withCtrl = false)
        {
            if (!shortcutsAdded)
            {
                util.ShortcutKeyCallBack.AddDefaultCmds();
                shortcutsAdded = true;
            }
            Assert.True(util.ShortcutKeyCallBack.HasCmd(key, withCtrl));
            util.ShortcutKeyCallBack.DoCmd(key, withCtrl);
        }

        /// <summary>
        /// Gives the song its SysEx, each as "track command" with the 1-based track, in order.
        /// </summary>
        protected static void SetSongSysEx(params string[] trackAndCommands)
        {
            MusicDb.SYSEXDataTable table = DisplayService.GetSysExTableCopy();
            foreach (string trackAndCommand in trackAndCommands)
            {
                MusicDb.SYSEXRow row = table.NewSYSEXRow();
                row.ORDER = table.Rows.Count;
                row.TRACK_NUMBER = int.Parse(trackAndCommand.Split(' ')[0]);
                row.CMD_STR = trackAndCommand.Substring(trackAndCommand.IndexOf(' ') + 1);
                table.AddSYSEXRow(row);
            }
            ChangeService.UpdateSysExTable(table);
        }

        protected static MusicDb.NOTERow AddNote(int track, int on, int off, int key, int velocity = 100)
        {
            MusicDb.NOTERow note = ChangeService.GetNewNoteForInsert(on, off - on, velocity, track, key, common.ChromaticType.Natural);
            ChangeService.InsertNewNote(note);
            return note;
        }

        /// <summary>
        /// Restores the files under resource/setting when disposed, for tests that save settings.
        /// </summary>
        protected sealed class KeptSettings : IDisposable
        {
            private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

            public KeptSettings()
            {
                foreach (string file in Directory.GetFiles(Path.Combine(Folder, "resource", "setting")))
                {
                    files[file] = File.ReadAllBytes(file);
                }
            }

            public void Dispose()
            {
                foreach (KeyValuePair<string, byte[]> file in files)
                {
                    File.WriteAllBytes(file.Key, file.Value);
                }
            }
        }
    }
}
