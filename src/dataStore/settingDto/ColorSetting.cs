/*
 * Defines the WPF brushes used to draw the score: lines, note outlines, note fills and their
 * inactive variants, backgrounds, the effect area and track buttons. Every brush is a static
 * field, but ToDefault is an instance method, so creating any ColorSetting resets the one shared
 * palette for all readers. Until the first instance is created, every field is null. Inactive note
 * fills are not fixed colors; ToDefault derives them by blending each active fill toward white.
 */
using System.Windows.Media;

using Scorerol.util;


namespace Scorerol.dataStore.settingDto {
	public class ColorSetting {
		/// <summary>
		/// 情報量のある箇所のブラシ。
		/// </summary>
		/// <remarks>
		/// Bar/Meter
		/// </remarks>
		public static Brush ImportantLineBrush; 

		/// <summary>
		/// 細かい箇所のブラシ。
		/// </summary>
		/// <remarks>
		/// 走査線/グリッド。
		/// </remarks>
		public static Brush GeneralLineBrush;

		public static Brush CenterC4LineBrush;
        public static Brush BarLineBrush;
        public static Brush MeterLineBrush;
        public static Brush GridLineBrush;
        public static Brush PlayingLineBrush;

		/// <summary>
		/// スケール用の線。たとえばA環境の440Hzの辺に引く黄実線みたいなものをスケール線と呼びます。
		/// </summary>
		/// <remarks>
		/// ※再生時に主としてユーザーが見る項目。
		/// </remarks>
        public static Brush ScaleBrush; 

		/// <summary>
		/// ノート枠色。
		/// </summary>
		public static Brush NaturalNoteOuterLineBrush;
		public static Brush SharpNoteOuterLineBrush;
		public static Brush FlatNoteOuterLineBrush;
		public static Brush DoubleSharpNoteOuterLineBrush;
		public static Brush DoubleFlatNoteOuterLineBrush;

		/// <summary>
		/// ノートキメ色。
		/// </summary>
		public static Brush NaturalNoteGradientBrush;
		public static Brush SharpNoteGradientBrush;
		public static Brush FlatNoteGradientBrush;
		public static Brush DoubleSharpNoteGradientBrush;
		public static Brush DoubleFlatNoteGradientBrush;
        /// <summary>
        /// These five Inactive fills are lighter versions of the five fills above, and ToDefault
        /// computes each one from its active color.
        /// </summary>
        public static Brush NaturalNoteGradientBrushInactive;
        public static Brush SharpNoteGradientBrushInactive;
		public static Brush FlatNoteGradientBrushInactive;
		public static Brush DoubleSharpNoteGradientBrushInactive;
		public static Brush DoubleFlatNoteGradientBrushInactive;


		/// <summary>
		/// 文字編集中背景色
		/// </summary>
		/// <remarks>
		/// 何かを入力中にしている枠。
		/// </remarks>
		public static Brush EditingBackGroundBrush;

		/// <summary>
		/// 楽譜の背景色。
		/// </summary>
		public static Brush BackGroundBrush;

		/// <summary>
		/// 発信時の変わる色。
		/// </summary>
        public static Brush BarSettingChangeEffectClororBrush;
		
		/// <summary>
		/// 楽器のテーマカラー。
		/// </summary>
        public static Brush TrackButtonBrush;
        public static Brush SelectedTrackButtonBrush;
		
		/// <summary>
		/// エフェクトの部分の背景色。
		/// </summary>
        public static Brush EffectBackGroundBrush;

		/// <summary>
		/// エフェクトの色。
		/// </summary>
		/// <remarks>
		/// エフェクトの色
		/// </remarks>
        public static Brush EffectBrush;

        /// <summary>
        /// Each new instance overwrites all static brushes, including any that were changed after
        /// an earlier call.
        /// </summary>
        public ColorSetting() {
			this.ToDefault();
        }

		/// <summary>
		/// Replaces every static field with a new brush from BrushUtil.MakeSimpleBrush. Code that
		/// kept a reference to an earlier brush object keeps the old object, not the new one.
		/// </summary>
		public void ToDefault() {
            ImportantLineBrush = BrushUtil.MakeSimpleBrush(Colors.Black);
			GeneralLineBrush = BrushUtil.MakeSimpleBrush(Colors.Gray);
            CenterC4LineBrush = BrushUtil.MakeSimpleBrush(Colors.Pink);
            PlayingLineBrush = BrushUtil.MakeSimpleBrush(Colors.Red);
            BarLineBrush = BrushUtil.MakeSimpleBrush(Colors.Black);
            MeterLineBrush = BrushUtil.MakeSimpleBrush(Colors.SteelBlue);
            GridLineBrush = BrushUtil.MakeSimpleBrush(Colors.LightGray);
			ScaleBrush = BrushUtil.MakeSimpleBrush(Colors.Orange);

			NaturalNoteOuterLineBrush = BrushUtil.MakeSimpleBrush(Colors.Black);
			SharpNoteOuterLineBrush = BrushUtil.MakeSimpleBrush(Colors.Maroon);
			FlatNoteOuterLineBrush = BrushUtil.MakeSimpleBrush(Colors.MidnightBlue);
			DoubleSharpNoteOuterLineBrush = BrushUtil.MakeSimpleBrush(Colors.DarkRed);
			DoubleFlatNoteOuterLineBrush = BrushUtil.MakeSimpleBrush(Colors.DarkBlue);

			NaturalNoteGradientBrush = BrushUtil.MakeSimpleBrush(Colors.Gray);
			SharpNoteGradientBrush = BrushUtil.MakeSimpleBrush(Colors.Pink);
			FlatNoteGradientBrush = BrushUtil.MakeSimpleBrush(Colors.DodgerBlue);
			DoubleSharpNoteGradientBrush = BrushUtil.MakeSimpleBrush(Colors.Red);
			DoubleFlatNoteGradientBrush = BrushUtil.MakeSimpleBrush(Colors.Blue);

			// The natural inactive fill weights white twice. Gray is (128,128,128), so each
			// channel is (128 + 255*2)/3 = 638/3, which is 212 after integer division.
			Color naturalNoteGradientBrushInactive = new Color();
			// Alpha must be set explicitly, because new Color() starts with every channel at zero
			// and would otherwise be fully transparent.
			naturalNoteGradientBrushInactive.A = 255;
			// The byte operands are promoted to int, so sums such as 510 do not wrap before the
			// division and the cast back to byte.
			naturalNoteGradientBrushInactive.R = (byte)((Colors.Gray.R + Colors.White.R * 2) / 3);
			naturalNoteGradientBrushInactive.G = (byte)((Colors.Gray.G + Colors.White.G * 2) / 3);
			naturalNoteGradientBrushInactive.B = (byte)((Colors.Gray.B + Colors.White.B * 2) / 3);
			NaturalNoteGradientBrushInactive = BrushUtil.MakeSimpleBrush(naturalNoteGradientBrushInactive);

			// The other inactive fills are the plain average with white. Pink (255,192,203) gives
			// (255,223,229).
			Color sharpNoteGradientBrushInactive = new Color();
			sharpNoteGradientBrushInactive.A = 255;
			sharpNoteGradientBrushInactive.R = (byte)((Colors.Pink.R + Colors.White.R) / 2);
            sharpNoteGradientBrushInactive.G = (byte)((Colors.Pink.G + Colors.White.G) / 2);
            sharpNoteGradientBrushInactive.B = (byte)((Colors.Pink.B + Colors.White.B) / 2);
			SharpNoteGradientBrushInactive = BrushUtil.MakeSimpleBrush(sharpNoteGradientBrushInactive);

			// DodgerBlue (30,144,255) averages with white to (142,199,255).
			Color flatNoteGradientBrushInactive = new Color();
			flatNoteGradientBrushInactive.A = 255;
			flatNoteGradientBrushInactive.R = (byte)((Colors.DodgerBlue.R + Colors.White.R) / 2);
			flatNoteGradientBrushInactive.G = (byte)((Colors.DodgerBlue.G + Colors.White.G) / 2);
			flatNoteGradientBrushInactive.B = (byte)((Colors.DodgerBlue.B + Colors.White.B) / 2);
			FlatNoteGradientBrushInactive = BrushUtil.MakeSimpleBrush(flatNoteGradientBrushInactive);

			Color doubleSharpNoteGradientBrushInactive = new Color();
			doubleSharpNoteGradientBrushInactive.A = 255;
			// Red (255,0,0) averages with white to (255,127,127), because 255/2 truncates to 127.
			doubleSharpNoteGradientBrushInactive.R = (byte)((Colors.Red.R + Colors.White.R) / 2);
            doubleSharpNoteGradientBrushInactive.G = (byte)((Colors.Red.G + Colors.White.G) / 2);
            doubleSharpNoteGradientBrushInactive.B = (byte)((Colors.Red.B + Colors.White.B) / 2);
			DoubleSharpNoteGradientBrushInactive = BrushUtil.MakeSimpleBrush(doubleSharpNoteGradientBrushInactive);

			Color doubleFlatNoteGradientBrushInactive = new Color();
			doubleFlatNoteGradientBrushInactive.A = 255;
			// Blue (0,0,255) averages with white to (127,127,255).
			doubleFlatNoteGradientBrushInactive.R = (byte)((Colors.Blue.R + Colors.White.R) / 2);
			doubleFlatNoteGradientBrushInactive.G = (byte)((Colors.Blue.G + Colors.White.G) / 2);
			doubleFlatNoteGradientBrushInactive.B = (byte)((Colors.Blue.B + Colors.White.B) / 2);
			DoubleFlatNoteGradientBrushInactive = BrushUtil.MakeSimpleBrush(doubleFlatNoteGradientBrushInactive);

			BackGroundBrush = BrushUtil.MakeSimpleBrush(Colors.White);
			BarSettingChangeEffectClororBrush = BrushUtil.MakeSimpleBrush(Colors.Green);
            EffectBackGroundBrush = BrushUtil.MakeSimpleBrush(Colors.GhostWhite);
            EffectBrush = BrushUtil.MakeSimpleBrush(Colors.Red);
			EditingBackGroundBrush = BrushUtil.MakeSimpleBrush(Colors.Azure);
			// White at alpha 60 of 255, about 24% opaque, so the background shows through
			// unselected track buttons. Selected ones use solid Pink instead.
			TrackButtonBrush = BrushUtil.MakeSimpleBrush(Color.FromArgb(60, 255, 255, 255));
			SelectedTrackButtonBrush = BrushUtil.MakeSimpleBrush(Colors.Pink);
		}
	}
}
