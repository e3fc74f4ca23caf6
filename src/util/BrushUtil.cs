/*
 * Makes note brushes: a vertical gradient that runs from a lightened color at the top to the given
 * color in the middle and back again, and a frozen solid brush.
 */
using System.Linq;
using System.Windows.Media;

namespace Scorerol.util
{
    /// <summary>
    /// usage:
    /// Brush changedBrush = //Some color to create the gradient from
    ///    BrushUtil.MakeNoteGradientBrush(color);
    /// </summary>
    public class BrushUtil
    {             
        public static Brush MakeNoteGradientBrush(Color color)
        {
            Color lightColor = new Color();
            // Each channel is pulled toward mid-level: 255 becomes 254 and 0 becomes 84 once the
            // cast truncates; alpha is forced to 255 whatever the input alpha.
            lightColor.R = (byte)((color.R + 127) / 1.5);
            lightColor.G = (byte)((color.G + 127) / 1.5);
            lightColor.B = (byte)((color.B + 127) / 1.5);
            lightColor.A = 255;

            Brush brush = new LinearGradientBrush
            {
                StartPoint = new System.Windows.Point(0, 0),
                EndPoint = new System.Windows.Point(0, 1),
                GradientStops = 
                      {
                          new GradientStop(lightColor, 0),
                          new GradientStop(color, 0.5),
                          new GradientStop(lightColor, 1),
                      }
            };
            return brush;
        }


        public static Brush MakeSimpleBrush(Color color)
        {
            Brush newBrush = new SolidColorBrush(color);
            // Freezing makes the brush unmodifiable, which lets WPF share it across threads and
            // skip change tracking.
            newBrush.Freeze();
            return newBrush;
        }
    }
}
