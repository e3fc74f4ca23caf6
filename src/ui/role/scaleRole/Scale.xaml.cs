/*
 * Code-behind for the scale control: when the canvas loads it creates a ScaleHelper over cnv and
 * draws it, then forwards clicks and mouse moves to the helper, holding mouse capture while the
 * button is down. A double click stops playback and starts it again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Scorerol.io.music;
using Scorerol.ui.role.helper;

namespace Scorerol.ui.role.scaleRole
{
    /// <summary>
    /// Scale.xaml の相互作用ロジック
    /// </summary>
    public partial class Scale : ContentControl
    {
        // ヘルパー
        ScaleHelper helper;

        public Scale()
        {
            InitializeComponent();
        }

        /// <summary>
        /// キャンバスが初期化された際、このメソッドが呼び出されます
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cnv_Loaded(object sender, RoutedEventArgs e)
        {
            helper = new ScaleHelper(cnv);
            helper.RewriteAll();

        }

        /// <summary>
        /// キャンバスのサイズが変動した際、このメソッドが呼び出されます
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cnv_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            /* ここでLoadが起こる前のSizeChangedeventを起こさないようにした.HACK:ここエライかっこ悪い
             * */
            if (this.IsLoaded)
            {
                // The IsLoaded check keeps RewriteAll from running before cnv_Loaded has created
                // helper; after the first redraw the handler is removed from this control's
                // SizeChanged event.
                helper.RewriteAll();
                this.SizeChanged -= new SizeChangedEventHandler(cnv_SizeChanged);
            }

        }

        /// <summary>
        /// マウスをクリックされたときのイベント処理はここです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void cnv_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps MouseMove events reaching the helper while the pointer is dragged
            // outside the canvas, until the button is released.
            cnv.CaptureMouse();
            helper.Click();
        }
        /// <summary>
        /// マウスをダブルクリックされたときのイベント処理はここです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MusicPlayer.Stop();
            MusicPlayer.Play();
        }

        private void cnv_MouseMove(object sender, MouseEventArgs e)
        {
            helper.MouseMove();
        }

        private void cnv_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            cnv.ReleaseMouseCapture();
        }

    }
}
