/*
 * Score canvas whose vertical axis is white-key positions and whose horizontal axis is timing.
 * Drawing and left-click editing go to a helper: a MainScoreWriter, or a MainScoreEditor while
 * editing. RefreshEditMode swaps the helper but keeps the zoom and the center. Two timers share
 * one tick that pans while the middle button is held and otherwise redraws when the pointer moves.
 * A third timer supplies a left-button release that never reached the canvas. Holding the right
 * button plays a preview note on the selected track's MIDI port and channel. The wheel zooms
 * vertically around the pointer, and W/S/Up/Down shift the view by 3% of the visible range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static Scorerol.dataStore.MusicDb;
using Scorerol.io.music;
using Scorerol.ui.uiUtil;
using Scorerol.util;
using Scorerol.service.music;
using Scorerol.ui.common;
using System.Windows.Threading;
using System.Drawing;
using Scorerol.ui.role.helper;
using Scorerol.service.generalStatus;
using Scorerol.common;
using Scorerol.ui.common.callBack;

namespace Scorerol.ui.role.scoreRole {
    /// <summary>
    /// MainScore.xaml の相互作用ロジック
    /// </summary>
    public partial class MainScore : UserControl {
        public AbsMainScoreHelper helper;
        private DispatcherTimer normalDispTimer;
        private DispatcherTimer importantDispTimer;
        private DispatcherTimer dispatcherTimerForMouseUp;
        private System.Drawing.Point dragPnt;
        private System.Drawing.Point oldMousePnt;
        /// <summary>
        /// The note last sent to MIDI, so StopSound silences exactly that note.
        /// </summary>
        private byte sendedNote;
        /// <summary>
        /// The note currently under the pointer; a right drag sounds a new note only when this
        /// changes.
        /// </summary>
        private byte clikedNote;
        private bool middleButtonClicked = false;
        /// <summary>
        /// False between a canvas left press and its single LeftClickUp. It pairs each LeftClick
        /// with exactly one release.
        /// </summary>
        private bool mouseUpInvoked = true;

        public MainScore() {
            InitializeComponent();
        }

        #region
        private void scoreCanvas_Loaded(object sender, RoutedEventArgs e) {
            VisualCallBackManager.Add(VisualCallBackManager.Keys.RefreshEditMode, RefreshEditMode);
            helper = new Scorerol.ui.role.helper.MainScoreWriter(scoreCanvas);
            helper.RewriteAll();
            RefreshVerticalScrollBar();
            if (importantDispTimer != null) {
                importantDispTimer.Stop();
                normalDispTimer.Stop();
                dispatcherTimerForMouseUp.Stop();
            }
            // Both display timers run the same tick, at DataBind priority every 100 ms and at
            // Background priority every 20 ms. The drag anchor is reset on each tick, so the extra
            // ticks do not double the pan.
            importantDispTimer = new DispatcherTimer(DispatcherPriority.DataBind);
            importantDispTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            importantDispTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            importantDispTimer.Start();
            normalDispTimer = new DispatcherTimer(DispatcherPriority.Background);
            normalDispTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
            normalDispTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            normalDispTimer.Start();
            // At Send priority, polls every 20 ms for a left-button release that never reached the
            // canvas.
            dispatcherTimerForMouseUp = new DispatcherTimer(DispatcherPriority.Send);
            dispatcherTimerForMouseUp.Interval = new TimeSpan(0, 0, 0, 0, 20);
            dispatcherTimerForMouseUp.Tick += new EventHandler(checkMouseUp);
            dispatcherTimerForMouseUp.Start();
            ShortcutKeyCallBack.AddCmd(Key.W, false, ToUpper);
            ShortcutKeyCallBack.AddCmd(Key.S, false, ToLower);
            ShortcutKeyCallBack.AddCmd(Key.Up, false, ToUpper);
            ShortcutKeyCallBack.AddCmd(Key.Down, false, ToLower);
        }
        #endregion

        #region
        public void ToLower() {
            if (GeneralStatusService.GetSelectedTrackNumber() == -1) {
                return;
            }

            // With a scope of 20 keys, one key press moves the center down 0.6 white keys.
            this.helper.CenterWhiteKey -= (this.helper.WhiteKeyScope * 0.03);
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
        }

        public void ToUpper() {
            if (GeneralStatusService.GetSelectedTrackNumber() == -1) {
                return;
            }

            this.helper.CenterWhiteKey += (this.helper.WhiteKeyScope * 0.03);
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Skips zero sizes because the ratios divide by the old size. Scaling keeps timing per
            // pixel and keys per pixel fixed: a width change from 800 to 1000 multiplies
            // TimingScope by 1.25.
            if (this.IsLoaded && e.PreviousSize.Width > 0 && e.PreviousSize.Height > 0 && e.NewSize.Width > 0 && e.NewSize.Height > 0) {
                double old = e.PreviousSize.Width;
                double oldH = e.PreviousSize.Height;
                System.Windows.Size newSize = e.NewSize;
                GeneralStatusService.setTimingScope((GeneralStatusService.GetTimingScope()) * (newSize.Width / old));
                helper.WhiteKeyScope = helper.WhiteKeyScope * (newSize.Height / oldH);
            }
        }
        #endregion

        #region
        private void UserControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            int one = getCurrentNoteNumber();
            // Only non-negative note numbers are played; the value is then narrowed to a byte.
            if (one >= 0) {
                clikedNote = (byte)one;
                doSound(chronomaticAdjast(clikedNote));
            }
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e) {
            if ((e.RightButton == MouseButtonState.Pressed) && (e.MiddleButton != MouseButtonState.Pressed)) {
                int one = getCurrentNoteNumber();
                if (one >= 0) {
                    if (getCurrentNoteNumber() != clikedNote) {
                        clikedNote = (byte)one;
                        doSound(chronomaticAdjast(clikedNote));
                    }
                }
            }
            helper.OnCanvasMouseMove(sender, e);
        }

        private void UserControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e) {
            StopSound();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e) {
            if (Mouse.RightButton == MouseButtonState.Pressed) {
                StopSound();
            }
            helper.OnCanvasMouseLeave(sender, e);
        }

        private int getCurrentNoteNumber() {
            // Takes the natural note at the pointer's Y and the harmony key at the pointer's
            // timing. A note in that key's list moves up one step when the key is positive and
            // down one step otherwise.
            int one = helper.ConvertYToNoteNumber(ChromaticType.Natural, Mouse.GetPosition(scoreCanvas).Y);
            int two = helper.ConvertXToTiming((int)Mouse.GetPosition(scoreCanvas).X);
            int harmoneyKey = PlayService.GetHarmoneyKey((int)two);
            List<int> noteList = MusicalUtil.GetHarmoneyKeyNumbers(harmoneyKey);
            if (noteList.Contains(one)) {
                if (harmoneyKey > 0) {
                    one += 1;
                } else {
                    one -= 1;
                }
            }
            return one;
        }

        private void doSound(byte note) {
            TRACKRow crsTrack = MusicServiceBase.GetTrack(GeneralStatusService.GetSelectedTrackNumber());
            byte portNumber = GeneralStatusService.GetPortNumber(crsTrack.PORT_NAME);
            // Stops the previous preview first, so only one note sounds. Notes are sent with
            // velocity 100.
            StopSound();
            sendedNote = note;
            MIDIFacade.SoundSingleNote(portNumber, crsTrack.CH, (byte)note, 100);
        }

        private byte chronomaticAdjast(byte note) {
            bool hasSpecialSound = false;
            // Bit 0x01 of KeyStates is the Down flag. Left Shift raises the note by one, and Left
            // Ctrl lowers it by one. When neither key is held, the shared writing-chromatic offset
            // is added instead.
            if (((int)Keyboard.GetKeyStates(Key.LeftShift) & 0x01) > 0) {
                note += 1;
                hasSpecialSound = true;
            }
            if (((int)Keyboard.GetKeyStates(Key.LeftCtrl) & 0x01) > 0) {
                note -= 1;
                hasSpecialSound = true;
            }
            if (!hasSpecialSound) {
                note = (byte)(note + ((int)GeneralStatusService.GetWritingChromatic()));
            }
            return note;
        }

        private void StopSound() {
            TRACKRow crsTrack = MusicServiceBase.GetTrack(GeneralStatusService.GetSelectedTrackNumber());
            byte portNumber = GeneralStatusService.GetPortNumber(crsTrack.PORT_NAME);
            MIDIFacade.StopSingleNote(portNumber, crsTrack.CH, (byte)sendedNote, 100);
        }
        #endregion

        #region
        private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e) {
            if (e.Delta != 0) {
                double nowWhiteScope = this.helper.WhiteKeyScope;
                // (-Delta)/120 is integer division. One notch away (Delta 120) multiplies the
                // scope by 0.9 and zooms in, and -120 multiplies it by 1.1. A delta smaller than
                // 120 in size leaves the zoom unchanged.
                this.helper.WhiteKeyScope = this.helper.WhiteKeyScope * (1 + (((-e.Delta) / 120) * 0.1));
                System.Windows.Point prevMousePnt = Mouse.GetPosition(scoreCanvas);
                // Keeps the key under the pointer in place. With a height of 600 and the pointer
                // at Y 150, the fraction is -0.25; when the scope shrinks from 20 to 18, the
                // center rises by 0.5.
                this.helper.CenterWhiteKey -= (((prevMousePnt.Y) - (scoreCanvas.ActualHeight / 2)) / scoreCanvas.ActualHeight) * (nowWhiteScope - this.helper.WhiteKeyScope);
                RefreshVerticalScrollBar();
                helper.RewriteAll();
            }
        }
        #endregion

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.MiddleButton == MouseButtonState.Pressed) {
                middleButtonClicked = true;
                dragPnt = System.Windows.Forms.Control.MousePosition;
                // マウスキャプチャ
                scoreCanvas.CaptureMouse();
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e) {
            // No pan or redraw happens while no track is selected.
            if (GeneralStatusService.GetSelectedTrackNumber() == -1) {
                return;
            }
            System.Drawing.Point mousePnt = System.Windows.Forms.Control.MousePosition;
            if (middleButtonClicked) {
                double dragX = dragPnt.X - mousePnt.X;
                double dragY = dragPnt.Y - mousePnt.Y;
                this.helper.Move(dragY);
                GeneralStatusService.SetTimingLeft(GeneralStatusService.GetTimingLeft() + dragX * (GeneralStatusService.GetTimingScope() / scoreCanvas.ActualWidth));
                dragPnt = mousePnt;
                RefreshVerticalScrollBar();
                VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshHScroll);
            }else{
                middleButtonClicked = false;
                if (Mouse.LeftButton != MouseButtonState.Pressed) {
                    scoreCanvas.ReleaseMouseCapture();
                }

                if (mousePnt.X != oldMousePnt.X || mousePnt.Y != oldMousePnt.Y) {
                    if (scoreCanvas.IsMouseOver) {
                        this.helper.RewriteAll();
                        oldMousePnt = mousePnt;
                    }
                }
            }
        }

        private void checkMouseUp(object sender, EventArgs e) {
            if (!mouseUpInvoked && Mouse.LeftButton != MouseButtonState.Pressed) {
                // Stands in for the missed release with null event arguments, so
                // helper.LeftClickUp has to accept a null argument.
                scoreCanvas_MouseLeftButtonUp(scoreCanvas, null);
            }
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e) {
            if (e.MiddleButton != MouseButtonState.Pressed) {
                middleButtonClicked = false;
                scoreCanvas.ReleaseMouseCapture();
            }
        }

        private void RefreshVerticalScrollBar() {
            // Pads the key range by half a visible scope at each end, so the thumb center can
            // reach both ends.
            verticalScroll.Minimum = 0 - (helper.WhiteKeyScope / 2) ;
            verticalScroll.Maximum = 73 + (helper.WhiteKeyScope / 2);
            ScrollBarSettingChanger.SetThumbLength(verticalScroll, helper.WhiteKeyScope);
            // The scroll bar grows downward and key numbers grow upward, so the center is mirrored
            // as 73 minus the center.
            ScrollBarSettingChanger.SetThumbCenter(verticalScroll, 73 - helper.CenterWhiteKey);
        }

        private void verticalScroll_Scroll(object sender, ScrollEventArgs e) {
            // Reverses the mapping in RefreshVerticalScrollBar.
            double whiteKeyAry = 73 - ScrollBarSettingChanger.GetThumbCenter(verticalScroll);
            this.helper.CenterWhiteKey = whiteKeyAry;
            helper.RewriteAll();
        }

        private void scoreCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            scoreCanvas.Focus();
            helper.LeftClick(e);
            // Marks a release as pending for the handler below and for checkMouseUp.
            mouseUpInvoked = false;
        }

        private void scoreCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (!mouseUpInvoked) {
                helper.LeftClickUp(e);
                mouseUpInvoked = true;
            }
        }

        private void scoreCanvas_KeyChange(object sender, KeyEventArgs e) {
            helper.RewriteAll();
        }

        private void scoreCanvas_MouseEnter(object sender, MouseEventArgs e) {
            helper.OnCanvasMouseEnter(sender, e);
        }

        public void RefreshEditMode() {
            // Reads the view before disposing the helper, so the new helper shows the same range.
            double whiteKeyScope = helper.WhiteKeyScope;
            double centerWhiteKey = helper.CenterWhiteKey;
            helper.Dispose();
            if (GeneralStatusService.GetIsEditing()) {
                helper = new MainScoreEditor(scoreCanvas);
            } else {
                helper = new MainScoreWriter(scoreCanvas);
            }
            helper.WhiteKeyScope = whiteKeyScope;
            helper.CenterWhiteKey = centerWhiteKey;
            helper.RewriteAll();
        }

    }
}
