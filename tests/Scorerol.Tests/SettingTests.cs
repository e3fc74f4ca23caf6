/*
 * Tests how settings are read at start-up, saved on exit, and switched by language, using the
 * program's static services. Each test that writes files under resource/setting runs inside
 * KeptSettings, so those files are put back afterwards. loadInitData runs the whole start-up read.
 * It lets one WPF load failure through, so the settings already read can still be checked. The
 * first test answers the modal language dialog from a timer, because LoadInitData does not return
 * until that dialog closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Scorerol.dataStore.settingDto;
using Scorerol.io.file;
using Scorerol.service.generalStatus;
using Scorerol.ui.common.callBack;
using Xunit;

namespace Scorerol.Tests
{
    /// <summary>
    /// Jobs 1, 23 and 26: the settings read at start, the language switch and the settings kept
    /// on exit.
    /// </summary>
    public class SettingTests : TestApp
    {
        /// <summary>
        /// Runs start-up's setting steps. Its last step makes WPF brushes, which do not load under
        /// Mono; every step before it has run by then.
        /// </summary>
        private static void loadInitData()
        {
            // Only a TypeLoadException whose message names PresentationCore is swallowed. Any
            // other failure in the loader still fails the test.
            try
            {
                SettingLoader.LoadInitData();
            }
            catch (System.TypeLoadException e) when (e.Message.Contains("PresentationCore"))
            {
            }
        }

        /// <summary>
        /// Starts from the kept setting files, with no language chosen yet, so the loader opens the
        /// language dialog.
        /// </summary>
        [Fact]
        public void FirstStartAsksForTheLanguageAndReadsTheSettings()
        {
            using (new KeptSettings())
            {
                // The language dialog is answered from inside its own modal loop.
                Timer answer = new Timer() { Interval = 50 };
                // The timer ticks on the UI thread while the dialog's modal loop runs. Each tick
                // answers every open LanguageSelecter form.
                answer.Tick += (s, e) =>
                {
                    // ToList copies the form list first, because clicking the accept button closes
                    // the form and changes Application.OpenForms during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Name == "LanguageSelecter").ToList())
                    {
                        ((ComboBox)form.Controls["languageBox"]).SelectedIndex = 1;
                        // Index 1 of the key list asserted below is "ja", so choosing it and
                        // accepting makes Japanese the saved language.
                        form.AcceptButton.PerformClick();
                    }
                };
                // The timer must be running before the load starts, since the load blocks inside
                // the dialog.
                answer.Start();
                loadInitData();
                answer.Stop();

                // The key order fixes which language each combo index picks.
                Assert.Equal(new[] { "en", "ja" }, TextLoader.LanguageKeyList);
                Assert.Equal("ja", GeneralStatusService.GetLanguage());
                // Defaults read at first start: width 900, height 600, top 100, left 100.
                Assert.Equal(new[] { 900, 600, 100, 100 }, new[] { GeneralStatusService.GetWindowWidth(), GeneralStatusService.GetWindowHeight(), GeneralStatusService.GetWindowTop(), GeneralStatusService.GetWindowLeft() });
                // At horizontal scale 0 the visible timing span is 5760 ticks.
                Assert.Equal(5760d, GeneralStatusService.GetTimingScope());
                // The event catalog holds ten controllers in this order. The user-added test below
                // counts on this size.
                Assert.Equal(new[] { -1, 11, 1, -2, -3, 7, 10, 91, 93, 0x42 }, GeneralStatusService.GetEventCatalog().Select(c => c.ControlNumber));
                // With Japanese chosen, the catalog names come from the Japanese texts.
                Assert.Equal("ベロシティ", GeneralStatusService.GetEventCatalog()[0].Name);
                Assert.Equal("GM System On", GeneralStatusService.GetSysExCatalog()[0].NameTag);
                Assert.Equal(new[] { "F0", "7E", "7F", "09", "01", "F7" }, GeneralStatusService.GetSysExCatalog()[0].Command);
            }
        }

        /// <summary>
        /// A callback registered under RefreshLanguage records the play button's text at the moment
        /// it runs. Seeing the Japanese text proves that SetLanguage reloads the texts before it
        /// calls the views.
        /// </summary>
        [Fact]
        public void LanguageSwitchReloadsTheTextsBeforeTheViewsRefresh()
        {
            string seen = null;
            VisualCallBackManager.CallBackFunc refresh = () => seen = TextLoader.GetText("playButton");
            VisualCallBackManager.Add(VisualCallBackManager.Keys.RefreshLanguage, refresh);
            GeneralStatusService.SetLanguage("ja");
            // Removing the callback keeps it from firing in later tests that change the language.
            VisualCallBackManager.Remove(VisualCallBackManager.Keys.RefreshLanguage, refresh);

            Assert.Equal("再生", seen);
            // Switching back to English restores the texts the other tests expect.
            GeneralStatusService.SetLanguage("en");
            Assert.Equal("Play", TextLoader.GetText("playButton"));
            // outOfRange is a format string with two placeholders, filled here with 0 and 127.
            Assert.Equal("Enter a value from 0 to 127.", string.Format(TextLoader.GetText("outOfRange"), 0, 127));
        }

        [Fact]
        public void SettingsSavedOnExitAreReadAtTheNextStart()
        {
            using (new KeptSettings())
            {
                // The values differ from the defaults so the reload can be seen to read them. A
                // height of 0 and a negative top test how edge values are handled.
                GeneralStatusService.SetWindowWidth(1024);
                GeneralStatusService.SetWindowHeight(0);
                GeneralStatusService.SetWindowTop(-8);
                GeneralStatusService.SetWindowLeft(30);
                GeneralStatusService.SetLanguage("ja");
                GeneralStatusService.SetHorizontalScale(2);
                SettingSaver.SaveGeneralSetting();
                // The language and scale are changed after saving. The reload must set them back
                // from the file, not leave them as they are.
                GeneralStatusService.SetLanguage("en");
                GeneralStatusService.SetHorizontalScale(0);

                loadInitData();

                Assert.Equal("ja", GeneralStatusService.GetLanguage());
                // A height of 0 falls back to 600.
                Assert.Equal(new[] { 1024, 600, -8, 30 }, new[] { GeneralStatusService.GetWindowWidth(), GeneralStatusService.GetWindowHeight(), GeneralStatusService.GetWindowTop(), GeneralStatusService.GetWindowLeft() });
                // A scale of 2 shrinks the visible span by 0.8 once for each step, so 5760 × 0.8 ×
                // 0.8 = 3686.4 ticks, compared to 6 digits.
                Assert.Equal(2, GeneralStatusService.GetHorizontalScale());
                Assert.Equal(5760d * 0.8 * 0.8, GeneralStatusService.GetTimingScope(), 6);
            }
        }
        /// <summary>
        /// Saves a SysEx list and reads it back through LoadSysEx, which reports success with true.
        /// </summary>
        [Fact]
        public void SysExRegistryIsSavedAndReadBack()
        {
            using (new KeptSettings())
            {
                // The second entry has an empty command.
                SettingSaver.SaveSysEx(new List<SysExCatalog>()
                {
                    new SysExCatalog() { NameTag = "Reset", Command = new[] { "F0", "7E", "7F", "09", "01", "F7" } },
                    new SysExCatalog() { NameTag = "Empty", Command = new string[0] },
                });
                Assert.True(SettingLoader.LoadSysEx());

                // A name with no command is not read back.
                Assert.Equal("Reset|F0 7E 7F 09 01 F7", string.Join(",", GeneralStatusService.GetSysExCatalog().Select(c => c.NameTag + "|" + string.Join(" ", c.Command))));
            }
        }

        /// <summary>
        /// Selects the second built-in controller before the catalog is rebuilt from the saved
        /// effect file.
        /// </summary>
        [Fact]
        public void EffectRegistryAddsUserControllersAndKeepsTheSelection()
        {
            using (new KeptSettings())
            {
                GeneralStatusService.SetSelectedEffect(GeneralStatusService.GetEventCatalog()[1]);
                // One user controller is saved. The catalog grows from ten entries to eleven, with
                // the new one added last.
                SettingSaver.SaveEffect(new List<MIDIEventCatalog>() { new MIDIEventCatalog() { Name = "Breath", ControlNumber = 2, UseHighPrecision = true } });
                SettingLoader.LoadEventCatalog();

                MIDIEventCatalog added = GeneralStatusService.GetEventCatalog().Last();
                Assert.Equal(11, GeneralStatusService.GetEventCatalog().Count);
                // The loaded controller keeps its number and precision flag, and is marked as
                // user-added.
                Assert.Equal("Breath 2 True True", added.Name + " " + added.ControlNumber + " " + added.UseHighPrecision + " " + added.IsUserAdded);
                // The selection moves to the same controller of the rebuilt catalog.
                Assert.Same(GeneralStatusService.GetEventCatalog()[1], GeneralStatusService.GetSelectedEffect());
            }
        }
    }
}
