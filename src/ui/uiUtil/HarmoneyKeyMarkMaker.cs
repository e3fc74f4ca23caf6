/*
 * Builds a horizontal WPF Line that starts at (x, y) and runs width units to the right, with the
 * given stroke brush and thickness.
 */
using System.Windows.Media;
using System.Windows.Shapes;

namespace Scorerol.ui.uiUtil {
    /// <summary>
    /// 臨時記号の付記された線を作る。
    /// </summary>
    public class HarmoneyKeyMarkMaker {
        public static Line Make(double x, double y, Brush brush, double thickness, double width) {
            Line line = new Line() {
                Stroke = brush,
                X1 = x,
                Y1 = y,
                X2 = x + width,
                Y2 = y,
                StrokeThickness = thickness
            };
            return line;
        }
    }
}
