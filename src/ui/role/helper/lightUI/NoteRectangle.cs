/*
 * Draws one note as a WPF Shape whose geometry comes from the PointRect dependency property. The
 * constructor and MoveTo store the position, size and channel state, then set IsSelected from the
 * note row. The IsSelected setter reads those stored values to compute PointRect, the stroke
 * thickness and the brushes, so it must run after they are stored. MoveTo lets one instance be
 * reused for another note or position. Brushes are chosen by the note's chromatic type, with
 * separate inactive fills for notes not on the active channel.
 */
using System.Windows;
using System.Windows.Media;
using Scorerol.common;
using Scorerol.dataStore;
using static Scorerol.dataStore.MusicDb;
using Scorerol.dataStore.settingDto;
using Scorerol.service.music;
using Shape = System.Windows.Shapes.Shape;

namespace Scorerol.ui.role.helper.lightUI
{
    public class NoteRectangle : Shape
    {
        /// <summary>
        /// An unselected note is height / 1.2 tall, so a height of 12 gives a 10-high rectangle.
        /// </summary>
        private const double DIV = 1.2;

        /// <summary>
        /// The note row this shape draws; its CHROMATIC_TYPE picks the brushes, and its IS_SELECTED
        /// sets the initial state.
        /// </summary>
        public NOTERow SelectedNote;

        private double startX;
        private double centerY;

        /// <summary>
        /// 横幅
        /// </summary>
        private double width;
        /// <summary>
        /// 高さ
        /// </summary>
        private double height;

        /// <summary>
        /// Rectangle geometry.
        /// 枠のジオメトリ。
        /// </summary>
        private RectangleGeometry rect = new RectangleGeometry();

        /// <summary>
        /// Chooses between normal and inactive fills; when unselected it also picks a stroke
        /// thickness of 1 or 0.
        /// </summary>
        bool isActiveCh;


        public NoteRectangle(double startX,double centerY,
            double width, double height,bool isActiveCh,NOTERow note)
        {
            this.height = height;

            this.startX = startX;
            this.centerY = centerY;
            this.width = width;
            this.height = height;
            this.isActiveCh = isActiveCh;

            SelectedNote = note;
            // Set last, because the setter builds the rectangle from the fields assigned above.
            IsSelected = note.IS_SELECTED;
        }

        public void MoveTo(double startX, double centerY,
            double width, double height, bool isActiveCh, NOTERow note)
        {
            this.height = height;
            this.startX = startX;
            this.centerY = centerY;
            this.width = width;
            this.height = height;
            this.isActiveCh = isActiveCh;
            SelectedNote = note;
            // The setter recomputes geometry and brushes even when the value is unchanged, which
            // is what applies the new position here.
            IsSelected = note.IS_SELECTED;
        }

        private bool isSelected;

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // Selected: the box is shifted down by 5% of height and shrunk to height / 1.02,
                // and the stroke is 30% of height. Since a WPF stroke is centred on the outline,
                // the rectangle is inset by half the stroke. For startX 0, centerY 50, width 40
                // and height 10: thick 3 gives a rectangle at (1.5, 47) that is 37 by about 6.8,
                // and the stroke's outer edge spans x 0 to 40.
                if (value)
                {
                    var rectStartX = startX;
                    var rectStartY = centerY - (height) / 2 + height * 0.05;
                    var rectWidth = width;
                    var thick = height * 0.30;
                    var rectHeight = height/ 1.02;


                    rectStartX += thick / 2;
                    rectStartY += thick / 2;
                    rectWidth -= thick;
                    rectHeight -= thick;

                    // A note narrower than the stroke would get a negative size: width 2 with
                    // thick 3 gives -1, which is clamped to 0.
                    if (rectWidth < 0)
                        rectWidth = 0;
                    if (rectHeight < 0)
                        rectHeight = 0;

                    if (isActiveCh)
                    {
                        Fill = getFillBrush(SelectedNote);
                        StrokeThickness = thick;
                    }
                    else
                    {
                        Fill = getFillBrushInactive(SelectedNote);
                        StrokeThickness = thick;
                    }

                    // The outline brush is the same for active and inactive channels.
                    Stroke = getLineBrush(SelectedNote); ;

                    PointRect = new Rect(rectStartX, rectStartY, rectWidth, rectHeight);
                }
                else
                {                    
                    // Unselected: the rectangle is centred vertically on centerY at full width,
                    // with no inset for the stroke.
                    var rectHeight = height / DIV;

                    PointRect = new Rect(startX, centerY - (rectHeight) / 2, width, rectHeight);

                    if (isActiveCh)
                    {
                        Fill = getFillBrush(SelectedNote);
                        StrokeThickness = 1;
                    }
                    else
                    {                        
                        Fill = getFillBrushInactive(SelectedNote);
                        // Inactive, unselected notes get no outline.
                        StrokeThickness = 0;
                    }

                    Stroke = getLineBrush(SelectedNote);
                }

                isSelected = value;
            }
        }

        /// <summary>
        /// Reuses RectangleGeometry's Rect property for this type. AffectsMeasure marks layout for
        /// re-measure whenever PointRect changes.
        /// </summary>
        public static readonly DependencyProperty RectProperty = RectangleGeometry.RectProperty.AddOwner(
        typeof(NoteRectangle),
        new FrameworkPropertyMetadata(new Rect(),
            FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Rect PointRect
        {
            get { return (Rect)GetValue(RectProperty); }
            set { SetValue(RectProperty, value); }
        }

        /// <summary>
        /// Gets a Geometry value that represents the shape of a Rectangle.
        /// Rectangleの形を表す値を、Geometryで取得します。
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                // Updates the single cached RectangleGeometry instead of creating a new geometry
                // on each read.
                rect.Rect = PointRect;
                return rect;
            }
        }



        /// <summary>
        /// A CHROMATIC_TYPE outside the five cases returns null, which leaves the stroke unpainted;
        /// the two fill lookups below behave the same way.
        /// </summary>
        private static Brush getLineBrush(NOTERow selectedNote)
        {
            Brush ret = null;

            switch ((ChromaticType)selectedNote.CHROMATIC_TYPE)
            {
                case ChromaticType.Natural:
                    ret = ColorSetting.NaturalNoteOuterLineBrush;
                    break;
                case ChromaticType.Sharp:
                    ret = ColorSetting.SharpNoteOuterLineBrush;
                    break;
                case ChromaticType.DoubleSharp:
                    ret = ColorSetting.DoubleSharpNoteOuterLineBrush;
                    break;
                case ChromaticType.Flat:
                    ret = ColorSetting.FlatNoteOuterLineBrush;
                    break;
                case ChromaticType.DoubleFlat:
                    ret = ColorSetting.DoubleFlatNoteOuterLineBrush;
                    break;
            }

            return ret;
        }

        private static Brush getFillBrush(NOTERow selectedNote)
        {
            Brush ret = null;

            switch ((ChromaticType)selectedNote.CHROMATIC_TYPE)
            {
                case ChromaticType.Natural:
                    ret = ColorSetting.NaturalNoteGradientBrush;
                    break;
                case ChromaticType.Sharp:
                    ret = ColorSetting.SharpNoteGradientBrush;
                    break;
                case ChromaticType.DoubleSharp:
                    ret = ColorSetting.DoubleSharpNoteGradientBrush;
                    break;
                case ChromaticType.Flat:
                    ret = ColorSetting.FlatNoteGradientBrush;
                    break;
                case ChromaticType.DoubleFlat:
                    ret = ColorSetting.DoubleFlatNoteGradientBrush;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Uses the same chromatic mapping as getFillBrush, but picks the Inactive gradient
        /// variants.
        /// </summary>
        private static Brush getFillBrushInactive(NOTERow selectedNote)
        {
            Brush ret = null;

            switch ((ChromaticType)selectedNote.CHROMATIC_TYPE)
            {
                case ChromaticType.Natural:
                    ret = ColorSetting.NaturalNoteGradientBrushInactive;
                    break;
                case ChromaticType.Sharp:
                    ret = ColorSetting.SharpNoteGradientBrushInactive;
                    break;
                case ChromaticType.DoubleSharp:
                    ret = ColorSetting.DoubleSharpNoteGradientBrushInactive;
                    break;
                case ChromaticType.Flat:
                    ret = ColorSetting.FlatNoteGradientBrushInactive;
                    break;
                case ChromaticType.DoubleFlat:
                    ret = ColorSetting.DoubleFlatNoteGradientBrushInactive;
                    break;
            }

            return ret;
        }


    }
}
