/*
 * Hosts the main editing window. The constructor sets the working directory to the executable's
 * folder, builds a blank song on the first MIDI port's first instrument, restores the saved window
 * bounds, opens the MIDI ports and loads a file named on the command line, while a splash form
 * shows progress. The routed command handlers for new, open, save, undo, redo, select all, copy
 * and paste work through static services that hold the song database, selection, copy range and
 * history. New, Open, drop, the close command and window closing first ask
 * isDestoroyableInClosing, which may save through save or saveAs. After the song is replaced, the
 * handlers invoke VisualCallBackManager refresh keys so the views redraw.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System;
using System.Windows.Controls;
using System.Windows.Documents;
using Scorerol.dataStore.settingDto;
using Scorerol.dataStore;
using Scorerol.util;
using Scorerol.service.music;
using Scorerol.ui.common.callBack;
using Scorerol.ui.sprite;
using Scorerol.io.@file;
using Scorerol.io.@file.common;
using Scorerol.io.music;
using Scorerol.service.generalStatus;
using System.Windows.Threading;
using System.Windows.Controls.Ribbon;

namespace Scorerol
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : RibbonWindow
    {
        /// <summary>
        /// Set only by the close command after the user has already agreed, so RibbonWindow_Closing
        /// lets that close through without prompting a second time.
        /// </summary>
        private bool closable;
        /// <summary>
        /// Splash form shown during construction. Its progress climbs from 10 to 100 as the startup
        /// steps finish, and it is closed in RibbonWindow_Loaded once the window is on screen.
        /// </summary>
        private SpriteForm openingSprite = new SpriteForm();

        /// <summary>
        /// Order matters here: the working directory is set first so later relative paths resolve
        /// to the executable's folder, settings are loaded before the window bounds are read from
        /// them, and the port catalog is stored before the channel-setting refresh.
        /// </summary>
        public MainWindow()
        {
            //現在のアセンブリの位置を取得
            Assembly myAssembly = Assembly.GetEntryAssembly();
            //指定したクラスのファイルやフォルダ、
            //アセンブリのあるフォルダのパスを取得する
            string path = myAssembly.Location;
            //アセンブリのあるフォルダのみ取得する
            path = System.IO.Directory.GetParent(path).FullName;
            //カレントディレクトリを設定する
            System.IO.Directory.SetCurrentDirectory(path);

            // The splash is a Windows Forms form, so it is centred with a Forms start position,
            // and Refresh paints it at once because the UI thread stays busy until this
            // constructor returns.
            openingSprite.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            openingSprite.Show();
            openingSprite.Refresh();
            Title = "Scorerol";

            //楽器に関する情報は先に作成しておく
            MIDIFacade.RefreshPortList();
            // The blank song is seeded from the first listed port and that port's first
            // instrument, so at least one port with at least one instrument must exist or the
            // indexing throws.
            MIDIPortCatalog selectedPort = MIDIFacade.GetPortInfo()[0];
            ChangeService.NewMusic(MIDIFacade.GetPortInfo()[0].Name, selectedPort.Instruments[0]);

            // The blank song already exists when the XAML controls are built here.
            InitializeComponent();
            openingSprite.SetProgress(10);
            //初期設定の読み込み
            SettingLoader.LoadInitData();
            openingSprite.SetProgress(15);

            //前回のステータスを復帰する
            Height = GeneralStatusService.GetWindowHeight();
            // These bounds were saved as whole numbers by Window_Closed, so the window reopens
            // where it was last closed.
            Width = GeneralStatusService.GetWindowWidth();
            Top = GeneralStatusService.GetWindowTop();
            Left = GeneralStatusService.GetWindowLeft();
            openingSprite.SetProgress(20);

            //前回使用したディスプレイの配置が変わっていたら、プライマリディスプレイで表示させる
            if (Top > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
            {
                // Only the bottom and right edges are checked. A saved Top of 1500 on a working
                // area 1040 tall becomes 940, which puts the title bar 100 pixels above the
                // bottom. Negative values are left as they are.
                Top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - 100;
            }
            openingSprite.SetProgress(30);
            if (Left > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width)
            {
                // Same rule for Left: on a working area 1920 wide, a saved Left of 2500 becomes
                // 1820.
                Left = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - 100;
            }
            openingSprite.SetProgress(40);
            // The freshly listed ports are stored in the shared status before the channel-setting
            // refresh runs, so that refresh sees the current catalog.
            GeneralStatusService.SetPortCatalog(MIDIFacade.GetPortInfo());
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshChSetting);
            openingSprite.SetProgress(50);
            //MIDIポートのオープン
            MIDIFacade.OpenAllPort();
            openingSprite.SetProgress(90);
            // Registers the default shortcut commands that Window_KeyDown looks keys up among.
            ShortcutKeyCallBack.AddDefaultCmds();

            //最後にファイルを読んで終わる
            string[] arguments = Environment.GetCommandLineArgs();
            openingSprite.SetProgress(95);
            //2引数以上ならファイル指定で起動している                       
            if (arguments.Length >= 2)
            {
                string fileName = "";
                for (int i = 1; i < arguments.Length; i++)
                {//ファイル名にスペースが入っていると、コマンドプロンプトが判別に困るので、分割して再度つなげる
                    fileName += arguments[i];
                    // The separator goes only between pieces, so the arguments exe, "My",
                    // "song.scrl" yield "My song.scrl" with no trailing space.
                    if (i < arguments.Length -1)
                    {
                        fileName += " ";
                    }
                }
                // openFile catches its own failures, so a bad path reports the open-failed message
                // and startup continues with the blank song.
                openFile(fileName);
            }
            openingSprite.SetProgress(100);           
        }

        /// <summary>
        /// ウィンドウが表示されたら起動画面を消す
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RibbonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The splash is closed only here, so it stays up until the window has been shown.
            openingSprite.Close();
        }

        /// <summary>
        /// This binding is always enabled; whether the window really closes is decided when it
        /// runs.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// When the user agrees, closable is set before Close so the Closing handler does not show
        /// the save prompt again.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (isDestoroyableInClosing())
            {
                closable = true;
                Close();
            }
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The close command already asked the user, so the close proceeds unchanged.
            if (closable)
            {
                e.Cancel = false;
                return;
            }
            // Any other close, such as the title bar button or Alt+F4, asks here; a Cancel answer,
            // or a save that did not complete, keeps the window open.
            e.Cancel = !isDestoroyableInClosing();
        }

        /// <summary>
        /// 確実に実行しなければならないインスタンスのお片付け処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Runs once the close is final: playback stops, the window bounds are stored and
            // written with the general settings, and the MIDI ports opened in the constructor are
            // closed last.
            MusicPlayer.Stop();
            // The casts truncate, so a width of 800.7 is saved as 800.
            GeneralStatusService.SetWindowWidth((int)this.Width);
            GeneralStatusService.SetWindowHeight((int)this.Height);
            GeneralStatusService.SetWindowTop((int)this.Top);
            GeneralStatusService.SetWindowLeft((int)this.Left);
            SettingSaver.SaveGeneralSetting();
            MIDIFacade.CloseAllPort();            
        }

        /// <summary>
        /// Undo処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Undo swaps in a copy of an earlier snapshot as the whole song database, so the
            // detail panel, selection, channel settings and tempo views are all refreshed from the
            // replaced data afterwards.
            HistoryService.Undo();         
            controlPanel.RefreshDetailePanel();
            //イベント系なら選択状態が生きているため、各データを更新しておく
            GeneralStatusService.ComputeSelection();
            // Channel settings and tempo come from the replaced database, so their views are
            // redrawn as well.
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshChSetting);
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshTempo);
        }

        /// <summary>
        /// Undo可能か
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled while the history pointer is past the first snapshot.
            e.CanExecute = HistoryService.CanUndo();
        }

        /// <summary>
        /// Redo可能か
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled while a later snapshot exists after the history pointer.
            e.CanExecute = HistoryService.CanRedo();
        }

        /// <summary>
        /// Redo処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Mirrors Undo_Executed with the history pointer moving forward; the refresh sequence
            // after it is the same.
            HistoryService.Redo();
            controlPanel.RefreshDetailePanel();
            //イベント系なら選択状態が生きているため、各データを更新しておく
            GeneralStatusService.ComputeSelection();
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshChSetting);
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshTempo);
        }

        /// <summary>
        /// 全選択はいつでも可能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// 全選択処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {            
            // The new range covers every note number from 0 to 127, effects from 0 to 100 percent,
            // and timing from 0 up to the value from GetLastNoteOrEffect. The current
            // restrict-to-track choice is carried over, so select all leaves it as it was.
            GeneralStatusService.SetSelectionData(new SelectRange()
            {
                IsEffectSelected = true,
                IsScaleSelected = true,
                IsScoreSelected = true,
                NoteEndNumber = 127,
                NoteStartNumber = 0,
                EffectStartPercentValue = 0,
                EffectEndPercentValue = 100,
                RestrictToSelectedTr = GeneralStatusService.GetSelectionData().RestrictToSelectedTr,
                StartTiming = 0,
                EndTiming = MusicServiceBase.GetLastNoteOrEffect()
            });

            // As in Undo and Redo, ComputeSelection runs after the stored range changes.
            GeneralStatusService.ComputeSelection();
        }

        /// <summary>
        /// 新規作成ができるかを返す
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void New_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// 新規作成処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // If the user cancels the prompt, nothing changes.
            if (!isDestoroyableInClosing())
            {
                return;
            }
            // Same seeding as the constructor: the first port and its first instrument.
            MIDIPortCatalog selectedPort = MIDIFacade.GetPortInfo()[0];
            ChangeService.NewMusic(MIDIFacade.GetPortInfo()[0].Name, selectedPort.Instruments[0]);
            // A fresh song counts as saved, so closing straight away shows no prompt.
            HistoryService.SetfileClosable(true);
            controlPanel.RefreshDetailePanel();

            MIDIFacade.RefreshAll();
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshHScroll);
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshChSetting);
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshEditTool);
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshTempo);
            // With no stored path, the next save goes through saveAs.
            GeneralStatusService.SetOpendFilePath(null);
        }

        /// <summary>
        /// 読み込みができるかを返す
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Open_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// 読み込み処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // If the user cancels the prompt, the dialog is never shown.
            if (!isDestoroyableInClosing())
            {
                return;
            }
            try
            {
                //OpenFileダイアログの作成
                System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();                
                // The dialog starts on the Desktop. RestoreDirectory puts the working directory
                // back after the dialog closes, which keeps the executable folder set in the
                // constructor as the current directory.
                openFileDialog1.FileName = ".scrl";
                openFileDialog1.Multiselect = false;
                openFileDialog1.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // The filter has two entries, the song format first and all files second;
                // FilterIndex counts from 1, so 1 preselects the song format.
                openFileDialog1.Filter = TextLoader.GetText("ccomFileLabel") + "(*.scrl)|*.scrl;|" + TextLoader.GetText("allFileNLable") + "(*.*)|*.*";
                openFileDialog1.FilterIndex = 1;
                openFileDialog1.RestoreDirectory = true;

                //ダイアログを表示し、Okボタンをクリックされたとき
                if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    openFile(openFileDialog1.FileName);
                }
            }
            catch
            {
                // This catch covers the dialog itself; load errors are reported inside openFile
                // with the same message.
                ErrorWriter.Write(TextLoader.GetText("musicOpenFault"));
            }
        }

        /// <summary>
        /// 上書き保存はパスが決まっていればいつでも可能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// 上書き保存処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            save();
        }

        /// <summary>
        /// 名前を付けて保存はいつでも可能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveAs_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// 名前を付けて保存処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            saveAs();
        }

        /// <summary>
        /// コピーはいつでも可能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// コピー処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {            
            // The stored range may have its start after its end, so the two are swapped; a
            // selection from 960 back to 480 is copied as 480 to 960.
            int start = GeneralStatusService.GetSelectionData().StartTiming;
            int end = GeneralStatusService.GetSelectionData().EndTiming;
            if (start > end)
            {
                int temp = end;
                end = start;
                start = temp;
            }
            GeneralStatusService.SetCopyStartTiming(start);
            GeneralStatusService.SetCopyEndTiming(end);
            // The range and track restriction are saved as they are at copy time, because
            // Paste_Executed reads them back later, after the selection may have moved.
            GeneralStatusService.SetCopyedRestlictToSelectedTr(GeneralStatusService.GetSelectionData().RestrictToSelectedTr);
            
            // The copy is marked as a single effect whenever the scale is not selected, and
            // Paste_Executed passes that flag on.
            GeneralStatusService.SetCopySingleEffect(!GeneralStatusService.GetSelectionData().IsScaleSelected);

            SelectService.Copy();
        }

        /// <summary>
        /// 貼り付けはいつでも可能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// 貼り付け処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Paste combines the copied notes and effects with the range, track restriction and
            // single-effect flag saved by Copy_Executed, but takes the target position and track
            // from the current state.
            List<MusicDb.NOTERow> notes = SelectService.GetCopyedNotes();
            List<MusicDb.EFFECTRow> effects = SelectService.GetCopyedEffects();
            bool restrict = GeneralStatusService.GetCopyedRestlictToSelectedTr();
            int  copyStart = GeneralStatusService.GetCopyStartTiming();
            int copyEnd = GeneralStatusService.GetCopyEndTiming();
            // The target is the current selection start, not the start at copy time.
            int posision = GeneralStatusService.GetSelectionData().StartTiming;
            bool singeEffect = GeneralStatusService.GetCopySingleEffect();
            int trackNumber = GeneralStatusService.GetSelectedTrackNumber();
            ChangeService.Paste(notes, effects, copyStart, copyEnd, posision, restrict, trackNumber, singeEffect);
            // Commit follows Paste directly. Only the score and horizontal scroll are redrawn
            // afterwards; the channel and tempo views are not refreshed here.
            ChangeService.Commit();
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshHScroll);
        }

        /// <summary>
        /// ショートカットキーを実行する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //コマンドを持っていることを、Ctrlキーの押下状態と併せて確認する(LShiftはRibbonMenuの選択で使ってるので絡めない)
            if (ShortcutKeyCallBack.HasCmd(e.Key,
                System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
                System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
            {
                // The Ctrl state is read the same way for the lookup and the call, and either Ctrl
                // key counts. A key that ran a command is marked handled; other keys pass on
                // unchanged.
                ShortcutKeyCallBack.DoCmd(e.Key,
                    System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
                    System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl));
                e.Handled = true;
            }
           
        }

        /// <summary>
        /// ドラッグアンドドロップで新規ウィンドウを起動使用としているときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RibbonWindow_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Only the first dropped path is examined, and its suffix is compared in lower case. A
            // .scrl file shows the copy cursor and any other file shows the no-entry cursor.
            bool canDrop = true;
            if (e.Data.GetData(DataFormats.FileDrop) != null) //ファイルが存在？
            {                
                string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (paths != null && (paths[0].ToLower().EndsWith(".scrl")))
                {
                    e.Effects = DragDropEffects.Copy;//このままだとEnableのカーソルになる
                }
                else if(paths != null && paths[0].ToLower().EndsWith(".wav") || paths[0].ToLower().EndsWith(".wave"))
                {//波形は取り込まないのでここで殺しておく
                    // Wave files also get the no-entry cursor, but canDrop turns false so this
                    // event is not marked handled.
                    e.Effects = DragDropEffects.None;
                    canDrop = false;
                }
                else
                {
                    e.Effects = DragDropEffects.None;//NOの標識
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            // Handled is true in every branch except the wave branch.
            e.Handled = canDrop;
        }

        /// <summary>
        /// ファイルを開く
        /// </summary>
        /// <param name="path"></param>
        private void openFile(String path)
        {
            // The file is read as a compressed binary image of the song database; a null result
            // leaves the current song, path and saved flag as they were.
            try
            {
                //圧縮バイナリファイルから読み込む
                Object obj = FileReader.LoadFromCompressedBinaryFile(path);
                if (obj != null)
                {
                    // Any exception here, including a failed cast or an empty track list, ends in
                    // the catch with the open-failed message.
                    MusicDb musicDb = (MusicDb)obj;
                    FileService.SetDb(musicDb);
                    // The first track becomes the selected one, so a loaded song needs at least
                    // one track.
                    GeneralStatusService.SetSelectedTrackNumber(MusicServiceBase.GetAllTracks()[0].TRACK_NUMBER);
                    MIDIFacade.RefreshAll();
                    controlPanel.RefreshDetailePanel();
                    VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
                    VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshHScroll);
                    VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshChSetting);
                    VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshEditTool);
                    VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshTempo);
                    // The path is stored so that save writes back to it, and the freshly loaded
                    // song counts as saved.
                    GeneralStatusService.SetOpendFilePath(path);
                    HistoryService.SetfileClosable(true);
                }
            }
            catch
            {
                ErrorWriter.Write(TextLoader.GetText("musicOpenFault"));
            }           
        }

        /// <summary>
        /// ドラッグアンドドロップで新規ウィンドウが起動したときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RibbonWindow_Drop(object sender, DragEventArgs e)
        {            
            // Drop checks the first path for the suffix scrl in any case and opens only that file,
            // and only after the user agrees to discard the current song.
            string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (paths != null && (paths[0].ToLower().EndsWith("scrl")))
            {
                if (isDestoroyableInClosing()) { 
                openFile(paths[0]);
                }
            }
        }

        /// <summary>
        /// 終了時処理。変更点がないかを確認し、ユーザーの最終的な意思確認を行う
        /// </summary>
        /// <returns>閉じるならtrue、閉じないならfalse</returns>
        private bool isDestoroyableInClosing()
        {
            // The prompt appears only when HistoryService reports unsaved changes; otherwise this
            // returns true without asking.
            bool fileClosable = HistoryService.IsfileClosable();
            if (!fileClosable)
            {
                // Closing this box from its title bar also returns Cancel, which keeps the song.
                MessageBoxResult result = MessageBox.Show(TextLoader.GetText("openAlert"), TextLoader.GetText("saveConfirmTitle"), MessageBoxButton.YesNoCancel);

                switch (result)
                {
                    case MessageBoxResult.Yes:
                        save();
                        // Closable only if the save went through; a cancelled, declined or
                        // failed save keeps the window and the song.
                        fileClosable = HistoryService.IsfileClosable();
                        break;
                    case MessageBoxResult.No:
                        fileClosable = true;
                        break;
                    case MessageBoxResult.Cancel:
                        fileClosable = false;
                        break;
                }
            }
            // Callers go ahead only on true: a No answer, a completed save, or no pending changes.
            return fileClosable;
        }

        /// <summary>
        /// データの保存処理。パスがなければ名前を付けて保存に誘導、あったらそのまま保存
        /// </summary>
        private void save()
        {
            // A song that was opened or saved before has a stored path and is written back there;
            // otherwise saveAs asks for one.
            if (GeneralStatusService.GetOpendFilePath() != null)
            {
                try
                {
                    string path = GeneralStatusService.GetOpendFilePath();
                    // A stored MIDI path is written as a Standard MIDI File only after a Yes. A No
                    // writes nothing and leaves the saved flag unset, so isDestoroyableInClosing
                    // still treats the song as unsaved.
                    if (path.EndsWith(".mid") || path.EndsWith(".midi"))
                    {
                        MessageBoxResult result = MessageBox.Show(TextLoader.GetText("saveSMF"), TextLoader.GetText("saveConfirmTitle"), MessageBoxButton.YesNo);
                        if (result == MessageBoxResult.Yes)
                        {
                            byte[] binary = MusicByteFormatter.ConvertToByte();
                            FileSaver.SaveToBinaryFile(binary, GeneralStatusService.GetOpendFilePath());
                            HistoryService.SetfileClosable(true);
                        }
                    }
                    else
                    {
                        // Every other path gets the compressed database image that openFile reads.
                        FileSaver.SaveToCompressedBinaryFile(FileService.GetDb(), path);
                        HistoryService.SetfileClosable(true);
                    }
                }
                catch 
                {
                    // On failure the error is reported and the saved flag stays as it was, so a
                    // pending close is refused.
                    ErrorWriter.Write(TextLoader.GetText("musicSaveFault"));
                }
            }
            else
            {
                saveAs();
            }
        }

        /// <summary>
        /// 名前を付けて保存
        /// </summary>
        private void saveAs()
        {
            //SaveFileダイアログの作成
            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog1.FileName = ".scrl";
            saveFileDialog1.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The filter offers the song format, MIDI and all files in that order, with the song
            // format preselected.
            saveFileDialog1.Filter = TextLoader.GetText("ccomFileLabel") + "(*.scrl)|*.scrl;|" + TextLoader.GetText("smfFileLabel") + "(*.mid,*.midi)|*.mid;*.midi;|" + TextLoader.GetText("allFileNLable") + "(*.*)|*.*";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;

            //ダイアログを表示し、Okボタンをクリックされたとき
            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The format follows the suffix of the chosen name, not the filter entry the user
                // picked.
                if (saveFileDialog1.FileName.EndsWith(".mid") || saveFileDialog1.FileName.EndsWith(".midi"))
                {
                    MessageBoxResult result = MessageBox.Show(TextLoader.GetText("saveSMF"), TextLoader.GetText("saveConfirmTitle"), MessageBoxButton.YesNo);
                    // On No nothing is written, and the stored path and saved flag stay as they
                    // were.
                    if (result == MessageBoxResult.Yes)
                    {
                        byte[] binary = MusicByteFormatter.ConvertToByte();
                        FileSaver.SaveToBinaryFile(binary, saveFileDialog1.FileName);
                        HistoryService.SetfileClosable(true);
                        // The path is stored only after the write, so later saves reuse it.
                        GeneralStatusService.SetOpendFilePath(saveFileDialog1.FileName);
                    }
                }
                else
                {
                    FileSaver.SaveToCompressedBinaryFile(FileService.GetDb(), saveFileDialog1.FileName);
                    HistoryService.SetfileClosable(true);
                    GeneralStatusService.SetOpendFilePath(saveFileDialog1.FileName);
                }
                // Focus returns to the main window once the dialog closes.
                Focus();
            }
        }
    }
}
