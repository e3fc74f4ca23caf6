/*
 * Declares an empty class whose only constructor takes no action and holds no state.
 */
using System.Windows;
using System.Windows.Controls;
using Scorerol.io.music;
using Scorerol.service.music;

namespace Scorerol.ui.portControlPanel
{
    class RefreshChSettingView
    {
        public RefreshChSettingView()
        {
        }
    }
}
