// Stand-in for the ButtonSpinner of the WPF Toolkit Extended assembly, which no registry serves:
// a ContentControl that shows its content beside an up and a down button and raises Spin from them.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Microsoft.Windows.Controls
{
    public enum SpinDirection { Increase, Decrease }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction) { Direction = direction; }

        public SpinDirection Direction { get; private set; }
    }

    public class ButtonSpinner : ContentControl
    {
        public event EventHandler<SpinEventArgs> Spin;

        public ButtonSpinner()
        {
            FrameworkElementFactory buttons = new FrameworkElementFactory(typeof(StackPanel));
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.AppendChild(makeButton("\u25B2", SpinDirection.Increase));
            buttons.AppendChild(makeButton("\u25BC", SpinDirection.Decrease));
            FrameworkElementFactory dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(buttons);
            dock.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            // The template is set here as a local value, so a style's Template setter cannot
            // replace it. The toolkit's ButtonSpinner, unlike this stub, takes its look from its
            // theme style.
            Template = new ControlTemplate(typeof(ButtonSpinner)) { VisualTree = dock };
        }

        private FrameworkElementFactory makeButton(string label, SpinDirection direction)
        {
            FrameworkElementFactory button = new FrameworkElementFactory(typeof(RepeatButton));
            button.SetValue(ContentControl.ContentProperty, label);
            button.SetValue(Control.FontSizeProperty, 6.0);
            button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, e) =>
            {
                if (Spin != null) Spin(this, new SpinEventArgs(direction));
            }));
            return button;
        }
    }
}
