/*
 * Base for helpers that draw the main score canvas from the current timing window and selected
 * track. RewriteAll gives every element list back to LightUIMaker, loads the bars and notes
 * between the left and right timings from DisplayService, runs each compute step to fill the
 * lists, and then adds the lists to the canvas. The order of those additions decides which
 * elements paint over others. The constructor registers RewriteAll for the RefreshScore callback
 * and Dispose removes it. In key-change or meter-change cursor mode, a highlighted area takes the
 * click and applies the change to the bar under the mouse. Subclasses supply the mouse handlers
 * and can extend the selection, writing-note and clearing steps.
 */
using Scorerol.common;
using Scorerol.dataStore;
using static Scorerol.dataStore.MusicDb;
using Scorerol.dataStore.settingDto;
using Scorerol.io.music;
using Scorerol.service.generalStatus;
using Scorerol.service.music;
using Scorerol.ui.common.callBack;
using Scorerol.ui.role.helper.lightUI;
using Scorerol.util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Scorerol.ui.role.helper
{
    public abstract class AbsMainScoreHelper : HelperBase
    {

        /// <summary>
        /// Both lists are replaced on each RewriteAll that has a selected track and are null before
        /// the first one; every compute step and ConvertXToBar read them.
        /// </summary>
        protected List<NOTERow> DisplayingNotes;
        protected List<BARRow> DisplayingBars;
        // クリックされたかどうか
        protected bool LeftClicked = false;
        // ノートエディット系にて操作されたかどうか
        protected bool ClickProcessed = false;

        /// <summary>
        /// Mouse handlers that subclasses must provide; EditableHelper supplies the enter and leave
        /// ones.
        /// </summary>
        public abstract void LeftClickUp(MouseButtonEventArgs e);
        public abstract void OnCanvasMouseMove(object sender, MouseEventArgs e);
        public abstract void OnCanvasMouseLeave(object sender, MouseEventArgs e);
        public abstract void OnCanvasMouseEnter(object sender, MouseEventArgs e);

        // 表示オブジェクトリスト
        protected List<LLine> HorizontalLightLineList = new List<LLine>();
        /// <summary>
        /// Each list holds the elements that one compute step built for the current redraw;
        /// ClearAllElements returns and empties all of them before the next redraw.
        /// </summary>
        protected List<LLine> BarLineList = new List<LLine>();
        protected List<LLine> MeterLineList = new List<LLine>();
        protected List<LLine> HarmoneyKeyLineList = new List<LLine>();
        protected List<LLine> HarmoneyKeyMarkList = new List<LLine>();
        protected List<LRectangle> SelectRectList = new List<LRectangle>();
        protected List<NoteRectangle> NoteList = new List<NoteRectangle>();
        protected List<LLine> GridLineList = new List<LLine>();
        protected List<LRectangle> RectEffectList = new List<LRectangle>();
        protected List<NoteRectangle> WritingNoteList = new List<NoteRectangle>();
        protected List<LLine> SelectedLineList = new List<LLine>();
        protected List<LLine> PlayingLineList = new List<LLine>();

        /// <summary>
        /// Once registered, any RefreshScore invocation redraws this canvas, so it must be paired
        /// with Dispose.
        /// </summary>
        public AbsMainScoreHelper(Canvas cnv)
            : base(cnv)
        {
            VisualCallBackManager.Add(VisualCallBackManager.Keys.RefreshScore, RewriteAll);
            cnv.Background = ColorSetting.BackGroundBrush;
        }
        /// <summary>
        /// Removes the RefreshScore registration; without this call, RefreshScore keeps redrawing
        /// this helper's canvas.
        /// </summary>
        public void Dispose()
        {
            VisualCallBackManager.Remove(VisualCallBackManager.Keys.RefreshScore, RewriteAll);
        }
        /// <summary>
        /// Returns are made before the lists are cleared, because the lists are the only record of
        /// which elements were handed out; subclasses that keep extra lists can override this to
        /// return them too.
        /// </summary>
        protected virtual void ClearAllElements()
        {
            LightUIMaker.Return(HorizontalLightLineList);
            LightUIMaker.Return(BarLineList);
            LightUIMaker.Return(MeterLineList);
            LightUIMaker.Return(HarmoneyKeyLineList);
            LightUIMaker.Return(HarmoneyKeyMarkList);
            LightUIMaker.Return(SelectRectList);
            LightUIMaker.Return(NoteList);
            LightUIMaker.Return(GridLineList);
            // The pool hands these out again as other rectangles, so the click handler goes first.
            foreach (LRectangle rect in RectEffectList)
            {
                rect.MouseLeftButtonDown -= changeBarSetting;
            }
            LightUIMaker.Return(RectEffectList);
            LightUIMaker.Return(WritingNoteList);
            LightUIMaker.Return(SelectedLineList);
            LightUIMaker.Return(PlayingLineList);

            // Emptying the lists after returning them makes the compute steps start from nothing,
            // so elements from the previous redraw are neither drawn twice nor returned twice.
            HorizontalLightLineList.Clear();
            BarLineList.Clear();
            MeterLineList.Clear();
            HarmoneyKeyLineList.Clear();
            HarmoneyKeyMarkList.Clear();
            SelectRectList.Clear();
            NoteList.Clear();
            GridLineList.Clear();
            RectEffectList.Clear();
            WritingNoteList.Clear();
            SelectedLineList.Clear();
            PlayingLineList.Clear();
        }
        /// <summary>
        /// Rebuilds the whole canvas; with no selected track (-1) it returns early and leaves the
        /// previous drawing in place.
        /// </summary>
        public void RewriteAll()
        {
            if (GeneralStatusService.GetSelectedTrackNumber() == -1)
            {
                return;
            }

            // The timing window is truncated to int before it is used to fetch bars and notes.
            int left = (int)GeneralStatusService.GetTimingLeft();
            int right = (int)GeneralStatusService.GetTimingRight();

            ClearAllElements();

            DisplayingBars = DisplayService.GetDisplayingBar(left, right);
            DisplayingNotes = DisplayService.GetDisplayNotes(left, right, GeneralStatusService.GetSelectedTrackNumber());

            // The old elements are detached before the new lists are added, because WPF will not
            // add an element that still has a visual parent.
            cnv.Children.Clear();
            computeDisplayElements();
            drawAllElementLists();
        }
        /// <summary>
        /// Later additions are drawn on top: grid, meter, horizontal and bar lines lie at the
        /// bottom, notes sit above the selection rectangle, and the bar-setting highlight and
        /// writing notes come last so they stay visible and receive clicks.
        /// </summary>
        private void drawAllElementLists()
        {


            foreach (LLine line in GridLineList)
            {
                cnv.Children.Add(line);
            }
            foreach (LLine line in MeterLineList)
            {
                cnv.Children.Add(line);
            }
            foreach (LLine line in HorizontalLightLineList)
            {
                cnv.Children.Add(line);
            }

            foreach (LLine line in BarLineList)
            {
                cnv.Children.Add(line);
            }

            foreach (LLine line in PlayingLineList)
            {
                cnv.Children.Add(line);
            }

            foreach (LLine line in HarmoneyKeyLineList)
            {
                cnv.Children.Add(line);
            }
            foreach (LLine line in HarmoneyKeyMarkList)
            {
                cnv.Children.Add(line);
            }
            foreach (LRectangle rect in SelectRectList)
            {
                cnv.Children.Add(rect);
            }
            foreach (NoteRectangle note in NoteList)
            {
                cnv.Children.Add(note);
            }
            foreach (LLine line in SelectedLineList)
            {
                cnv.Children.Add(line);
            }
            foreach (LRectangle rect in RectEffectList)
            {
                cnv.Children.Add(rect);
            }
            foreach (NoteRectangle note in WritingNoteList)
            {
                cnv.Children.Add(note);
            }
        }
        /// <summary>
        /// Fills every element list from DisplayingBars, DisplayingNotes and the canvas size; the
        /// order here only affects list contents, since drawing order is set separately in
        /// drawAllElementLists.
        /// </summary>
        private void computeDisplayElements()
        {
            computeDisplayHorizontalLightLines();
            computeDisplayBarLines();
            computeDisplayMeterLines();
            computeGridLines();
            computeDisplayKeyMarks();
            computeDisplayNotes();
            computeSelectedLine();
            computePlayingLine();
            computeSelectRect();
            computeRectEffect();
            computeWritingNote();
        }

        /// <summary>
        /// Draws a full-width horizontal line for each note number in GeneralLines and
        /// ImportantLines plus 60 (MIDI middle C), skipping lines that fall outside the screen
        /// margin.
        /// </summary>
        private void computeDisplayHorizontalLightLines()
        {
            double top = TopWhiteKey;
            double bottom = BottomWhiteKey;
            List<int> criterion = new List<int>();
            criterion.AddRange(GeneralLines);
            criterion.AddRange(ImportantLines);
            criterion.Add(60);
            criterion.Sort();

            foreach (int notenum in criterion)
            {
                double y = ConvertNoteNumToY(notenum, ChromaticType.Natural, top, bottom);

                if (isYInScreen(y))
                {
                    double thick = 1;
                    Brush brush = ColorSetting.GeneralLineBrush;
                    // An important line takes priority over the centre line, so a 60 in
                    // ImportantLines gets the 2-pixel important brush rather than the C4 brush.
                    if (ImportantLines.Contains(notenum))
                    {
                        thick = 2;
                        brush = ColorSetting.ImportantLineBrush;
                    }
                    else if (notenum == 60)
                    {
                        brush = ColorSetting.CenterC4LineBrush;
                    }
                    LLine line = LightUIMaker.getLine(0, y, cnv.ActualWidth, y, brush, thick);
                    HorizontalLightLineList.Add(line);
                }
            }
        }
        /// <summary>
        /// Only bars starting at or after the left timing get a line, so a bar that began before
        /// the window does not produce a line left of the canvas.
        /// </summary>
        private void computeDisplayBarLines()
        {
            List<int> timings = new List<int>();
            foreach (BARRow bar in DisplayingBars)
            {
                if (bar.START_TIMING >= GeneralStatusService.GetTimingLeft())
                {
                    timings.Add(bar.START_TIMING);
                }
            }
            foreach (int timing in timings)
            {
                double x = ConvertTimingToX(timing);
                LLine line = LightUIMaker.getLine(x, 0, x, cnv.ActualHeight, ColorSetting.BarLineBrush, 2);
                BarLineList.Add(line);
            }
        }
        /// <summary>
        /// A beat lasts 576 / NOTE ticks, with 576 ticks per whole note. For a 3/4 bar, the beat is
        /// 144 ticks and lines go at start+144 and start+288. Index 0 is skipped because the bar
        /// line already marks the bar start.
        /// </summary>
        private void computeDisplayMeterLines()
        {
            List<int> timings = new List<int>();
            foreach (BARRow bar in DisplayingBars)
            {
                for (int i = 1; i < bar.METER; i++)
                {
                    int timing = bar.START_TIMING + i * (576 / bar.NOTE);
                    if (timing >= GeneralStatusService.GetTimingLeft())
                    {
                        timings.Add(timing);
                    }
                }
            }

            foreach (int timing in timings)
            {
                double x = ConvertTimingToX(timing);
                LLine line = LightUIMaker.getLine(x, 0, x, cnv.ActualHeight, ColorSetting.MeterLineBrush, 1);
                MeterLineList.Add(line);
            }
        }
        /// <summary>
        /// GetGridLineScape gives grid divisions per whole note, and a bar holds scape*METER/NOTE
        /// of them. With scape 8 in 3/4, that is 24/4 = 6 divisions of 576/8 = 72 ticks, so lines
        /// fall at i = 1..5 and the bar start is again left to the bar line.
        /// </summary>
        private void computeGridLines()
        {
            List<int> timings = new List<int>();
            foreach (BARRow bar in DisplayingBars)
            {
                for (int i = 1; i < GeneralStatusService.GetGridLineScape() * bar.METER / bar.NOTE; i++)
                {
                    int timing = bar.START_TIMING + i * (576 / GeneralStatusService.GetGridLineScape());
                    if (timing >= GeneralStatusService.GetTimingLeft())
                    {
                        timings.Add(timing);
                    }
                }
            }

            foreach (int timing in timings)
            {
                double x = ConvertTimingToX(timing);
                LLine line = LightUIMaker.getLine(x, 0, x, cnv.ActualHeight, ColorSetting.GridLineBrush, 1);
                GridLineList.Add(line);
            }
        }
        /// <summary>
        /// Collects a key mark at the first displayed bar and at every bar whose HARMONEY differs
        /// from the bar before it.
        /// </summary>
        private void computeDisplayKeyMarks()
        {
            List<HarmoneyKeyMarkData> drawDatas = new List<HarmoneyKeyMarkData>();
            for (int i = 0; i < DisplayingBars.Count; i++)
            {
                if ((i > 0 && DisplayingBars[i].HARMONEY != DisplayingBars[i - 1].HARMONEY) || i == 0)
                {
                    drawDatas.Add(new HarmoneyKeyMarkData(DisplayingBars[i].START_TIMING, DisplayingBars[i].HARMONEY));
                }
            }

            // もしも最初のBarStartが見切れているなら開始時のLineを加えてやる
            if (DisplayingBars.Count > 0 && ConvertTimingToX(DisplayingBars[0].START_TIMING) < 0)
            {
                // When the first bar starts left of the screen, the last bar starting at or before
                // the left timing supplies the key in force, which is marked again at the left
                // edge so it stays visible.
                BARRow prevBAR = null;
                for (int i = 0; i < DisplayingBars.Count; i++)
                {
                    BARRow bar = DisplayingBars[i];
                    if (bar.START_TIMING > GeneralStatusService.GetTimingLeft())
                    {
                        break;
                    }
                    prevBAR = bar;
                }
                if (prevBAR != null)
                {
                    drawDatas.Add(new HarmoneyKeyMarkData((int)GeneralStatusService.GetTimingLeft(), prevBAR.HARMONEY));
                }
            }

            // 5線譜の見た目位置
            double top = TopWhiteKey;
            double bottom = BottomWhiteKey;
            for (int i = 0; i < drawDatas.Count; i++)
            {
                HarmoneyKeyMarkData hkmData = drawDatas[i];
                // The sign of the key value picks the brush: zero or above uses the sharp
                // gradient, below zero the flat gradient.
                Brush brush = hkmData.HarmoneyKey >= 0 ? ColorSetting.DoubleSharpNoteGradientBrush : ColorSetting.FlatNoteGradientBrush;
                // 移調線
                double x = ConvertTimingToX(hkmData.Timing);
                // A 4-pixel vertical line marks where the key takes effect.
                LLine line = LightUIMaker.getLine(x, 0, x, cnv.ActualHeight, brush, 4);
                HarmoneyKeyLineList.Add(line);

                // ダメ押しで画面内か判定
                List<int> nums = MusicalUtil.GetHarmoneyKeyNumbers(hkmData.HarmoneyKey);
                // Only note numbers whose y lies within the screen margin are kept, so no marks
                // are built off screen.
                List<int> tmpnums = new List<int>();
                foreach (int num in nums)
                {
                    double ynum = ConvertNoteNumToY(num, ChromaticType.Natural, top, bottom);
                    if (isYInScreen(ynum))
                    {
                        tmpnums.Add(num);
                    }
                }
                nums.Clear();
                nums.AddRange(tmpnums);

                foreach (int num in nums)
                {
                    double xx = ConvertTimingToX(hkmData.Timing);
                    double y = ConvertNoteNumToY(num, ChromaticType.Natural, top, bottom);
                    // Each kept note number gets a short 7-pixel tick starting at the key-change
                    // x.
                    LLine mark = LightUIMaker.getLine(xx, y, xx + 7, y, brush, 4);
                    HarmoneyKeyMarkList.Add(mark);
                }

            }
        }

        /// <summary>
        /// Note height is the canvas height divided by WhiteKeyScope and width is the on-to-off
        /// distance. A note is drawn when its track is in the visible list or is the selected
        /// track, and isActiveTrack lets getNoteRect tell the two apart.
        /// </summary>
        private void computeDisplayNotes()
        {
            double top = TopWhiteKey;
            double bottom = BottomWhiteKey;
            double rectheight = cnv.ActualHeight / WhiteKeyScope;

            foreach (NOTERow dinote in DisplayingNotes)
            {
                TRACKRow track = MusicServiceBase.GetTrack(dinote.TRACK_NUMBER);
                // A note on the selected track is drawn even if that track is missing from the
                // visible list.
                if (GeneralStatusService.GetVisibleList().Contains(track.TRACK_NUMBER) || GeneralStatusService.GetSelectedTrackNumber() == dinote.TRACK_NUMBER)
                {
                    bool isActiveTrack = dinote.TRACK_NUMBER == GeneralStatusService.GetSelectedTrackNumber();
                    double xstart = ConvertTimingToX(dinote.NOTE_ON_TIMING);
                    double xend = ConvertTimingToX(dinote.NOTE_OFF_TIMING);
                    double y = ConvertNoteNumToY(dinote.KEY, (ChromaticType)dinote.CHROMATIC_TYPE, top, bottom);
                    if (isNoteInScreen(xstart, xend, y))
                    {
                        NoteRectangle dinoterect = LightUIMaker.getNoteRect(xstart, y, xend - xstart, rectheight, isActiveTrack, dinote);
                        NoteList.Add(dinoterect);
                    }
                }
            }
        }
        /// <summary>
        /// Draws the selection cursor only strictly inside the canvas, so a cursor exactly at x = 0
        /// or at the right edge is not drawn.
        /// </summary>
        public void computeSelectedLine()
        {
            double cursorX = ConvertTimingToX(GeneralStatusService.GetSelectionData().StartTiming);
            if(cursorX > 0  && cursorX < cnv.ActualWidth)
            {
                LLine lines = LightUIMaker.getLine(cursorX, 0, cursorX, cnv.ActualHeight, ColorSetting.ScaleBrush, 2);
                SelectedLineList.Add(lines);
            }
        }
        /// <summary>
        /// The playback cursor is built only while MusicPlayer reports playing, with the same
        /// strict bounds as the selection cursor.
        /// </summary>
        public void computePlayingLine()
        {
            if (MusicPlayer.IsPlaying)
            {
                double cursorX = ConvertTimingToX(MusicPlayer.CurrentTiming);
                if (cursorX > 0 && cursorX < cnv.ActualWidth)
                {
                    LLine lines = LightUIMaker.getLine(cursorX, 0, cursorX, cnv.ActualHeight, ColorSetting.PlayingLineBrush, 2);
                    PlayingLineList.Add(lines);
                }
            }
        }
        /// <summary>
        /// The range is sorted first, so the start timing is not after the end. The rectangle's top
        /// is the end note's y and its height is ystart - yend.
        /// </summary>
        protected virtual void computeSelectRect()
        {
            SelectRange range = GeneralStatusService.GetSelectionData().GetSortedSelectRange();
            if (range.IsScoreSelected)
            {
                double xstart = ConvertTimingToX(range.StartTiming);
                double xend = ConvertTimingToX(range.EndTiming);
                double ystart = ConvertNoteNumToY(range.NoteStartNumber, ChromaticType.Natural, TopWhiteKey, BottomWhiteKey);
                double yend = ConvertNoteNumToY(range.NoteEndNumber, ChromaticType.Natural, TopWhiteKey, BottomWhiteKey);
                // A scale selection covers the full canvas height whatever note numbers the range
                // holds.
                if (range.IsScaleSelected)
                {
                    yend = 0;
                    ystart = cnv.ActualHeight;
                }
                LRectangle rect = LightUIMaker.getRect(xstart, yend, xend - xstart, ystart - yend, 0.5, ColorSetting.CenterC4LineBrush);
                SelectRectList.Add(rect);
            }
        }
        /// <summary>
        /// In key-change or meter-change cursor mode, shades everything from the start of the bar
        /// under the mouse to the right edge, and this rectangle takes the click that applies the
        /// change.
        /// </summary>
        private void computeRectEffect()
        {
            // カーソルモードが拍子調整or調設定の場合は領域ハイライト
            if (GeneralStatusService.GetCursorMode() == CursorMode.ChangeHarmoneyKey || GeneralStatusService.GetCursorMode() == CursorMode.ChangeMeter)
            {
                // A mouse left of the canvas is clamped to x = 0 so it maps to the left timing.
                int x = Math.Max(0, (int)Mouse.GetPosition(cnv).X);
                int timing = ConvertXToTiming(x);
                // ConvertXToBar compares its argument with bar timings, so it is given the timing
                // here and not the pixel x.
                BARRow bar = ConvertXToBar(timing);
                // Past the last displayed bar there is no bar to highlight.
                if (bar == null)
                {
                    return;
                }
                double xbar = ConvertTimingToX(bar.START_TIMING);
                LRectangle rect = new LRectangle(xbar, 0, cnv.ActualWidth - xbar, cnv.ActualHeight, 0.5, ColorSetting.BarSettingChangeEffectClororBrush);
                // This handler is detached in ClearAllElements before the rectangle is returned.
                rect.MouseLeftButtonDown += changeBarSetting;
                RectEffectList.Add(rect);
            }
        }
        /// <summary>
        /// Applies the key or meter change at the clicked timing, then commits it. The cursor mode
        /// is reset before RefreshScore so that the redraw's computeRectEffect no longer builds the
        /// highlight, and the commit comes before the refreshes so they read the changed bars.
        /// </summary>
        private void changeBarSetting(object sender, MouseButtonEventArgs e)
        {

            int timing = ConvertXToTiming(Mouse.GetPosition(cnv).X);
            // 調設定モードの場合
            if (GeneralStatusService.GetCursorMode() == CursorMode.ChangeHarmoneyKey)
            {
                ChangeService.ChangeHarmoney(timing, GeneralStatusService.GetChangingHarmoneyKey());
            }
            // 拍子設定モードの場合
            else if (GeneralStatusService.GetCursorMode() == CursorMode.ChangeMeter)
            {
                ChangeService.ChangeMetronome(timing, GeneralStatusService.GetChangingMeter(), GeneralStatusService.GetChangingNote());
            }

            ChangeService.Commit();

            GeneralStatusService.SetCursorMode(CursorMode.None);

            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshEditTool);
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshHScroll);
            // Records in the shared flag that this click was used for a bar-setting change.
            ClickProcessed = true;
        }
        /// <summary>
        /// Returns the first displayed bar with START_TIMING &lt;= x &lt;= END_TIMING, or null when
        /// none matches. Both ends are inclusive, so a timing on a shared boundary picks the
        /// earlier bar.
        /// </summary>
        public BARRow ConvertXToBar(int x)
        {
            BARRow index0Bar = null;
            foreach (BARRow drawBar in DisplayingBars)
            {
                if (drawBar.START_TIMING <= x && drawBar.END_TIMING >= x)
                {
                    index0Bar = drawBar;
                    break;
                }
            }
            return index0Bar;
        }
        /// <summary>
        /// Empty hook; subclasses override it to fill WritingNoteList, which is drawn on top of
        /// everything else.
        /// </summary>
        protected virtual void computeWritingNote()
        {
            return;
        }
        /// <summary>
        /// Allows a 40-pixel margin above and below the canvas so lines and notes partly off screen
        /// are still drawn.
        /// </summary>
        private bool isYInScreen(double y)
        {
            return (y >= -40) && (y < cnv.ActualHeight + 40);
        }
        /// <summary>
        /// A note counts as on screen when its x span overlaps the canvas width and its centre y
        /// passes the vertical margin test.
        /// </summary>
        private bool isNoteInScreen(double xStart, double xEnd, double yCenter)
        {
            if (xStart > cnv.ActualWidth || xEnd < 0)
            {
                return false;
            }
            return isYInScreen(yCenter);
        }


        /// <summary>
        /// The base click only redraws; subclasses override it for editing.
        /// </summary>
        public virtual void LeftClick(MouseButtonEventArgs e)
        {
            RewriteAll();
        }
    }
}
