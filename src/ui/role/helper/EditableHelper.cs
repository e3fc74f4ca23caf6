/*
 * Adds note dragging to the score helper. The mouse's timing offset from EditStartTiming is added
 * to each stored starting timing in editingNoteTimingClone, snapped with applyGrid, and sent to
 * ChangeService either as a move or as a gate-time change. The starting values must be recorded
 * before a drag, because each call recomputes from them instead of accumulating.
 */
using Scorerol.common;
using static Scorerol.dataStore.MusicDb;
using Scorerol.service.generalStatus;
using Scorerol.service.music;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace Scorerol.ui.role.helper
{
    public abstract class EditableHelper : AbsMainScoreHelper
    {
        protected int EditStartTiming;
        protected NoteEditMode NoteEditing;
        protected int prevDTiming = 0;
        /// <summary>
        /// Keys are passed to ChangeService as the note to change; values are the timings captured
        /// when the edit began.
        /// </summary>
        protected Dictionary<long, int> editingNoteTimingClone = new Dictionary<long, int>();
        public EditableHelper(Canvas cnv) : base(cnv) { }
        protected void ChangeGateTimes()
        {
            int prevT = ConvertXToTiming(Mouse.GetPosition(cnv).X);
            foreach (KeyValuePair<long, int> pair in editingNoteTimingClone)
            {
                // Example: a stored 960 with EditStartTiming 480 and the mouse at 600 gives 960 +
                // 600 - 480 = 1080 before grid snapping.
                int ontiming = applyGrid(pair.Value + prevT - EditStartTiming);
                ChangeService.ChangeGateTime(pair.Key, ontiming);
            }
        }
        protected void MoveNotes()
        {
            int prevT = ConvertXToTiming(Mouse.GetPosition(cnv).X);
            foreach (KeyValuePair<long, int> pair in editingNoteTimingClone)
            {
                int ontiming = applyGrid(pair.Value + prevT - EditStartTiming);
                ChangeService.MoveNote(pair.Key, ontiming);
            }
        }
        /// <summary>
        /// Resets the drag state, then redraws before recomputing the selection.
        /// </summary>
        protected virtual void refreshEditData()
        {
            prevDTiming = 0;
            LeftClicked = false;
            NoteEditing = NoteEditMode.None;
            RewriteAll();
            GeneralStatusService.ComputeSelection();
        }
        public override void OnCanvasMouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Re-entering with the left button still held restores LeftClicked, so a drag that left
        /// the canvas carries on.
        /// </summary>
        public override void OnCanvasMouseEnter(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                LeftClicked = true;
            }
        }
    }
}
