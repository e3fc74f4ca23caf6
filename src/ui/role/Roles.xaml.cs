/*
 * Code-behind for the control that holds the score view, a horizontal scroll bar, a zoom slider
 * and an effect picker. On load it registers three refresh callbacks with VisualCallBackManager,
 * then syncs the slider and scroll bar from GeneralStatusService. User actions write back to
 * GeneralStatusService (left timing, horizontal scale, selected effect). Some of them then invoke
 * the RefreshHScroll callback so that every registered listener, this control included, redraws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Scorerol.service.generalStatus;

using Scorerol.dataStore;
using Scorerol.util;
using Scorerol.ui.uiUtil;
using Scorerol.io.file;
using Scorerol.service.music;

namespace Scorerol.ui.role {
	using System.Windows.Controls.Primitives;
	using Scorerol.dataStore.settingDto;
	using Scorerol.service.generalStatus;
	using Scorerol.service.music;
    using Scorerol.ui.common.callBack;
    using Scorerol.ui.role.scoreRole;
    using System.Windows.Input;
    using System.Windows;
    using System.Windows.Controls;
    using System.Runtime;
    using Scorerol.io.file;

    /// <summary>
    /// Roles.xaml の相互作用ロジック
    /// </summary>
    public partial class Roles : UserControl {
        public Roles() {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // Uses the ActualWidth of the score's vertical scroll bar, which is only known after
            // layout, which is why this runs in Loaded rather than in the constructor.
            this.ScrollBarColumn.Width = new GridLength(this.Score.verticalScroll.ActualWidth, GridUnitType.Pixel);

			VisualCallBackManager.Add(VisualCallBackManager.Keys.RefreshHScroll, RefreshHorizontalScrollBar);
            VisualCallBackManager.Add(VisualCallBackManager.Keys.RefreshLanguage, RefreshLanguage);
            VisualCallBackManager.Add(VisualCallBackManager.Keys.RefreshTrackType, RefreshTrackType);
            // If this value differs from the slider's current one, it raises
            // horizontalSlider_ValueChanged, which stores the scale and refreshes before the
            // explicit refresh below.
            this.horizontalSlider.Value = GeneralStatusService.GetHorizontalScale();
            this.RefreshHorizontalScrollBar();
            this.RefreshLanguage();

        }

        public void RefreshLanguage() {
            // The event catalog is reloaded before it is read, so the combo box gets the entries
            // for the current language. Replacing ItemsSource clears the selection, and
            // SelectedIndex 0 then picks the first entry.
            SettingLoader.LoadEventCatalog();
            this.effectButton.Content = TextLoader.GetText("effectLabel");

            this.effectBox.ItemsSource = GeneralStatusService.GetEventCatalog();
            this.effectBox.DisplayMemberPath = "Name";
            this.effectBox.SelectedIndex = 0;
        }

        public void RefreshHorizontalScrollBar() {
            // The range starts at a fixed -576. The maximum is the later of the last bar timing
            // and the current right edge, plus SmallChange plus 1. For example, last bar 3840,
            // right edge 2000 and SmallChange 1 give 3842.
            this.horizontalScroll.Minimum = -576;
            this.horizontalScroll.Maximum = (Math.Max(DisplayService.GetLastBarTiming(), GeneralStatusService.GetTimingRight())) + this.horizontalScroll.SmallChange + 1;
			// Thumb length stands for the visible timing span and thumb center for the midpoint of
			// left and right timing, so the thumb position maps directly to the visible window.
			ScrollBarSettingChanger.SetThumbLength(this.horizontalScroll, GeneralStatusService.GetTimingScope());
            ScrollBarSettingChanger.SetThumbCenter(this.horizontalScroll, (GeneralStatusService.GetTimingLeft() + GeneralStatusService.GetTimingRight()) / 2);
        }


        private void horizontalScroll_Scroll(object sender, ScrollEventArgs e) {
            // Converts the thumb center back to a left edge by subtracting half the visible span.
            // For example, center 1000 with span 480 gives left 760.
            double center = ScrollBarSettingChanger.GetThumbCenter(this.horizontalScroll);
            double left = center - GeneralStatusService.GetTimingScope() / 2;
            // A NaN result falls back to the start timing of bar 0.
            if (Double.IsNaN(left)) {
                left = MusicServiceBase.GetBar(0).START_TIMING;
            }
            GeneralStatusService.SetTimingLeft(left);
        }

        /// <summary>
        /// Dragging only updates the left timing. Listeners are notified once, when the mouse
        /// button is released.
        /// </summary>
        private void horizontalScroll_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			this.RefreshHorizontalScrollBar();
			VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshHScroll);
        }

        private void horizontalMinusButton_Click(object sender, RoutedEventArgs e) {
            // Both buttons only move the slider, within its own limits;
            // horizontalSlider_ValueChanged then applies the scale, so all zoom changes go through
            // one path.
            this.horizontalSlider.Value -= 1;
        }

        private void HorizontalPlusButton_Click(object sender, RoutedEventArgs e) {
            this.horizontalSlider.Value += 1;
        }

        private void horizontalSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (StaticStore.AppModel != null) {
                // The slider value is truncated to int, so 2.7 becomes scale 2.
                GeneralStatusService.SetHorizontalScale((int)this.horizontalSlider.Value);
                RefreshHorizontalScrollBar();
                VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshHScroll);
            }

        }

        private void effectButton_Click(object sender, RoutedEventArgs e) {
            // Showing the panel gives its row a star height so it shares the remaining space.
            // Hiding it collapses the row to zero height.
            if (this.effectView.Visibility == Visibility.Hidden) {
                this.effectView.Visibility = Visibility.Visible;
                this.effectRow.Height = new GridLength(1.0, GridUnitType.Star);
            } else {
                this.effectView.Visibility = Visibility.Hidden;
                this.effectRow.Height = new GridLength(0);
            }
        }

        private void effectBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Null selection occurs when RefreshLanguage replaces ItemsSource. Skipping it means
            // the stored effect is only ever replaced by a real entry.
            if ((MIDIEventCatalog)this.effectBox.SelectedItem != null) {

               GeneralStatusService.SetSelectedEffect((MIDIEventCatalog)this.effectBox.SelectedItem);
            }
        }

        public void RefreshTrackType() {
            // Track number -1 means no track is selected, so the score and all effect controls are
            // hidden and the effect row is collapsed. Selecting a track shows the score, box and
            // button, but the effect panel stays hidden until effectButton_Click opens it.
            if (GeneralStatusService.GetSelectedTrackNumber() == -1) {
                this.Score.Visibility = Visibility.Hidden;
                this.effectView.Visibility = Visibility.Hidden;
                this.effectRow.Height = new GridLength(0);
                this.effectBox.Visibility = Visibility.Hidden;
                this.effectButton.Visibility = Visibility.Hidden;
            } else {
                this.Score.Visibility = Visibility.Visible;
                this.effectBox.Visibility = Visibility.Visible;
                this.effectButton.Visibility = Visibility.Visible;
            }
        }
    }
}
