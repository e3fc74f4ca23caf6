/*
 * Code-behind for the main window's ribbon. It turns clicks, toggles and text edits into calls on
 * GeneralStatusService, ChangeService and MusicPlayer, and redraws its own labels, images and
 * check states from that shared status. On load it builds the language menu, fills the key and
 * meter combo boxes, and registers RefreshEditTools, RefreshLanguage and NotifyTempoChange with
 * VisualCallBackManager so other code can refresh the ribbon by key. Exclusive button groups (note
 * values, accidentals, grid sizes, write/edit mode, key/meter placement) are kept exclusive by
 * hand in each click handler. The grid spacing sent to the status depends on both the checked grid
 * button and the triplet flag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Scorerol.service.generalStatus;
using System.IO;
using Scorerol.util;
using Scorerol.io.file;
using Scorerol.ui.common.callBack;
using Scorerol.dataStore;
using Scorerol.ui.valueChanger;
using Scorerol.common;
using System.Windows;
using Encoding = System.Text.Encoding;
using MessageBox = System.Windows.MessageBox;
using Binding = System.Windows.Data.Binding;
using TextBox = System.Windows.Controls.TextBox;
using Scorerol.ui.sysExRegistry;
using Scorerol.ui.instrumentSetting;
using Scorerol.ui.softwareInfo;
using Scorerol.ui.musicSetting;
using Scorerol.service.music;
using Scorerol.io.music;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;
using Scorerol.ui.effectRegistry;
using System.Windows.Media.Imaging;

namespace Scorerol.ui.ribbonBar
{
    /// <summary>
    /// 主窗口的工具栏
    /// </summary>
    public partial class RibbonBar : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RibbonBar()
        {
            // Builds the named controls from the XAML; every handler in this class reads or writes
            // those fields.
            this.InitializeComponent();
        }

        /// <summary>
        /// アプリ起動時の初期化処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ribbon_Loaded(object sender, RoutedEventArgs e)
        {
            // 言語リストメニューの初期化
            List<String> languageKeyList = TextLoader.LanguageKeyList;
            // The two lists are paired by index: key i becomes the item's Name and name i its
            // visible Header. The loop runs over the key list's count, so the name list must be at
            // least as long.
            List<String> languageNameList = TextLoader.LanguageNameList;
            for (int i = 0; i < languageKeyList.Count; i++)
            {
                System.Windows.Controls.Ribbon.RibbonApplicationMenuItem item = new System.Windows.Controls.Ribbon.RibbonApplicationMenuItem();
                item.IsCheckable = true;
                // The Name carries the language key. languageMenu_Click passes it to SetLanguage,
                // and RefreshLanguage compares it with GetLanguage to set the check marks.
                item.Name = languageKeyList[i];
                item.Header = languageNameList[i];
                // Every item shares one handler, which tells the items apart only by their Name.
                item.Click += new RoutedEventHandler(languageMenu_Click);
                this.languageMenu.Items.Add(item);
            }

            // メニューアイテムの文言更新
            this.RefreshLanguage();

            // コールバック関係
            VisualCallBackManager.Add(VisualCallBackManager.Keys.RefreshEditTool, this.RefreshEditTools);
            // Registering these methods lets other components refresh this ribbon through the
            // keys. setGridSpaceToModel in this class invokes the RefreshEditTool key itself.
            VisualCallBackManager.Add(VisualCallBackManager.Keys.RefreshLanguage, this.RefreshLanguage);
            VisualCallBackManager.Add(VisualCallBackManager.Keys.RefreshTempo, this.NotifyTempoChange);

            // カーソルモードの初期化
            GeneralStatusService.SetCursorMode(CursorMode.None);

            // 調号、拍子記号コンボボックスのリストを準備する
            this.harmoneyKeyComboBox.ItemsSource = new List<String>() { "+7", "+6", "+5", "+4", "+3", "+2", "+1", "0", "-1", "-2", "-3", "-4", "-5", "-6", "-7" };
            // Index 7 is "0" in the fifteen-entry list running from "+7" to "-7", so a new song
            // starts with no sharps or flats selected.
            this.harmoneyKeyComboBox.SelectedIndex = 7;

            this.meterComboBox.ItemsSource = new List<String>() { "1/4", "2/4", "3/4", "4/4", "5/4", "6/4", "7/4", "1/8", "2/8", "3/8", "4/8", "5/8", "6/8", "7/8", "9/8", "11/8" };
            // Index 3 is "4/4". meterComboBox_SelectionChanged splits it on "/" into a meter of 4
            // and a note of 4.
            this.meterComboBox.SelectedIndex = 3;

            // 編集ツールの表示を更新
            this.RefreshEditTools();

            // The tempo box shows the song's initial tempo from the start.
            this.NotifyTempoChange();
        }

        /// <summary>
        /// 言語メニュー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void languageMenu_Click(object sender, RoutedEventArgs e)
        {
            // The handler is attached to each item separately, so OriginalSource is the clicked
            // item, and its Name is the language key set in Ribbon_Loaded.
            System.Windows.Controls.Ribbon.RibbonApplicationMenuItem item = (System.Windows.Controls.Ribbon.RibbonApplicationMenuItem)e.OriginalSource;
            String key = item.Name;
            // Only the status is changed here. The check marks and texts follow when
            // RefreshLanguage runs, which is registered under the RefreshLanguage key.
            GeneralStatusService.SetLanguage(key);
        }


        /// <summary>
        /// Copy modeが変更された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void copyMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is the entry built from the "copyToSelectedCh" text in RefreshLanguage.
            // Choosing it sets RestrictToSelectedTr to true, and index 1 sets it to false.
            GeneralStatusService.GetSelectionData().RestrictToSelectedTr = this.copyMode.SelectedIndex == 0;
        }

        /// <summary>
        /// 「編集ツール」の表示更新
        /// </summary>
        public void RefreshEditTools()
        {
            // おおもとの状態を読み込んで反映する
            this.harmoneyKeyButton.IsChecked = false;
            // Both placement toggles are cleared, and cursor mode is set to None at the end of
            // this method, so any pending key or meter placement is cancelled whenever this
            // refresh runs.
            this.meterButton.IsChecked = false;
            // While playing, the button shows the temporary-stop label and image, because a click
            // then stops playback in playButton_Click; otherwise it shows the play label and
            // image.
            if (MusicPlayer.IsPlaying)
            {
                // The path is built from the process's current working directory, so the resource
                // folder must sit under that directory, not necessarily next to the executable.
                String filePath = Directory.GetCurrentDirectory() + "\\resource\\image\\temporaryStop.png";
                this.playButton.Label = TextLoader.GetText("temporaryStopButton");
                this.playButton.LargeImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(filePath));
                // The small image reuses the same BitmapImage object as the large one, so both
                // sizes always show the same picture.
                this.playButton.SmallImageSource = this.playButton.LargeImageSource;
            }
            else
            {
                String filePath = Directory.GetCurrentDirectory() + "\\resource\\image\\playButton.png";
                this.playButton.Label = TextLoader.GetText("playButton");
                this.playButton.LargeImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(filePath));
                this.playButton.SmallImageSource = this.playButton.LargeImageSource;
            }

            // Setting None after unchecking the two toggles keeps the cursor mode consistent with
            // the toggles' state.
            GeneralStatusService.SetCursorMode(CursorMode.None);


        }

        /// <summary>
        /// リボンメニュー表示文言更新処理
        /// </summary>
        public void RefreshLanguage()
        {
            // 言語メニュー
            ItemCollection itemColection = this.languageMenu.Items;
            // Only the item whose Name equals the current language key is checked and all others
            // are unchecked, so the checkable menu behaves as a single choice. Items created in
            // Ribbon_Loaded are RibbonApplicationMenuItem, which casts to RibbonMenuItem.
            foreach (System.Windows.Controls.Ribbon.RibbonMenuItem item in itemColection)
            {
                item.IsChecked = item.Name == GeneralStatusService.GetLanguage();
            }

            this.editMenu.Header = TextLoader.GetText("scoreMenu");
            this.listeningMenu.Header = TextLoader.GetText("listeningMenu");

            this.newTip.ToolTip = TextLoader.GetText("newMenu");
            this.openTip.ToolTip = TextLoader.GetText("openMenu");
            this.oaveTip.ToolTip = TextLoader.GetText("saveMenu");
            this.playButton.ToolTipDescription = TextLoader.GetText("playButtonToolTip");
            this.openButton.Header = TextLoader.GetText("openMenu");
            this.exitButton.Header = TextLoader.GetText("exitMenu");

            this.newButton.Header = TextLoader.GetText("newMenu");
            this.openButton.Header = TextLoader.GetText("openMenu");
            this.saveButton.Header = TextLoader.GetText("saveMenu");
            this.saveAsButton.Header = TextLoader.GetText("saveAsMenu");
            this.settingMenu.Content = TextLoader.GetText("settingMenu");
            this.sysExMenu.Header = TextLoader.GetText("sysExRegistryMenu");
            this.midiMenu.Header = TextLoader.GetText("instrumentRegistryMenu");
            this.helpMenu.Content = TextLoader.GetText("helpMenu");
            this.guideMenu.Header = TextLoader.GetText("referenceMenu");
            this.aboutMenu.Header = TextLoader.GetText("softwareInfoMenu");
            // This is a fixed string, not taken from TextLoader, so it reads the same whatever
            // language is selected.
            this.languageMenu.Header = "Language";
            this.effectMenu.Header = TextLoader.GetText("effectRegistryMenu");

            // 再生ボタン
            this.playButton.Label = TextLoader.GetText(MusicPlayer.IsPlaying ? "temporaryStopButton" : "playButton");
            this.stopButton.Label = TextLoader.GetText("stopButton");
            this.playFromStartButton.Label = TextLoader.GetText("playFromStartButton");

            // 入力モード
            this.writeButton.Label = TextLoader.GetText("writingMode");
            this.editButton.Label = TextLoader.GetText("editingMode");

            // 音価
            this.writingNoteMenu.Header = TextLoader.GetText("writingNoteMenu");

            // 入力音価
            this.inputValueMenu.Header = TextLoader.GetText("inputValueMenu");
            this.velocityLabel.Content = TextLoader.GetText("velocity");
            this.chromaticInputLabel.Content = TextLoader.GetText("chromaticInput");

            //グリッドメニュー
            this.gridMenu.Header = TextLoader.GetText("gridMenu");
            this.useGridButton.Label = TextLoader.GetText("useGridButton");
            this.gridSpaceLabel.Content = TextLoader.GetText("gridSpace");

            //小節メニュー
            this.barMenu.Header = TextLoader.GetText("barMenu");

            // 編集
            this.copyMenu.Header = TextLoader.GetText("editMenu");
            // Replacing ItemsSource rebuilds the list with the new language texts, so the
            // selection is set again at the end of this method.
            this.copyMode.ItemsSource = new List<string>() { TextLoader.GetText("copyToSelectedCh"), TextLoader.GetText("copyToOriginalCh") };
            this.redoButton.Label = TextLoader.GetText("redoMenu");
            this.undoButton.Label = TextLoader.GetText("undoMenu");
            this.copyButton.Label = TextLoader.GetText("copyMenu");
            this.pasteButton.Label = TextLoader.GetText("pasteMenu");
            this.keyLabel.Content = TextLoader.GetText("keyLabel");
            this.noteLabel.Content = TextLoader.GetText("noteLabel");

            // 半音変更メニュー
            this.valueChangeMenu.Header = TextLoader.GetText("valueChangeMenu");
            this.octaveUpButton.Label = TextLoader.GetText("octaveUpButton");
            this.octaveDownButton.Label = TextLoader.GetText("octaveDownButton");
            this.changeValueButton.Label = TextLoader.GetText("changeValueButton");

            // 楽曲の設定
            this.musicSettingMenu.Header = TextLoader.GetText("musicSetting");
            this.tempoLabel.Content = TextLoader.GetText("tempo");

            // 初期設定
            this.initSettingMenu.Header = TextLoader.GetText("initSettingMenu");
            this.sysExButton.Label = TextLoader.GetText("sysExSettingPanelLabel");

            //グリッド間隔ボタン更新
            refreshGridSpaceButton();

            // Index 0 is selected again after every language refresh, so an earlier choice of
            // index 1 is not kept across a language change.
            this.copyMode.SelectedIndex = 0;
        }

        /// <summary>
        /// 調号ボタンを押したときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void harmoneyKeyButton_Click(object sender, RoutedEventArgs e)
        {
            // The toggle's new state chooses between key placement and no mode. The meter toggle
            // is cleared in both cases, so at most one of the two toggles is checked.
            if (this.harmoneyKeyButton.IsChecked.Value)
            {
                GeneralStatusService.SetCursorMode(CursorMode.ChangeHarmoneyKey);
            }
            else
            {
                GeneralStatusService.SetCursorMode(CursorMode.None);
            }
            this.meterButton.IsChecked = false;
            // The selected key is sent even when the toggle was just turned off. int.Parse accepts
            // a leading sign, so "+3" gives 3, "-5" gives -5 and "0" gives 0.
            GeneralStatusService.SetChangingHarmoneyKey(int.Parse((String)harmoneyKeyComboBox.SelectedValue));
        }

        /// <summary>
        /// 調号コンボボックスの調号が変更された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void harmoneyKeyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a key always arms key placement and checks the toggle, whatever its previous
            // state, and it clears the meter toggle.
            this.harmoneyKeyButton.IsChecked = true;
            GeneralStatusService.SetCursorMode(CursorMode.ChangeHarmoneyKey);
            this.meterButton.IsChecked = false;
            GeneralStatusService.SetChangingHarmoneyKey(int.Parse((String)harmoneyKeyComboBox.SelectedValue));
        }

        /// <summary>
        /// 拍子記号コンボボックスを押したときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void meterButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the key button, this does not resend the meter values. They stay as
            // meterComboBox_SelectionChanged last set them.
            if (this.meterButton.IsChecked.Value)
            {
                GeneralStatusService.SetCursorMode(CursorMode.ChangeMeter);
            }
            else
            {
                GeneralStatusService.SetCursorMode(CursorMode.None);
            }
            this.harmoneyKeyButton.IsChecked = false;
        }

        /// <summary>
        /// テンポボックスの値が変更されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tempo_TextChanged(object sender, TextChangedEventArgs e)
        {
            System.Windows.Controls.TextBox textBox = ((System.Windows.Controls.TextBox)sender);

            int value;
            // TryParse fails on empty text as well as on letters, so deleting every digit puts the
            // initial tempo back into the box at once.
            bool res = int.TryParse(textBox.Text, out value);

            // 数値ではないならテンポの値を強制的に初期化
            if (!res)
            {
                textBox.Text = MusicServiceBase.GetInitTempo().ToString();
            }


            // テンポが-もしくは0なら強制初期化
            if (textBox.Text.StartsWith("-") || textBox.Text == "0")
            {
                textBox.Text = MusicServiceBase.GetInitTempo().ToString();
            }

            // テンポが上限を超えると値を書き換えて上限値にする
            if (textBox.Text.Length > 0 && Math.Abs(int.Parse(textBox.Text)) > 300)
            {
                textBox.Text = "300";
                textBox.SelectionStart = textBox.Text.Length;
            }

            // The model receives the box's value after the resets above, so a value over 300,
            // 0 or a negative one never reaches ChangeInitTempo. The AppModel check skips the
            // model while it is not yet set.
            if (res && StaticStore.AppModel != null)
            {
                // Each accepted keystroke updates the tempo without Commit;
                // tempo_LostKeyboardFocus commits it. When the text was not a number, res is
                // false, so this call does not pass the reset value on.
                ChangeService.ChangeInitTempo(int.Parse(textBox.Text));
            }
        }

        /// <summary>
        /// テンポボックスからフォーカスが外れるとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tempo_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox textBox = ((TextBox)sender);

            // An empty box is filled with the initial tempo before parsing, so the commit below
            // still runs.
            if (textBox.Text.Length == 0)
            {
                textBox.Text = MusicServiceBase.GetInitTempo().ToString();
            }

            int value;
            bool res = int.TryParse(textBox.Text, out value);

            if (res)
            {
                // The value is set again and then committed, which makes the tempo typed while
                // focused a single committed change.
                ChangeService.ChangeInitTempo(value);
                ChangeService.Commit();
            }
        }

        /// <summary>
        /// 拍子記号コンボボックスが変更された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void meterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.meterButton.IsChecked = true;
            GeneralStatusService.SetCursorMode(CursorMode.ChangeMeter);
            this.harmoneyKeyButton.IsChecked = false;
            String meter = (String)this.meterComboBox.SelectedValue;
            // A selection of "6/8" splits into ["6", "8"]; the first part goes to SetChangingMeter
            // and the second to SetChangingNote. Every entry in the list holds exactly one "/", so
            // both parts exist.
            String[] meterParam = meter.Split(new String[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            GeneralStatusService.SetChangingMeter(int.Parse(meterParam[0]));
            GeneralStatusService.SetChangingNote(int.Parse(meterParam[1]));
        }

        /// <summary>
        /// グリッドボタンのイメージを更新する
        /// </summary>
        private void refreshGridSpaceButton()
        {
            String imagePath = Directory.GetCurrentDirectory();
            // The triplet flag picks one of two image sets for the three grid buttons, matching
            // the two spacing sets in setGridSpaceToModel (12/24/48 or 8/16/32).
            if (GeneralStatusService.GetIsTripet())
            {// 三連符表示を行う場合
                String imagePathLarge = imagePath + "\\resource\\image\\gridSize\\gridButton4oTri.png";
                String imagePathMedium = imagePath + "\\resource\\image\\gridSize\\gridButton8oTri.png";
                String imagePathSmall = imagePath + "\\resource\\image\\gridSize\\gridButton16oTri.png";
                // Only SmallImageSource is replaced; the large image of each grid button is left
                // as it was.
                this.largeGrid.SmallImageSource = new BitmapImage(new Uri(imagePathLarge));
                this.mediumGrid.SmallImageSource = new BitmapImage(new Uri(imagePathMedium));
                this.smallGrid.SmallImageSource = new BitmapImage(new Uri(imagePathSmall));

                // Returning here keeps the non-triplet images below from overwriting the triplet
                // ones.
                return;
            }
            String imagePathLarge2 = imagePath + "\\resource\\image\\gridSize\\gridButton8o.png";
            String imagePathMedium2 = imagePath + "\\resource\\image\\gridSize\\gridButton16o.png";
            String imagePathSmall2 = imagePath + "\\resource\\image\\gridSize\\gridButton32o.png";
            this.largeGrid.SmallImageSource = new BitmapImage(new Uri(imagePathLarge2));
            this.mediumGrid.SmallImageSource = new BitmapImage(new Uri(imagePathMedium2));
            this.smallGrid.SmallImageSource = new BitmapImage(new Uri(imagePathSmall2));
        }

        /// <summary>
        /// 再生ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void playButton_Click(object sender, RoutedEventArgs e)
        {
            // A single button toggles playback. Stopping here leaves MusicPlayer.CurrentTiming
            // untouched, while stopButton_Click also moves it back.
            if (MusicPlayer.IsPlaying)
            {// 再生終了
                MusicPlayer.Stop();
                return;
            }
            // 再生を始める
            MusicPlayer.Play();
        }

        /// <summary>
        /// 停止ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stopButton_Click(object sender, RoutedEventArgs e)
        {
            MusicPlayer.Stop();
            // After stopping, the play position goes back to the selection's start timing, and
            // RefreshScore redraws the score for the new position.
            MusicPlayer.CurrentTiming = GeneralStatusService.GetSelectionData().StartTiming;
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
        }

        /// <summary>
        /// 初めから再生ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void playFromStartButton_Click(object sender, RoutedEventArgs e)
        {
            MusicPlayer.Stop();
            // The timing is set between Stop and Play, so playback begins at bar 0's start timing
            // whatever the selection or the previous position.
            MusicPlayer.CurrentTiming = MusicServiceBase.GetBar(0).START_TIMING;
            MusicPlayer.Play();
        }

        /// <summary>
        /// 編集ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            // Edit and write are the two values of one flag. Each handler sets the flag, checks
            // its own button and unchecks the other, so clicking an already active button keeps it
            // checked.
            GeneralStatusService.SetIsEditing(true);
            this.writeButton.IsChecked = false;
            this.editButton.IsChecked = true;
        }

        /// <summary>
        /// 書き込みボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void writeButton_Click(object sender, RoutedEventArgs e)
        {
            // Writing mode is the false value of the same flag that editButton_Click sets to true.
            GeneralStatusService.SetIsEditing(false);
            this.editButton.IsChecked = false;
            this.writeButton.IsChecked = true;
        }

        /// <summary>
        /// 付点ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pointButton_Click(object sender, RoutedEventArgs e)
        {
            // The toggle's state is passed through unchanged; nothing else depends on it in this
            // class.
            GeneralStatusService.SetIsPointed(this.pointButton.IsChecked.Value);
        }

        /// <summary>
        /// 三連符ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void threeDivideButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set first because both refreshGridSpaceButton and setGridSpaceToModel
            // read GetIsTripet. With the medium grid checked, turning triplets on changes the
            // spacing from 16 to 24.
            GeneralStatusService.SetIsTripet(this.threeDivideButton.IsChecked.Value);
            refreshGridSpaceButton();
            setGridSpaceToModel();
        }

        /// <summary>
        /// ベロシティ増減ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSpinner_Spin(object sender, Microsoft.Windows.Controls.SpinEventArgs e)
        {
            Microsoft.Windows.Controls.ButtonSpinner spinner = (Microsoft.Windows.Controls.ButtonSpinner)sender;
            // The spinner's Content must be a TextBox, or this cast throws.
            TextBox content = (TextBox)spinner.Content;

            // An empty box counts as 0, so Increase gives "1" and Decrease gives "-1"; no range
            // check is done here.
            int value = String.IsNullOrEmpty(content.Text) ?
                        0 : Convert.ToInt32(content.Text);

            if (e.Direction == Microsoft.Windows.Controls.SpinDirection.Increase)
            {
                value++;
            }
            else
            {
                value--;
            }

            content.Text = value.ToString();
        }

        /// <summary>
        /// テンポ増減ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSpinnerTempo_SpinTo(object sender, Microsoft.Windows.Controls.SpinEventArgs e)
        {
            Microsoft.Windows.Controls.ButtonSpinner spinner = (Microsoft.Windows.Controls.ButtonSpinner)sender;
            TextBox content = (TextBox)spinner.Content;

            // An empty box counts as 1 here, not 0: Increase gives "2" and Decrease gives "0".
            int value = String.IsNullOrEmpty(content.Text) ?
                        1 : Convert.ToInt32(content.Text);

            if (e.Direction == Microsoft.Windows.Controls.SpinDirection.Increase)
            {
                value++;
            }
            else
            {
                value--;
            }

            content.Text = value.ToString();
        }

        /// <summary>
        /// ベロシティの値を変更したとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void velocity_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is clamped first to a non-negative number of at most 127, so "200" becomes
            // "127" and that value is set. Empty text fails TryParse, and the writing velocity
            // keeps its last value.
            toPlusNumeric(sender, e, 127);
            int value;
            // The AppModel check skips the status update while the model is not yet set, as in
            // tempo_TextChanged.
            if (StaticStore.AppModel != null && int.TryParse(this.velocity.Text, out value))
            {
                GeneralStatusService.SetWritingVelocity(value);
            }
        }

        /// <summary>
        /// ベロシティからフォーカスが外れるとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void velocity_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // checkZero runs first so int.Parse never sees an empty box; an empty velocity becomes
            // 0.
            checkZero(sender, e);
            GeneralStatusService.SetWritingVelocity(int.Parse(this.velocity.Text));
        }

        // 未入力の場合のゼロ値代入関数
        private void checkZero(object sender, RoutedEventArgs e)
        {
            // The sender must be a TextBox. Only empty text is replaced; any other content is left
            // for the caller to parse.
            TextBox textbox = ((TextBox)sender);
            if (textbox.Text.Length == 0)
            {
                textbox.Text = "0";
            }
        }

        // 未入力の場合の１値代入関数
        private void checkOne(object sender, RoutedEventArgs e)
        {
            // Same as checkZero, but an empty box becomes "1" instead of "0".
            TextBox textbox = ((TextBox)sender);
            if (textbox.Text.Length == 0)
            {
                textbox.Text = "1";
            }
        }

        // 数値が不正な場合に正しい値に置き換える関数
        private void toPlusNumeric(object sender, TextChangedEventArgs e, uint maxAbs)
        {
            TextBox textBox = ((TextBox)sender);

            int value;
            bool res = int.TryParse(textBox.Text, out value);

            // Non-numeric text is undone by removing what the first change inserted. In "12"
            // followed by typing "a", the change has offset 2 and length 1, which gives back "12".
            // Only the first entry of e.Changes is used.
            if (!res)
            {
                TextChange[] textChange = new TextChange[1];
                e.Changes.CopyTo(textChange, 0);
                TextChange addedText = textChange[0];
                textBox.Text = textBox.Text.Remove(addedText.Offset, addedText.AddedLength);
                textBox.SelectionStart = textBox.Text.Length;
            }


            // テキストボックスの文字が負になっていたら0に置き換える
            if (textBox.Text.StartsWith("-"))
            {
                textBox.Text = "0";
            }

            // 値が上限を超えると値を書き換えて上限値にする
            if (textBox.Text.Length > 0 && Math.Abs(int.Parse(textBox.Text)) > maxAbs)
            {
                textBox.Text = maxAbs.ToString();
                textBox.SelectionStart = textBox.Text.Length;
            }
        }
        // テンポの値が不正な場合に正しい値に置き換える関数
        private void toTempoNumeric(object sender, TextChangedEventArgs e, uint maxAbs)
        {
            TextBox textBox = ((TextBox)sender);
            // 文字が空になったら強制的に1を設定する
            if (textBox.Text.Length == 0)
            {
                textBox.Text = "1";
            }

            int value;
            bool res = int.TryParse(textBox.Text, out value);


            // 数値じゃないなら変更済みの値を削除してもとに戻す
            if (!res)
            {
                TextChange[] textChange = new TextChange[1];
                e.Changes.CopyTo(textChange, 0);
                TextChange addedText = textChange[0];
                textBox.Text = textBox.Text.Remove(addedText.Offset, addedText.AddedLength);
                textBox.SelectionStart = textBox.Text.Length;
            }


            // 文字が負かもしくは0になっていたら1に置き換える
            if (textBox.Text.StartsWith("-") || textBox.Text == "0")
            {
                textBox.Text = "1";
            }



            // 値が上限を超えると値を書き換えて上限値にする
            if (textBox.Text.Length > 0 && Math.Abs(int.Parse(textBox.Text)) > maxAbs)
            {
                textBox.Text = maxAbs.ToString();
                textBox.SelectionStart = textBox.Text.Length;
            }

        }




        /// <summary>
        /// グリッド使用ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void useGridButton_Click(object sender, RoutedEventArgs e)
        {
            // The toggle's state is passed through as the use-grid flag.
            GeneralStatusService.SetUseGrid(this.useGridButton.IsChecked.Value);
        }

        /// <summary>
        /// 全音符ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void allNoteButton_Click(object sender, RoutedEventArgs e)
        {
            // Each note handler clears all six note toggles and then checks its own, so exactly
            // one stays checked. The values 1, 2, 4, 8, 16 and 32 follow the buttons from whole
            // note to thirty-second.
            turnOffAllNoteButton();
            this.allNoteButton.IsChecked = true;
            GeneralStatusService.SetWritingNote(1);
        }

        /// <summary>
        /// 2分音符ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void halfNoteButton_Click(object sender, RoutedEventArgs e)
        {
            turnOffAllNoteButton();
            this.halfNoteButton.IsChecked = true;
            GeneralStatusService.SetWritingNote(2);
        }

        /// <summary>
        /// 4分音符ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void quaterNoteButton_Click(object sender, RoutedEventArgs e)
        {
            turnOffAllNoteButton();
            this.quaterNoteButton.IsChecked = true;
            GeneralStatusService.SetWritingNote(4);
        }

        /// <summary>
        /// 8分音符ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void eighthNoteButton_Click(object sender, RoutedEventArgs e)
        {
            turnOffAllNoteButton();
            this.eighthNoteButton.IsChecked = true;
            GeneralStatusService.SetWritingNote(8);
        }

        /// <summary>
        /// 16分音符ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sixteenthNoteButton_Click(object sender, RoutedEventArgs e)
        {
            turnOffAllNoteButton();
            this.sixteenthNoteButton.IsChecked = true;
            GeneralStatusService.SetWritingNote(16);
        }

        /// <summary>
        /// 32分音符ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ThirtySecondNoteButton_Click(object sender, RoutedEventArgs e)
        {
            turnOffAllNoteButton();
            this.thirtySecondNoteButton.IsChecked = true;
            GeneralStatusService.SetWritingNote(32);
        }

        /// <summary>
        /// 音符ボタンをすべてOFFに切り替える
        /// </summary>
        private void turnOffAllNoteButton()
        {
            this.allNoteButton.IsChecked = false;
            this.halfNoteButton.IsChecked = false;
            this.quaterNoteButton.IsChecked = false;
            this.eighthNoteButton.IsChecked = false;
            this.sixteenthNoteButton.IsChecked = false;
            this.thirtySecondNoteButton.IsChecked = false;
        }

        /// <summary>
        /// 「ナチュラル」ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void naturalButton_Click(object sender, RoutedEventArgs e)
        {
            // The status is set, and exactly one of the three accidental toggles is left checked.
            GeneralStatusService.SetWritingChromatic(ChromaticType.Natural);
            this.naturalButton.IsChecked = true;
            this.sharpButton.IsChecked = false;
            this.flatButton.IsChecked = false;
        }

        /// <summary>
        /// 「シャープ」ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SharpButton_Click(object sender, RoutedEventArgs e)
        {
            GeneralStatusService.SetWritingChromatic(ChromaticType.Sharp);
            this.naturalButton.IsChecked = false;
            this.sharpButton.IsChecked = true;
            this.flatButton.IsChecked = false;
        }

        /// <summary>
        /// 「フラット」ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FlatButton_Click(object sender, RoutedEventArgs e)
        {
            GeneralStatusService.SetWritingChromatic(ChromaticType.Flat);
            this.naturalButton.IsChecked = false;
            this.sharpButton.IsChecked = false;
            this.flatButton.IsChecked = true;
        }

        /// <summary>
        /// 「グリッド間隔大」ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void largeGrid_Click(object sender, RoutedEventArgs e)
        {
            // The check states are set before setGridSpaceToModel, which reads them to pick the
            // spacing.
            this.largeGrid.IsChecked = true;
            this.mediumGrid.IsChecked = false;
            this.smallGrid.IsChecked = false;
            setGridSpaceToModel();
        }

        /// <summary>
        /// 「グリッド間隔中」ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mediumGrid_Click(object sender, RoutedEventArgs e)
        {
            this.largeGrid.IsChecked = false;
            this.mediumGrid.IsChecked = true;
            this.smallGrid.IsChecked = false;
            setGridSpaceToModel();
        }

        /// <summary>
        /// 「グリッド間隔小」ボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void smallGrid_Click(object sender, RoutedEventArgs e)
        {
            this.largeGrid.IsChecked = false;
            this.mediumGrid.IsChecked = false;
            this.smallGrid.IsChecked = true;
            setGridSpaceToModel();
        }

        /// <summary>
        /// グリッド間隔情報の入出力場所に現在の情報をセットする
        /// </summary>
        private void setGridSpaceToModel()
        {
            // The triplet spacings are 1.5 times the plain ones: large 8 or 12, medium 16 or 24,
            // small 32 or 48. If none of the three buttons is checked, no spacing is set, but both
            // refreshes below still run.
            if (GeneralStatusService.GetIsTripet())
            {// 三連符表示を行う場合
                if (this.largeGrid.IsChecked.Value)
                {
                    GeneralStatusService.SetGridLineScape(12);
                }
                else if (this.mediumGrid.IsChecked.Value)
                {
                    GeneralStatusService.SetGridLineScape(24);
                }
                else if (this.smallGrid.IsChecked.Value)
                {
                    GeneralStatusService.SetGridLineScape(48);
                }
            }
            else
            {
                if (this.largeGrid.IsChecked.Value)
                {
                    GeneralStatusService.SetGridLineScape(8);
                }
                else if (this.mediumGrid.IsChecked.Value)
                {
                    GeneralStatusService.SetGridLineScape(16);
                }
                else if (this.smallGrid.IsChecked.Value)
                {
                    GeneralStatusService.SetGridLineScape(32);
                }
            }
            // RefreshEditTool is the key this control registered RefreshEditTools under in
            // Ribbon_Loaded; RefreshScore redraws the score with the new spacing.
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshEditTool);
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
        }


        /// <summary>
        /// Copyボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void copyButton_Click(object sender, RoutedEventArgs e)
        {
            // With a null target, a routed command runs on the element that has keyboard focus, so
            // the same button serves whichever control is focused.
            ApplicationCommands.Copy.Execute(null, null);
        }

        /// <summary>
        /// Pasteボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pasteButton_Click(object sender, RoutedEventArgs e)
        {
            ApplicationCommands.Paste.Execute(null, null);
        }

        /// <summary>
        /// Undoボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void undoButton_Click(object sender, RoutedEventArgs e)
        {
            ApplicationCommands.Undo.Execute(null, null);
        }

        /// <summary>
        /// Redoボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void redoButton_Click(object sender, RoutedEventArgs e)
        {
            ApplicationCommands.Redo.Execute(null, null);
        }

        /// <summary>
        /// システムエクスクルーシブ指定ボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sysExButton_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog is modal and blocks this handler until the window closes.
            SysExUsePanel window = new SysExUsePanel();
            window.ShowDialog();
        }

        /// <summary>
        /// オクターブUPボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void octaveButton_Click(object sender, RoutedEventArgs e)
        {
            changeOctave(true);
        }

        /// <summary>
        /// オクターブDOWNボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void octaveDownButton_Click(object sender, RoutedEventArgs e)
        {
            changeOctave(false);
        }

        /// <summary>
        /// ノートのオクターブを変更する
        /// </summary>
        /// <param name="toUpper">上げるならtrue, 下げるならfalse</param>
        private void changeOctave(Boolean toUpper)
        {
            // An octave is 12 semitones, so the selected notes are moved by +12 or -12.
            int key = toUpper ? 12 : -12;
            ChangeService.ChangeKey(key, SelectService.GetSelectedNote());
            // The key change is committed, and the selection is then recomputed from the changed
            // notes.
            ChangeService.Commit();
            GeneralStatusService.ComputeSelection();
        }

        /// <summary>
        /// 値変更ボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void valueChangeButton_Click(object sender, RoutedEventArgs e)
        {
            // ValueChanger is a Windows Forms form. It is shown with Show, which does not block,
            // unlike the dialogs opened by the other handlers, so the ribbon stays usable while it
            // is open.
            ValueChanger valueChanger = new ValueChanger();
            // 表示位置をセンターに
            valueChanger.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            valueChanger.Show();
        }

        #region メニュー
        /// <summary>
        /// システムエクスクルーシブ番号指定メニューが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sysExMenu_Click(object sender, RoutedEventArgs e)
        {
            // The registry window is modal; this handler returns only after it closes.
            SysExRegistry sysExRegistory = new SysExRegistry();
            sysExRegistory.ShowDialog();
        }

        /// <summary>
        /// MIDI番号指定メニューが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void midiMenu_Click(object sender, RoutedEventArgs e)
        {

            // The instrument setting window is modal, like the other registry dialogs.
            InstrumentSetting window = new InstrumentSetting();
            window.ShowDialog();
        }

        /// <summary>
        /// リファレンスメニュー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void guideMenu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The help page path is also built from the current working directory.
                // Process.Start with a file path opens it with the program associated with .html
                // files.
                String filePath = Directory.GetCurrentDirectory() + "\\resource\\help\\index.html";
                Process.Start(filePath);
            }
            catch
            {
                // Any exception from locating or opening the help page is caught and reported
                // through ErrorWriter with the localized message.
                ErrorWriter.Write(TextLoader.GetText("helpOpenFault"));
            }
        }

        /// <summary>
        /// バージョン情報メニュー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void aboutMenu_Click(object sender, RoutedEventArgs e)
        {
            // The software information window is shown modally.
            SoftwareInfo window = new SoftwareInfo();
            window.ShowDialog();
        }

        /// <summary>
        /// エフェクトメニュー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void effectMenu_Click(object sender, RoutedEventArgs e)
        {
            // The effect registry window is shown modally, like the other registry dialogs.
            EffectRegistry effectRegistory = new EffectRegistry();
            effectRegistory.ShowDialog();
        }

        #endregion

        #region とりあえず放り込んだ処理
        /// <summary>
        /// Registered under the RefreshTempo key in Ribbon_Loaded, so other code can push the
        /// song's current initial tempo into the box through that key.
        /// </summary>
        public void NotifyTempoChange()
        {
            this.Tempo.Text = MusicServiceBase.GetInitTempo().ToString();
        }
        #endregion
    }
}
