/*
 * Builds a borderless start-up window with a title and a 0 to 100 progress bar, and repaints it
 * synchronously each time the caller reports a new percentage.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Scorerol.ui.sprite
{
    /// <summary>
    /// 起動画面。メインウィンドウの初期化中に進捗を表示する。
    /// </summary>
    public class SpriteForm : Form
    {
        private Label titleLabel;
        private ProgressBar progressBar;

        public SpriteForm()
        {
            titleLabel = new Label();
            progressBar = new ProgressBar();
            // SuspendLayout here and ResumeLayout(false) at the end batch the property changes
            // below, so no layout pass runs for each single setting.
            SuspendLayout();

            titleLabel.Font = new Font("Arial", 24F, FontStyle.Bold);
            titleLabel.Location = new Point(12, 12);
            titleLabel.Size = new Size(296, 60);
            titleLabel.Text = "Scorerol";
            titleLabel.TextAlign = ContentAlignment.MiddleCenter;

            progressBar.Location = new Point(12, 84);
            progressBar.Size = new Size(296, 16);
            progressBar.Minimum = 0;
            // SetProgress must stay within this 0 to 100 range, because ProgressBar.Value throws
            // ArgumentOutOfRangeException outside Minimum and Maximum.
            progressBar.Maximum = 100;

            ClientSize = new Size(320, 112);
            Controls.Add(titleLabel);
            Controls.Add(progressBar);
            // With no border and no taskbar button, the window shows only the title and the bar.
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            Text = "Scorerol";
            ResumeLayout(false);
        }

        /// <summary>
        /// Start-up blocks the message loop, so the bar is repainted at once.
        /// </summary>
        public void SetProgress(int percent)
        {
            progressBar.Value = percent;
            Refresh();
        }
    }
}
