/*
 * Hosts the canvas cnv and hands its clicks and drawing to a helper. The helper is an
 * EffectWriter, or an EffectEditor while GeneralStatusService reports editing, and RefreshEditMode
 * swaps it when the shared edit-mode callback fires. While the middle button is held, a 20 ms
 * timer reads the screen pointer position and pans the view. The vertical movement goes to
 * helper.Move. The horizontal movement is converted into timing units, added to the shared
 * TimingLeft, and followed by a request to refresh the horizontal scroll bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Scorerol.ui.role.helper;
using System.Windows.Threading;
using System.Drawing;
using Scorerol.service.generalStatus;
using Scorerol.ui.uiUtil;
using Scorerol.ui.common.callBack;

namespace Scorerol.ui.role.effectRole {
    /// <summary>
    /// EffectRole.xaml の相互作用ロジック
    /// </summary>
    public partial class EffectRole : ContentControl {
        private EffectRoleHelperBase helper;
        private DispatcherTimer dispatcherTimer;
        private System.Drawing.Point dragPnt;
        private bool middleButtonClicked = false;

        public EffectRole() {
            InitializeComponent();
        }

        private void ContentControl_Loaded(object sender, RoutedEventArgs e) {
            // Registers with the shared callback list, so an edit-mode change anywhere rebuilds
            // this helper.
            VisualCallBackManager.Add(VisualCallBackManager.Keys.RefreshEditMode, RefreshEditMode);
            helper = new EffectWriter(cnv);
            // Loaded can fire again. Stopping the previous timer keeps a second timer from panning
            // twice.
            if (dispatcherTimer != null) {
                dispatcherTimer.Stop();
            }
            dispatcherTimer = new DispatcherTimer(DispatcherPriority.Input);
            dispatcherTimer.Interval =new TimeSpan(0,0,0,0,20);
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Start();
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.MiddleButton == MouseButtonState.Pressed) {
                middleButtonClicked = true;
                // Uses screen coordinates, the same source the tick reads, so drag distances are
                // measured consistently.
                dragPnt = System.Windows.Forms.Control.MousePosition;
                // マウスキャプチャ
                cnv.CaptureMouse();
            }
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e) {
            // MouseUp arrives for every button, so dragging ends only once the middle button is
            // actually up.
            if (e.MiddleButton != MouseButtonState.Pressed) {
                middleButtonClicked = false;
                // リリース
                cnv.ReleaseMouseCapture();
            }
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e) {
            // Skips ticks until layout has given the canvas a size; ActualWidth is a divisor
            // below.
            if (cnv.ActualHeight <= 0) {
                return;
            }
            System.Drawing.Point mousePnt = System.Windows.Forms.Control.MousePosition;
            if (middleButtonClicked) {
                // Movement since the last tick, positive when the pointer moves left or up.
                double dragX = dragPnt.X - mousePnt.X;
                double dragY = dragPnt.Y - mousePnt.Y;
                helper.Move(dragY);
                // Converts pixels into timing units. With a scope of 4000 and a width of 800, each
                // pixel is 5 units, so a 20-pixel move to the left adds 100 to TimingLeft.
                GeneralStatusService.SetTimingLeft(GeneralStatusService.GetTimingLeft() + dragX * (GeneralStatusService.GetTimingScope() / cnv.ActualWidth));
                // Resets the anchor so each tick applies only the new movement.
                dragPnt = mousePnt;
                VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshHScroll);
            }
        }

        private void cnv_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            helper.MouseClick();
        }

        private void cnv_MouseMove(object sender, MouseEventArgs e) {
            helper.MouseMove();
        }

        private void cnv_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            helper.MouseUp(sender, e);
        }
        public void RefreshEditMode() {
            // The old helper is disposed before it is replaced, and the new one redraws the whole
            // canvas.
            helper.Dispose();
            if (GeneralStatusService.GetIsEditing()) {
                helper = new EffectEditor(cnv);
            } else {
                helper = new EffectWriter(cnv);
            }
            helper.RewriteAll();
        }
    }
}
