/*
 * Turns left-button presses, drags and releases on the score canvas into note edits for the
 * selected track. LeftClick captures the mouse and checks for a note under the cursor. If there is
 * one, the part of the note that was pressed picks the action: near its start begins a timing
 * drag, near its end begins a gate-time drag, and the middle deletes it. For a drag it stores each
 * selected note's starting timing in editingNoteTimingClone by NID and sets ClickProcessed. While
 * dragging, OnCanvasMouseMove hands off to the base class to move or resize notes, and
 * computeWritingNote draws a preview of the note a press on empty space would write. LeftClickUp
 * commits the drag or inserts the note built by getClickedNote, then resets NoteEditing, the clone
 * map, the selection, the cursor and the capture for the next press.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Scorerol.ui.role.helper.lightUI;
using System.Windows;
using System.Windows.Input;
using Scorerol.service.generalStatus;
using Scorerol.common;
using Scorerol.dataStore;
using static Scorerol.dataStore.MusicDb;
using Scorerol.service.music;
using Scorerol.util;

namespace Scorerol.ui.role.helper
{
    /// <summary>
    /// 音符の書き込み・移動・音長変更・削除を行うヘルパー
    /// </summary>
    public class MainScoreWriter : EditableHelper
    {
        //音符を選択状態にできる範囲 - 横方向
        private const double MOUSE_CURSOR_CHANGE_AREA = 12;

        public MainScoreWriter(Canvas cnv)
            : base(cnv)
        {

        }
        /// <summary>
        /// クリックされた音符を返します。
        /// </summary>
        /// <returns></returns>
        private NOTERow getClickedNote()
        {
            // Builds, but does not insert, the note that a click at the current mouse position
            // would write; returns null when the position gives a negative key or timing or when
            // the note cannot be placed without conflict.
            Point currentMousePosition = Mouse.GetPosition(cnv);
            //調号
            int haro = PlayService.GetHarmoneyKey(base.ConvertXToTiming((int)currentMousePosition.X));
            //調号情報
            List<int> harolst = MusicalUtil.GetHarmoneyKeyNumbers(haro);

            // The row is read as a natural key first; key-signature accidentals and modifier keys
            // are applied below.
            int key = base.ConvertYToNoteNumber(ChromaticType.Natural, currentMousePosition.Y);
            int timing = base.ConvertXToTiming(currentMousePosition.X);

            if (key < 0 || timing < 0)
                return null;

            // Snaps the timing to the current grid; the snapped value becomes the note-on timing.
            int bunkatsu = applyGrid(timing);
            int chromatic = 0;
            //調号だったら半音上げる
            if (harolst.Contains(key))
            {
                // A positive key-signature value raises keys listed in harolst by one semitone,
                // otherwise they are lowered; chromatic tracks the same offset so the note's
                // ChromaticType matches its key.
                if (haro > 0)
                {
                    key++; chromatic++;
                }
                else
                {
                    key--; chromatic--;
                }
            }
            // Left Shift raises and Left Ctrl lowers by a semitone on top of the key signature;
            // holding both cancels out, and either one replaces the writing chromatic setting.
            bool isKeyDown = false;
            if (Keyboard.IsKeyDown(Key.LeftShift))
            {
                key++; chromatic++; isKeyDown = true;
            }
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                key--; chromatic--; isKeyDown = true;
            }
            if (!isKeyDown)
            {
                // With no modifier held, the current writing chromatic setting is added to both
                // key and chromatic.
                key += (int)GeneralStatusService.GetWritingChromatic();
                chromatic += (int)GeneralStatusService.GetWritingChromatic();
            }

            Mouse.GetPosition(cnv);

            int on = bunkatsu;
            // Minimum length is 576 divided by the writing note value, e.g. 4 gives 144; dotted
            // multiplies by 1.5 and truncates (216), and triplet then divides by 3 (72).
            int minLen = 576 / GeneralStatusService.GetWritingNote();
            int vel = GeneralStatusService.GetWritingVelocity();
            int trackNum = GeneralStatusService.GetSelectedTrackNumber();
            // The summed offset from key signature, modifiers and writing chromatic is cast
            // straight to ChromaticType.
            ChromaticType type = (ChromaticType)chromatic;
            int keyNumber = key;
            if (GeneralStatusService.GetIsPointed())
            {
                minLen = (int)((double)minLen * 1.5);
            }
            if (GeneralStatusService.GetIsTripet())
            {
                minLen /= 3;
            }
            NOTERow row = ChangeService.GetNewNoteForInsert(on, minLen, vel, trackNum, keyNumber, type);

            //音程競合を避ける
            ChangeService.AvoidConflict(new List<NOTERow> { row });
            // AvoidConflict adjusts the row in place; a negative note-on timing afterwards means
            // no conflict-free placement, so no note is returned.
            if (row.NOTE_ON_TIMING < 0)
            {
                //競合回避の結果音を挿入できない場合
                return null;
            }
            return row;
        }

        /// <summary>
        /// Adds a selected preview rectangle for the note getClickedNote would write, but only
        /// while the left button is held on the captured canvas in normal cursor mode and the press
        /// did not start an edit on an existing note.
        /// </summary>
        protected override void computeWritingNote()
        {
            //もう音を挿入済み
            if (ClickProcessed)
                return;

            // 左クリック状態でかつ、Selecterの状態になってなく、ClickProcessedがfalseならnoteを描く
            if (Mouse.LeftButton == MouseButtonState.Pressed &&
                GeneralStatusService.GetCursorMode() == CursorMode.None &&
                cnv.IsMouseOver &&
                cnv.IsMouseCaptured)

            {
                NOTERow row = this.getClickedNote();
                if (null == row)
                {
                    return;
                }
                // Height is one white-key row; width is clamped at zero in case the off timing
                // maps left of the on timing.
                double height = cnv.ActualHeight / WhiteKeyScope;
                double startX = ConvertTimingToX(row.NOTE_ON_TIMING);
                double endX = ConvertTimingToX(row.NOTE_OFF_TIMING);
                double width = Math.Max(0, endX - startX);
                double startY = ConvertNoteNumToY(row.KEY, (ChromaticType)row.CHROMATIC_TYPE, TopWhiteKey, BottomWhiteKey);

                NoteRectangle r = LightUIMaker.getNoteRect(startX, startY, width, height, true, row);
                r.IsSelected = true;

                WritingNoteList.Add(r);
            }
        }

        /// <summary>
        /// Ends the gesture: a timing or gate-time drag is committed as one change; otherwise, if
        /// the press did not hit a note, the note under the cursor is inserted and committed.
        /// </summary>
        public override void LeftClickUp(MouseButtonEventArgs e)
        {
            if (NoteEditMode.GateTimeChanging == NoteEditing || NoteEditMode.TimingChanging == NoteEditing)
            {
                ChangeService.Commit();
            }
            else
            {
                //音符を挿入します。
                if (!ClickProcessed && cnv.IsMouseCaptured)
                {
                    NOTERow row = this.getClickedNote();
                    if (null != row && cnv.IsMouseCaptured)
                    {
                        // Insertion is followed by a score refresh and a commit, so the new note
                        // is both drawn and recorded.
                        ChangeService.InsertNewNote(row);
                        Scorerol.ui.common.callBack.VisualCallBackManager.Invoke(Scorerol.ui.common.callBack.VisualCallBackManager.Keys.RefreshScore);
                        //注意
                        ChangeService.Commit();
                    }
                }
            }
            // This reset runs on every release, so the next LeftClick starts with no edit mode, an
            // empty timing map, no selection and ClickProcessed false.
            NoteEditing = NoteEditMode.None;
            editingNoteTimingClone.Clear();
            SelectService.UnselectAll();
            cnv.Cursor = Cursors.Arrow;
            base.refreshEditData();
            ClickProcessed = false;

            // Capture is released last because the insert branch above requires the canvas to
            // still hold the mouse.
            cnv.ReleaseMouseCapture();
        }

        /// <summary>
        /// Sets the cursor from the zone under the pointer, using the same zone split as LeftClick,
        /// then drives any active drag.
        /// </summary>
        public override void OnCanvasMouseMove(object sender, MouseEventArgs e)
        {
            Point currentMousePosition = Mouse.GetPosition(cnv);
            //カーソルの位置
            int timing = base.ConvertXToTiming(currentMousePosition.X);
            int key = base.ConvertYToNoteNumber(ChromaticType.Natural, currentMousePosition.Y);
            //そこに音符が存在するか？
            NOTERow hoverNote = DisplayService.GetNote(timing, GeneralStatusService.GetSelectedTrackNumber(), key);
            //mouselimesen->no hosei
            double MouseCursorChangeArea = MOUSE_CURSOR_CHANGE_AREA * GeneralStatusService.GetTimingScope() / cnv.ActualWidth;
            //あった
            if (hoverNote != null)
            {
                // The 12-pixel edge width is converted to timing units, and each edge zone is that
                // width but at most a third of the note. E.g. with 24 units and a note from 0 to
                // 480, the left zone ends at 24 and the right starts at 456; for a note from 0 to
                // 30 they become 10 and 20.
                double leftEdgeEnd = Math.Min(hoverNote.NOTE_ON_TIMING + MouseCursorChangeArea, hoverNote.NOTE_ON_TIMING + (hoverNote.NOTE_OFF_TIMING - hoverNote.NOTE_ON_TIMING) / 3);
                double rightEdgeStart = Math.Max(hoverNote.NOTE_OFF_TIMING - MouseCursorChangeArea, hoverNote.NOTE_ON_TIMING + (hoverNote.NOTE_OFF_TIMING - hoverNote.NOTE_ON_TIMING) * 2 / 3);
                //←→
                if (timing < leftEdgeEnd)
                {
                    cnv.Cursor = Cursors.SizeWE;
                }// ↑
                else if (timing < rightEdgeStart)
                {
                    // The middle zone is where a press deletes the note.
                    cnv.Cursor = Cursors.UpArrow;
                }// ←→
                else
                {
                    cnv.Cursor = Cursors.SizeWE;
                }
            }//なかった
            else
            {
                cnv.Cursor = Cursors.Arrow;
            }
            //音長引き伸ばし中
            if (NoteEditMode.GateTimeChanging == NoteEditing)
            {
                //音長を変更する。
                base.ChangeGateTimes();
                return;
            }
            //音符移動中
            if (NoteEditMode.TimingChanging == NoteEditing)
            {
                //音の移動させる。
                base.MoveNotes();
                return;
            }

        }

        /// <summary>
        /// Picks the action for a press from where it falls on the note under the cursor; a press
        /// on empty space only clears the selection, leaving insertion to LeftClickUp.
        /// </summary>
        public override void LeftClick(MouseButtonEventArgs e)
        {
            // Capture keeps moves reporting during a drag, and LeftClickUp and computeWritingNote
            // both require IsMouseCaptured before writing a note.
            cnv.CaptureMouse();
            Point currentMousePosition = Mouse.GetPosition(cnv);
            //カーソルの位置
            int timing = base.ConvertXToTiming(currentMousePosition.X);
            int key = base.ConvertYToNoteNumber(ChromaticType.Natural, currentMousePosition.Y);

            //マウスの下に音符はあった？
            NOTERow hoverNote = DisplayService.GetNote(timing, GeneralStatusService.GetSelectedTrackNumber(), key);
            //mouselimesen->no hosei
            double MouseCursorChangeArea = MOUSE_CURSOR_CHANGE_AREA * GeneralStatusService.GetTimingScope() / cnv.ActualWidth;

            if (hoverNote != null)
            {
                // Pressing an unselected note replaces the selection with it; pressing an already
                // selected note keeps the whole selection, so a drag then applies to every
                // selected note.
                if (!hoverNote.IS_SELECTED)
                {
                    GeneralStatusService.ResetSelect();
                    hoverNote.IS_SELECTED = true;
                }
                double leftEdgeEnd = Math.Min(hoverNote.NOTE_ON_TIMING + MouseCursorChangeArea, hoverNote.NOTE_ON_TIMING + (hoverNote.NOTE_OFF_TIMING - hoverNote.NOTE_ON_TIMING) / 3);
                double rightEdgeStart = Math.Max(hoverNote.NOTE_OFF_TIMING - MouseCursorChangeArea, hoverNote.NOTE_ON_TIMING + (hoverNote.NOTE_OFF_TIMING - hoverNote.NOTE_ON_TIMING) * 2 / 3);


                // 左端移動ならば・・・
                if (timing < leftEdgeEnd)
                {
                    NoteEditing = NoteEditMode.TimingChanging;
                    //選択中の音符行を丸ごと取得
                    EditStartTiming = base.ConvertXToTiming(Mouse.GetPosition(cnv).X);
                    List<NOTERow> noteRowList = SelectService.GetSelectedNote();
                    foreach (NOTERow noteRow in noteRowList)
                    {
                        // Records each selected note's note-on timing before the move, keyed by
                        // NID, alongside EditStartTiming; LeftClickUp clears these entries.
                        editingNoteTimingClone.Add(noteRow.NID, noteRow.NOTE_ON_TIMING);
                    }
                }// 音符消去ならば
                else if (timing < rightEdgeStart)
                {
                    //音符を削除します。
                    ChangeService.DeleteNotes(new List<NOTERow> { hoverNote });
                    //注意
                    ChangeService.Commit();
                }// 音長変更
                else
                {
                    NoteEditing = NoteEditMode.GateTimeChanging;
                    //選択中の音符行を丸ごと取得
                    EditStartTiming = base.ConvertXToTiming(Mouse.GetPosition(cnv).X);
                    List<NOTERow> noteRowList = SelectService.GetSelectedNote();
                    foreach (NOTERow noteRow in noteRowList)
                    {
                        // For a gate-time drag the note-off timings are recorded instead.
                        editingNoteTimingClone.Add(noteRow.NID, noteRow.NOTE_OFF_TIMING);
                    }

                }
                // Set for every press on a note, including a delete, so neither the preview nor
                // the insert on release happens for this gesture.
                ClickProcessed = true;
            }
            else
            {
                // Pressing empty space clears the selection; ClickProcessed stays false, so the
                // release inserts a note.
                GeneralStatusService.ResetSelect();
            }
            // The score and the horizontal scroll are refreshed after every press, whichever
            // branch ran.
            base.LeftClick(e);
            Scorerol.ui.common.callBack.VisualCallBackManager.Invoke(Scorerol.ui.common.callBack.VisualCallBackManager.Keys.RefreshScore);
            Scorerol.ui.common.callBack.VisualCallBackManager.Invoke(Scorerol.ui.common.callBack.VisualCallBackManager.Keys.RefreshHScroll);
        }



    }
}
