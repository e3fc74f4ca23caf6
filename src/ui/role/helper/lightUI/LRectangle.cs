/*
 * Draws one filled rectangle as a WPF Shape whose position and size come from PointRect, a
 * dependency property shared with RectangleGeometry.Rect (default 0,0,10,10) and flagged to
 * re-measure on change. MoveTo updates the same instance in place, and DefiningGeometry copies
 * PointRect into a single reused RectangleGeometry each time it is read.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Scorerol.ui.role.helper.lightUI
{
    public class LRectangle : Shape
    {

        public static readonly DependencyProperty RectProperty =
            RectangleGeometry.RectProperty.AddOwner(typeof(LRectangle), new
        FrameworkPropertyMetadata(new Rect(0, 0, 10, 10),
        FrameworkPropertyMetadataOptions.AffectsMeasure));

        private RectangleGeometry rect = new RectangleGeometry();

        public LRectangle(double startX, double startY, double width, double height, double opacity,Brush brush )
        {
            this.PointRect = new Rect(startX,startY,width,height);
            this.Fill = brush;
            this.Opacity = opacity;
        }

        public void MoveTo(double startX, double startY, double width, double height, double opacity, Brush brush)
        {
            this.PointRect = new Rect(startX, startY, width, height);
            this.Fill = brush;
            this.Opacity = opacity;
        }


        public Rect PointRect
        {
            get { return (Rect)this.GetValue(RectProperty); }
            set { this.SetValue(RectProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                this.rect.Rect = this.PointRect;
                return this.rect;
            }
        }

    }
}
