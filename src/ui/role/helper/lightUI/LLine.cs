/*
 * A lightweight WPF Shape that draws one straight line. StartPoint and EndPoint are dependency
 * properties shared from LineGeometry through AddOwner and marked AffectsMeasure. DefiningGeometry
 * copies them into one reused LineGeometry whenever it is asked. The constructor sets the stroke,
 * thickness and both points, and MoveTo changes them later so a line already placed can be reused.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Scorerol.ui.role.helper.lightUI {
  /// <summary>
  /// 直線を描画するWPF用の部品。
  /// 簡素で使いやすいです。
  /// Canvas上にコンストラクタで置き、
  /// MoveToで座標を更新する＋α
  /// </summary>
  public class LLine:Shape {

    public static readonly DependencyProperty StartPointProperty=LineGeometry.StartPointProperty.AddOwner(
      typeof(LLine),
      new FrameworkPropertyMetadata(new Point(0,0),FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty EndPointProperty=LineGeometry.EndPointProperty.AddOwner(
      typeof(LLine),
      new FrameworkPropertyMetadata(new Point(0,0),FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>
    /// One geometry instance is reused for every query instead of being created each time.
    /// </summary>
    private LineGeometry linegeo=new LineGeometry();

    /// <summary>
    /// 直線を描画します。
    /// </summary>
    /// <param name="x1">始点のX座標</param>
    /// <param name="y1">始点のY座標</param>
    /// <param name="x2">終点のX座標</param>
    /// <param name="y2">終点のY座標</param>
    public LLine(double x1,double y1,double x2,double y2,Brush brush,double thickness) {
      Stroke=brush;
      StrokeThickness=thickness;
      StartPoint=new Point(x1,y1);
      EndPoint=new Point(x2,y2);
    }

    /// <summary>
    /// 位置を再設定します。
    /// </summary>
    /// <param name="x1">始点のX座標</param>
    /// <param name="y1">始点のY座標</param>
    /// <param name="x2">終点のX座標</param>
    /// <param name="y2">終点のY座標</param>
    public void MoveTo(double x1,double y1,double x2,double y2,Brush brush,double thickness) {
      // The comparison is by reference, so a different brush object of the same colour is still
      // assigned.
      if(Stroke!=brush) {
        Stroke=brush;
      }
      if(StrokeThickness!=thickness) {
        StrokeThickness=thickness;
      }
      StartPoint=new Point(x1,y1);
      EndPoint=new Point(x2,y2);
    }

    public Point StartPoint {
      get { return (Point)this.GetValue(StartPointProperty); }
      set { this.SetValue(StartPointProperty,value); }
    }

    public Point EndPoint {
      get { return (Point)this.GetValue(EndPointProperty); }
      set { this.SetValue(EndPointProperty,value); }
    }

    protected override Geometry DefiningGeometry {
      get {
        // The current property values are copied in on every call, so the geometry follows MoveTo.
        this.linegeo.StartPoint=this.StartPoint;
        this.linegeo.EndPoint=this.EndPoint;
        return this.linegeo;
      }
    }
  }
}
