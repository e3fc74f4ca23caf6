/*
 * Drives four Windows Forms dialogs as a user would: it finds their controls by name, sets values
 * and clicks through AcceptButton. It then checks the song data, undo history, sent MIDI, saved
 * settings and callbacks that result. Songs are built through TestApp helpers such as AddNote and
 * SetSongSysEx before a dialog opens.
 */
using System.Linq;
using System.Windows.Forms;
using Scorerol.dataStore;
using Scorerol.dataStore.settingDto;
using Scorerol.io.file;
using Scorerol.service.generalStatus;
using Scorerol.service.music;
using Scorerol.ui.common.callBack;
using Scorerol.ui.instrumentSetting;
using Scorerol.ui.musicSetting;
using Scorerol.ui.valueChanger;
using Xunit;

namespace Scorerol.Tests
{
    /// <summary>
    /// Jobs 12, 20, 22 and 24 through their Windows Forms dialogs.
    /// </summary>
    public class DialogTests : TestApp
    {
        /// <summary>
        /// Searches the whole control tree, nested containers included. Single throws unless
        /// exactly one control has that name, so a renamed or duplicated control fails the test
        /// here.
        /// </summary>
        private static T control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void ValueChangerFixesTheVelocityOfTheSelectedNotes()
        {
            MusicDb.NOTERow selected = AddNote(0, 0, 144, 60);
            // Without a fifth argument AddNote's note is expected at velocity 100, which the
            // unselected note must keep.
            MusicDb.NOTERow other = AddNote(0, 144, 288, 62);
            selected.IS_SELECTED = true;
            ChangeService.Commit();

            ValueChanger form = new ValueChanger();
            form.Show();
            control<TextBox>(form, "valueBox").Text = "64";
            control<RadioButton>(form, "fixRadio").Checked = true;
            // PerformClick runs okButton_Click directly. The selected lane is expected to be
            // velocity here, so the fixed value lands on VELOCITY.
            form.AcceptButton.PerformClick();

            Assert.Equal(64, selected.VELOCITY);
            Assert.Equal(100, other.VELOCITY);
            Assert.True(HistoryService.CanUndo());
            // The dialog closed itself after applying the change, which disposes a form opened
            // with Show.
            Assert.True(form.IsDisposed);

            // A negative random range reaches the out-of-range box (ErrorWriter's WPF MessageBox,
            // which Mono cannot load) and changes nothing.
            form = new ValueChanger();
            form.Show();
            control<TextBox>(form, "valueBox").Text = "-5";
            control<RadioButton>(form, "randomRadio").Checked = true;
            // FileName names the assembly that failed to load, so this pins the failure to the
            // message box rather than to the change logic.
            System.IO.FileNotFoundException box = Assert.Throws<System.IO.FileNotFoundException>(() => form.AcceptButton.PerformClick());
            Assert.StartsWith("PresentationFramework", box.FileName);
            Assert.Equal(64, selected.VELOCITY);
            // The click threw before okButton_Click reached its own Close, so the test closes the
            // form itself.
            form.Close();

            // The tempo lane can only be set, and a selection dragged right to left is set from its left edge.
            ChangeService.ChangeEffect(0, 576, 80, 0, -3);
            ChangeService.Commit();
            GeneralStatusService.SetSelectedEffect(GeneralStatusService.GetEventCatalog().Single(c => c.ControlNumber == -3));
            // The range runs backward from 1152 to 576. The expected result is the point at 576
            // set to 90, with no new point at 1152.
            GeneralStatusService.SetSelectionData(new SelectRange() { IsEffectSelected = true, StartTiming = 1152, EndTiming = 576 });
            form = new ValueChanger();
            form.Show();
            // With the tempo lane selected, Load disables the add, multiply and random modes.
            Assert.Equal(new[] { false, false, false, true }, new[] { "addRadio", "multiplyRadio", "randomRadio", "fixRadio" }.Select(n => control<RadioButton>(form, n).Enabled));
            Assert.True(control<RadioButton>(form, "fixRadio").Checked);
            control<TextBox>(form, "valueBox").Text = "90";
            form.AcceptButton.PerformClick();

            // Only one tempo point is expected, at 576 with value 90, so the fix replaced the 80
            // rather than adding a second point.
            Assert.Equal(new[] { "576 90" }, MidiService.GetTempo().Select(t => t.TIMING + " " + t.VALUE));
        }

        [Fact]
        public void SysExPanelWritesTheSongsSysExAndSendsItOnReset()
        {
            // Each entry is a 1-based track number followed by the hex bytes, as the TRACK_NUMBER
            // and CMD_STR check below shows.
            SetSongSysEx("1 F0 7E 7F 09 01 F7", "3 F0 43 10 4C 00 00 7E 00 F7");
            // The second entry is on 1-based track 3, which is track index 2, so moving that track
            // to the second port sends its SysEx on port 1.
            ChangeService.ChangePort(2, "Stand-in MIDI Out 2");

            SysExUsePanel form = new SysExUsePanel();
            form.Show();
            DataGridView grid = control<DataGridView>(form, "sysExGrid");
            grid.ClearSelection();
            // Only the first row, the track-1 SysEx, is selected before Delete.
            grid.Rows[0].Selected = true;
            control<Button>(form, "deleteButton").PerformClick();
            form.AcceptButton.PerformClick();

            Assert.Equal("3 F0 43 10 4C 00 00 7E 00 F7", StaticStore.DbInstance.SYSEX.Select(s => s.TRACK_NUMBER + " " + s.CMD_STR).Single());
            Assert.True(HistoryService.CanUndo());
            Assert.Contains("1 F0 43 10 4C 00 00 7E 00 F7", SentMidi());
            // The first two sent messages are the reset SysEx to each port, and they carry the
            // same bytes as the deleted entry. Skipping them checks that the deleted entry was not
            // sent as well.
            Assert.DoesNotContain("0 F0 7E 7F 09 01 F7", SentMidi().Skip(2));
        }

        [Fact]
        public void InstrumentSettingMapsAPortToAnInstrumentFile()
        {
            using (new KeptSettings())
            {
                int refreshed = 0;
                VisualCallBackManager.CallBackFunc count = () => refreshed++;
                VisualCallBackManager.Add(VisualCallBackManager.Keys.RefreshChSetting, count);
                // Starts from the current mapping plus GM.xls for the first port, so the dialog
                // has an existing entry to remove.
                SettingSaver.SaveInstrument(new System.Collections.Generic.Dictionary<string, string>(SettingLoader.ReadInstrumentFileMapping()) { { "Stand-in MIDI Out 1", "GM.xls" } });

                InstrumentSetting form = new InstrumentSetting();
                form.Show();
                DataGridView grid = control<DataGridView>(form, "portGrid");
                Assert.Equal(new[] { "Stand-in MIDI Out 1", "Stand-in MIDI Out 2" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
                // Choosing the noInstrumentFile caption is expected to drop the first port's
                // entry, as checked below.
                grid.Rows[0].Cells[1].Value = TextLoader.GetText("noInstrumentFile");
                grid.Rows[1].Cells[1].Value = "GM.xls";
                form.AcceptButton.PerformClick();
                VisualCallBackManager.Remove(VisualCallBackManager.Keys.RefreshChSetting, count);

                Assert.Equal("GM.xls", SettingLoader.ReadInstrumentFileMapping()["Stand-in MIDI Out 2"]);
                Assert.False(SettingLoader.ReadInstrumentFileMapping().ContainsKey("Stand-in MIDI Out 1"));
                // The shipped mapping of a port that is not connected stays.
                Assert.Equal("GM.xls", SettingLoader.ReadInstrumentFileMapping()["Microsoft GS Wavetable Synth"]);
                // OK raises RefreshChSetting exactly once.
                Assert.Equal(1, refreshed);
            }
        }
        [Fact]
        public void AboutBoxShowsTheProgramAndTheHelpPageIsThere()
        {
            ui.softwareInfo.SoftwareInfo form = new ui.softwareInfo.SoftwareInfo();
            form.Show();

            Assert.Equal("About Scorerol", form.Text);
            Assert.StartsWith("Scorerol" + System.Environment.NewLine + "Version: ", control<Label>(form, "label").Text);
            Assert.Null(control<PictureBox>(form, "pictureBox").Image);
            form.AcceptButton.PerformClick();
            Assert.True(form.IsDisposed);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Folder, "resource", "help", "index.html")));
        }
    }
}
