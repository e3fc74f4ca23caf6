/*
 * Handles mouse editing of the selected track on the main score canvas. A left click on a note
 * picks a zone by horizontal position: near its start it begins a timing drag of every selected
 * note, in the middle it deletes that note at once, and near its end it begins a gate-time drag. A
 * click on empty space starts a selection instead. Mouse moves then either stretch the selection
 * or apply the drag through the base class, and LeftClickUp commits any drag and resets the state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Scorerol.common;
using static Scorerol.dataStore.MusicDb;
using Scorerol.dataStore.settingDto;
using Scorerol.io.music;
using Scorerol.ui.common.callBack;
using Scorerol.service.generalStatus;
using Scorerol.service.music;
using System;
using Scorerol.dataStore;
using System.Collections.Generic;
using System.Linq;

namespace Scorerol.ui.role.helper
{
    public class MainScoreEditor : EditableHelper
    {
        /// <summary>
        /// Width in pixels of each end zone of a note; LeftClick and OnCanvasMouseMove turn it into
        /// ticks to decide between a timing drag, a delete and a gate-time drag.
        /// </summary>
        const double MOUSE_CURSOR_CHANGE_AREA = 12;
        /// <summary>
        /// True from a click on empty space until LeftClickUp; while it is set, mouse moves extend
        /// the selection instead of editing notes.
        /// </summary>
        private bool isSelecting = false;

        public MainScoreEditor(Canvas cnv) : base(cnv)
        {
            cnv.Background = ColorSetting.EditingBackGroundBrush;
        }
        public override void LeftClick(MouseButtonEventArgs e)
        {
            cnv.CaptureMouse();
            Point point = Mouse.GetPosition(cnv);
            int timing = ConvertXToTiming(point.X);
            int noteNumber = ConvertYToNoteNumber(ChromaticType.Natural, point.Y);
            NOTERow note = DisplayService.GetNote(timing,GeneralStatusService.GetSelectedTrackNumber(), noteNumber);
            if(note != null)
            {
                // Clicking an unselected note makes it the only selection; clicking one that is
                // already selected keeps the whole selection, so every selected note is dragged
                // together.
                if (!note.IS_SELECTED)
                {
                    GeneralStatusService.ResetSelect();
                    note.IS_SELECTED = true;
                }
                // Converts the pixel zone into ticks: a timing scope of 2304 on a 1152-pixel
                // canvas gives 12 * 2304 / 1152 = 24 ticks.
                double areaForChangeCursor = MOUSE_CURSOR_CHANGE_AREA * GeneralStatusService.GetTimingScope() / cnv.ActualWidth;
                // Each end zone is the pixel zone or a third of the note, whichever is narrower.
                // For a note from 576 to 1152 with a 24-tick zone, edge is 600 and right is
                // max(1128, 960) = 1128. Clicks before 600 move timing, clicks at 1128 or later
                // change gate time, and the rest delete.
                double edge = Math.Min(note.NOTE_ON_TIMING + areaForChangeCursor, note.NOTE_ON_TIMING + (note.NOTE_OFF_TIMING - note.NOTE_ON_TIMING) / 3);
                double right = Math.Max(note.NOTE_OFF_TIMING - areaForChangeCursor, note.NOTE_ON_TIMING + (note.NOTE_OFF_TIMING - note.NOTE_ON_TIMING) * 2 / 3);
                if (timing < edge)
                {
                    NoteEditing = NoteEditMode.TimingChanging;
                    EditStartTiming = ConvertXToTiming(Mouse.GetPosition(cnv).X);
                    IEnumerable<NOTERow> enumerable = SelectService.GetSelectedNote();
                    foreach(NOTERow nr in enumerable)
                    {
                        // Records each selected note's on-timing by NID when the drag starts;
                        // LeftClickUp clears this record so the next drag starts empty.
                        editingNoteTimingClone.Add(nr.NID, nr.NOTE_ON_TIMING);
                    }
                    
                }
                else if(timing < right)
                {
                    // The middle zone deletes only the clicked note and commits at once, so
                    // LeftClickUp has nothing to commit for it.
                    ChangeService.DeleteNotes(new List<NOTERow>() { note});
                    ChangeService.Commit();
                }
                else 
                {
                    NoteEditing = NoteEditMode.GateTimeChanging;
                    EditStartTiming = ConvertXToTiming(Mouse.GetPosition(cnv).X);
                    IEnumerable<NOTERow> enumerable = SelectService.GetSelectedNote();
                    foreach (NOTERow nr in enumerable)
                    {
                        editingNoteTimingClone.Add(nr.NID, nr.NOTE_OFF_TIMING);
                    }
                }
                ClickProcessed = true;
            }
            else
            {
                int noteNumberForCorrect = ConvertYToNoteNumber(ChromaticType.Natural, Mouse.GetPosition(cnv).Y);
                // When ConvertYToNoteNumber gives -1 and the pointer is in the upper half of the
                // canvas, the bound becomes 127; in the lower half it stays -1.
                if (noteNumberForCorrect == -1)
                {
                    Point correctPoint = Mouse.GetPosition(cnv);
                    if(correctPoint.Y < cnv.ActualHeight / 2)
                    {
                        noteNumberForCorrect = 127;
                    }
                }
                base.LeftClick(e);
                cnv.CaptureMouse();
                // The selection restarts as a zero-width score selection at the click point, with
                // start and end equal, and later moves extend it.
                SelectRange selection = GeneralStatusService.GetSelectionData();
                selection.IsEffectSelected = false;
                selection.IsScaleSelected = false;
                selection.IsScoreSelected = true;
                selection.StartTiming = ConvertXToTiming(Mouse.GetPosition(cnv).X);
                selection.EndTiming = ConvertXToTiming(Mouse.GetPosition(cnv).X);
                selection.NoteStartNumber = noteNumberForCorrect;
                selection.NoteEndNumber = noteNumberForCorrect;
                GeneralStatusService.SetSelectionData(selection);
                GeneralStatusService.ComputeSelection();
                isSelecting = true;
            }
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshHScroll);
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
        }
        public override void OnCanvasMouseMove(object sender, MouseEventArgs e)
        {
            if (isSelecting)
            {
                int noteNumber = ConvertYToNoteNumber(ChromaticType.Natural, Mouse.GetPosition(cnv).Y);
                if (noteNumber == -1)
                {
                    Point correctPoint = Mouse.GetPosition(cnv);
                    if (correctPoint.Y < cnv.ActualHeight / 2)
                    {
                        noteNumber = 127;
                    }
                }
                // Only the end values are written to the object GetSelectionData returns; the
                // start stays at the click point, so the end may fall before it.
                GeneralStatusService.GetSelectionData().EndTiming = ConvertXToTiming(Mouse.GetPosition(cnv).X);
                GeneralStatusService.GetSelectionData().NoteEndNumber = noteNumber;
                GeneralStatusService.ComputeSelection();
            }
            else
            {
                Point point = Mouse.GetPosition(cnv);
                int timing = ConvertXToTiming(point.X);
                int noteNumber = ConvertYToNoteNumber(ChromaticType.Natural, point.Y);
                NOTERow note = DisplayService.GetNote(timing, GeneralStatusService.GetSelectedTrackNumber(), noteNumber);
                if (note != null)
                {
                    double areaForChangeCursor = MOUSE_CURSOR_CHANGE_AREA * GeneralStatusService.GetTimingScope() / cnv.ActualWidth;
                    double edge = Math.Min(note.NOTE_ON_TIMING + areaForChangeCursor, note.NOTE_ON_TIMING + (note.NOTE_OFF_TIMING - note.NOTE_ON_TIMING) / 3);
                    double right = Math.Max(note.NOTE_OFF_TIMING - areaForChangeCursor, note.NOTE_ON_TIMING + (note.NOTE_OFF_TIMING - note.NOTE_ON_TIMING) * 2 / 3);
                    // The cursor shows the zone a click would pick, using the same edge and right
                    // split as LeftClick.
                    if (timing < edge)
                    {
                        cnv.Cursor = Cursors.SizeWE;
                    }
                    else if (timing < right)
                    {
                        cnv.Cursor = Cursors.UpArrow;
                    }
                    else
                    {
                        cnv.Cursor = Cursors.SizeWE;
                    }
                }
                else
                {
                    cnv.Cursor = Cursors.Arrow;
                }
                // While a drag begun in LeftClick is active, each move applies it through the base
                // class; nothing is committed until LeftClickUp.
                if (NoteEditing == NoteEditMode.GateTimeChanging)
                {
                    this.ChangeGateTimes();
                }
                else if (NoteEditing == NoteEditMode.TimingChanging)
                {
                    this.MoveNotes();
                }
            }
        }
        public override void LeftClickUp(MouseButtonEventArgs e)
        {
            cnv.ReleaseMouseCapture();
            // Only drags need a commit here, because the delete zone already committed during
            // LeftClick.
            if(NoteEditing == NoteEditMode.GateTimeChanging || NoteEditing == NoteEditMode.TimingChanging)
            {
                ChangeService.Commit();
            }
            NoteEditing = NoteEditMode.None;
            editingNoteTimingClone.Clear();
            cnv.Cursor = Cursors.Arrow;
            base.refreshEditData();
            ClickProcessed = false;
            isSelecting = false;
        }
    }
}
