/*
 * Code-behind for the wave panel; checking its channel radio button clears the selected track.
 */
using Scorerol.service.generalStatus;
using System.Windows;
using System.Windows.Controls;

namespace Scorerol.ui.portControlPanel
{
    public partial class WavePanel : UserControl
    {

        public WavePanel()
        {
            InitializeComponent();
        }

        private void ChSelectRadioBtn_Checked(object sender, RoutedEventArgs e)
        {
            // -1 is the "no track" value, and AbsMainScoreHelper.RewriteAll returns without
            // drawing when it sees it.
            GeneralStatusService.SetSelectedTrackNumber(-1);
        }

    }
}
