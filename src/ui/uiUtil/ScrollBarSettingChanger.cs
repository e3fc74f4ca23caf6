/*
 * Converts between a ScrollBar's Value and ViewportSize and the thumb's center and length, all in
 * value units between Minimum and Maximum. The getters and setters invert each other: with Minimum
 * 0, Maximum 100 and ViewportSize 100, the thumb length is 50, and at Value 50 the center is 50;
 * setting center 50 and length 50 gives back Value 50 and ViewportSize 100.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace Scorerol.ui.uiUtil
{
    /// <summary>
    /// なぜか、スクロールバーの要素はX軸方向にしか変更できないので・・・
    /// </summary>
    public class ScrollBarSettingChanger
    {
        public static Double GetThumbCenter(ScrollBar s)
        {
            Double length = ScrollBarSettingChanger.GetThumbLength(s);
            Double total = s.Maximum - s.Minimum;
            return (length / 2D) + s.Minimum + (s.Value - s.Minimum) * (total - length) / total;
        }

        /// <summary>
        /// A center closer than half a thumb to either end snaps the value to that end; a thumb as
        /// long as the whole range pins it to Minimum.
        /// </summary>
        public static void SetThumbCenter(ScrollBar s, Double thumbCenter)
        {
            Double length = ScrollBarSettingChanger.GetThumbLength(s);
            Double total = s.Maximum - s.Minimum;
            /* maxべるを凌駕してしまった場合はmaxに
             */
            if (thumbCenter >= s.Maximum - length / 2D)
            {
                s.Value = s.Maximum;
                return;
            }
            /* minを下回った場合はminに
             */
            if (thumbCenter <= s.Minimum + length / 2D)
            {
                s.Value = s.Minimum;
                return;
            }
            /* length>totalの場合は計算上おかしいことになる
             */
            if(length>=total)
            {
                s.Value = s.Minimum;
                return;
            }
            s.Value = s.Minimum + total * ((thumbCenter - s.Minimum - length / 2D) / (total - length));
        }

        public static Double GetThumbLength(ScrollBar s)
        {
            Double total = s.Maximum - s.Minimum;
            return total*s.ViewportSize/(total+s.ViewportSize);
        }

        public static void SetThumbLength(ScrollBar s, Double thumbLength)
        {
            // A negative length clears the viewport, and a length at or above the range gives the
            // largest possible viewport.
            Double total = s.Maximum - s.Minimum;
            if (thumbLength < 0)
            {
                s.ViewportSize = 0;
                return;
            }
            if (thumbLength < total)
            {
                s.ViewportSize = total * thumbLength / (total - thumbLength);
                return;
            }
            s.ViewportSize = Double.MaxValue;
        }
    }
}
