/*
 * Draws the scale strip above the score: a line and number for each visible bar, a playback line
 * while playing, a selection-start line, and a shaded selection rectangle. RewriteAll is
 * registered for the RefreshScore callback, so every score refresh also redraws this strip. Drawn
 * elements are borrowed from LightUIMaker and handed back on each redraw. Click collapses the
 * selection to a grid-snapped point and moves playback there, and MouseMove drags the selection
 * end while the canvas holds the mouse capture, scrolling the view when the pointer passes an
 * edge.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Scorerol.dataStore;
using static Scorerol.dataStore.MusicDb;
using Scorerol.dataStore.settingDto;
using Scorerol.io.music;
using Scorerol.service.generalStatus;
using Scorerol.service.music;
using Scorerol.ui.common.callBack;
using Scorerol.ui.role.helper.lightUI;

namespace Scorerol.ui.role.helper
{
    public class ScaleHelper : HelperBase
    {
        private List<LLine> lineList = new List<LLine>();
        private List<LRectangle> rectList = new List<LRectangle>();
        private List<Label> labelList = new List<Label>();

        public ScaleHelper(Canvas cnv)
            : base(cnv)
        {
            // Registers RewriteAll under RefreshScore, so every invoke of that key redraws the
            // scale.
            VisualCallBackManager.Add(VisualCallBackManager.Keys.RefreshScore,RewriteAll);
        }

        /// <summary>
        /// Each list is cleared only after its elements have been handed back to LightUIMaker,
        /// because Return receives the list itself.
        /// </summary>
        private void clearAllElements()
        {
            LightUIMaker.Return(lineList);
            LightUIMaker.Return(rectList);
            LightUIMaker.Return(labelList);

            lineList.Clear();
            rectList.Clear();
            labelList.Clear();
        }

        public void RewriteAll()
        {
            // Removes the old elements from the canvas first, so no reused element is still a
            // child of the canvas when dispAllElements adds elements again.
            cnv.Children.Clear();

            clearAllElements();

            List<BARRow> barList = DisplayService.GetDisplayingBar(
                (int)GeneralStatusService.GetTimingLeft(), (int)GeneralStatusService.GetTimingRight());
            
            foreach (BARRow bar in barList)
            {
                // Bars starting left of the view edge get no line or number, so a bar already in
                // progress at the left edge is not marked.
                if (bar.START_TIMING >= GeneralStatusService.GetTimingLeft())
                {
                    double curX = ConvertTimingToX(bar.START_TIMING);

                    LLine line = LightUIMaker.getLine(curX, 0, curX, cnv.ActualHeight,
                        ColorSetting.BarLineBrush, 2);
                    lineList.Add(line);

                    int barNum = bar.BAR_NUMBER;

                    // Bar number 0 gets a line but no label.
                    if (barNum != 0)
                    {
                        // The label is placed at y -5, slightly above the top edge of the canvas.
                        Label label = LightUIMaker.getLabel(barNum.ToString(), 13,
                            curX, -5);
                        labelList.Add(label);
                    }

                }
            }

            if (MusicPlayer.IsPlaying)
            {
                double X = ConvertTimingToX(MusicPlayer.CurrentTiming);

                LLine line = LightUIMaker.getLine(X, 0, X, cnv.ActualHeight,
                    ColorSetting.PlayingLineBrush, 2);
                lineList.Add(line);
            }

            {

                // The selection-start line is drawn on every redraw, even when no range is
                // selected.
                double X = ConvertTimingToX(GeneralStatusService.GetSelectionData().StartTiming);

                LLine line = LightUIMaker.getLine(X, 0, X, cnv.ActualHeight,
                    ColorSetting.ScaleBrush, 2);
                lineList.Add(line);

                if (GeneralStatusService.GetSelectionData().IsScaleSelected)
                {
                    double x1 = ConvertTimingToX(GeneralStatusService.GetSelectionData().StartTiming);
                    double x2 = ConvertTimingToX(GeneralStatusService.GetSelectionData().EndTiming);
                    // Dragging leftward leaves EndTiming before StartTiming. Swapping the values
                    // keeps the width x2 - x1 non-negative: with a start at x 300 and an end at x
                    // 120, the rectangle starts at 120 and is 180 wide.
                    if (x1 > x2)
                    {
                        double t = x2;
                        x2 = x1;
                        x1 = t;
                    }

                    LRectangle rectS = LightUIMaker.getRect(x1, 0, x2 - x1, cnv.ActualHeight,
                            0.5, ColorSetting.CenterC4LineBrush);
                    rectList.Add(rectS);
                }


            }

            // Lines go in first, then labels, then rectangles, so the selection rectangle is drawn
            // over the bar lines.
            dispAllElements();
        }

        private void dispAllElements()
        {
            foreach (LLine l in lineList)
            {
                cnv.Children.Add(l);
            }

            foreach (Label l in labelList)
            {
                cnv.Children.Add(l);
            }

            foreach (LRectangle l in rectList)
            {
                cnv.Children.Add(l);
            }
        }



        /// <summary>
        /// Marks the scale, effect and score areas as selected and snaps the clicked timing to the
        /// grid. That timing becomes both the playback position and the start and end of a
        /// zero-width selection. The note range is widened to 0-127 and the effect range to 0-100
        /// percent. RefreshScore redraws before ComputeSelection runs.
        /// </summary>
        public void Click()
        {
            GeneralStatusService.GetSelectionData().IsScaleSelected = true;
            GeneralStatusService.GetSelectionData().IsEffectSelected = true;
            GeneralStatusService.GetSelectionData().IsScoreSelected = true;
            int newTiming = ConvertXToTiming(Mouse.GetPosition(cnv).X);

            newTiming = applyGrid(newTiming);

            MusicPlayer.CurrentTiming = newTiming;

            GeneralStatusService.GetSelectionData().StartTiming = newTiming;
            GeneralStatusService.GetSelectionData().EndTiming = newTiming;

            GeneralStatusService.GetSelectionData().NoteEndNumber = 127;
            GeneralStatusService.GetSelectionData().NoteStartNumber = 0;

            GeneralStatusService.GetSelectionData().EffectEndPercentValue = 100;
            GeneralStatusService.GetSelectionData().EffectStartPercentValue = 0;
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);

            GeneralStatusService.ComputeSelection();
        }

        public void MouseMove()
        {
            // Acts only while the left button is held and the canvas has mouse capture. The
            // selection start stays fixed while the end follows the pointer.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (cnv.IsMouseCaptured)
                {
                    int newTiming = ConvertXToTiming(Mouse.GetPosition(cnv).X);

                    newTiming = applyGrid(newTiming);

                    GeneralStatusService.GetSelectionData().EndTiming = newTiming;

                    // Each move event beyond an edge shifts the view by 5% of the timing scope, so
                    // a scope of 3840 scrolls 192 per event and keeps scrolling as the mouse
                    // moves.
                    if (newTiming > GeneralStatusService.GetTimingRight())
                    {
                        GeneralStatusService.SetTimingLeft(GeneralStatusService.GetTimingLeft()
                            + (GeneralStatusService.GetTimingScope() * 0.05));
                        VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshHScroll);
                    }
                    else if (newTiming < GeneralStatusService.GetTimingLeft())
                    {
                        GeneralStatusService.SetTimingLeft(GeneralStatusService.GetTimingLeft()
                            - (GeneralStatusService.GetTimingScope() * 0.05));
                        VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshHScroll);
                    }

                    GeneralStatusService.ComputeSelection();

                }
            }
        }

    }
}
