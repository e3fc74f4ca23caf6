using System.Linq;
using System.Windows.Input;
using Scorerol.dataStore;
using Scorerol.dataStore.settingDto;
using Scorerol.service.generalStatus;
using Scorerol.service.music;
using Xunit;

namespace Scorerol.Tests
{
    /// <summary>
    /// Jobs 7, 8, 9 and 11: selecting a range, copy and paste, deleting the selection and moving
    /// it by an octave.
    /// </summary>
    public class SelectionTests : TestApp
    {
        private static string selectedNotes()
        {
            return string.Join(", ", SelectService.GetSelectedNote().Select(n => n.TRACK_NUMBER + "@" + n.NOTE_ON_TIMING + ":" + n.KEY));
        }

        private static string allNotes()
        {
            return string.Join(", ", StaticStore.DbInstance.NOTE.OrderBy(n => n.NOTE_ON_TIMING).ThenBy(n => n.TRACK_NUMBER).Select(n => n.TRACK_NUMBER + "@" + n.NOTE_ON_TIMING + ":" + n.KEY));
        }

        /// <summary>
        /// A click on the bar ruler and a drag to end: the whole time column on every track.
        /// </summary>
        private static void selectColumn(int start, int end, bool toSelectedTrack)
        {
            GeneralStatusService.SetSelectionData(new SelectRange()
            {
                IsScaleSelected = true, IsScoreSelected = true, IsEffectSelected = true,
                StartTiming = start, EndTiming = end, NoteStartNumber = 0, NoteEndNumber = 127,
                EffectStartPercentValue = 0, EffectEndPercentValue = 100, RestrictToSelectedTr = toSelectedTrack
            });
            GeneralStatusService.ComputeSelection();
        }

        /// <summary>
        /// As MainWindow's Copy and Paste commands.
        /// </summary>
        private static void copyAndPasteAt(int position, bool toSelectedTrack)
        {
            SelectRange selection = GeneralStatusService.GetSelectionData().GetSortedSelectRange();
            GeneralStatusService.SetCopyStartTiming(selection.StartTiming);
            GeneralStatusService.SetCopyEndTiming(selection.EndTiming);
            GeneralStatusService.SetCopyedRestlictToSelectedTr(toSelectedTrack);
            GeneralStatusService.SetCopySingleEffect(!selection.IsScaleSelected);
            SelectService.Copy();
            ChangeService.Paste(SelectService.GetCopyedNotes(), SelectService.GetCopyedEffects(), selection.StartTiming, selection.EndTiming,
                position, toSelectedTrack, GeneralStatusService.GetSelectedTrackNumber(), GeneralStatusService.GetCopySingleEffect());
            ChangeService.Commit();
        }

        [Fact]
        public void DraggedRangeSelectsTheNotesAndEffectsInside()
        {
            AddNote(0, 0, 144, 60);
            AddNote(0, 144, 288, 72);
            AddNote(1, 0, 144, 60);
            AddNote(0, 250, 400, 58);
            AddNote(0, 300, 400, 60);
            ChangeService.ChangeEffect(0, 100, 64, 0, 11);
            ChangeService.ChangeEffect(100, 200, 120, 0, 11);
            ChangeService.ChangeEffect(0, 150, 30, 1, 11);
            ChangeService.ChangeEffect(0, 120, 10, 0, 7);
            GeneralStatusService.SetSelectedEffect(GeneralStatusService.GetEventCatalog()[1]);

            // Dragged right to left and top to bottom, on the selected track only.
            GeneralStatusService.SetSelectionData(new SelectRange()
            {
                IsScoreSelected = true, StartTiming = 300, EndTiming = 0, NoteStartNumber = 70, NoteEndNumber = 55, RestrictToSelectedTr = true
            });
            GeneralStatusService.ComputeSelection();
            Assert.Equal("0@0:60, 0@250:58", selectedNotes());

            // In the lane: 0 to 60 percent of 127 on the selected controller.
            GeneralStatusService.SetSelectionData(new SelectRange()
            {
                IsEffectSelected = true, StartTiming = 0, EndTiming = 300, EffectStartPercentValue = 60, EffectEndPercentValue = 0, RestrictToSelectedTr = true
            });
            GeneralStatusService.ComputeSelection();
            Assert.Empty(SelectService.GetSelectedNote());
            Assert.Equal(new[] { "0:100:64" }, SelectService.getSelectedEffect().Select(e => e.TRACK_NUMBER + ":" + e.TIMING + ":" + e.VALUE));
            // Without the track restriction: that controller on every track, and no other.
            GeneralStatusService.GetSelectionData().RestrictToSelectedTr = false;
            GeneralStatusService.ComputeSelection();
            Assert.Equal(new[] { "0:100:64", "1:150:30" }, SelectService.getSelectedEffect().Select(e => e.TRACK_NUMBER + ":" + e.TIMING + ":" + e.VALUE).OrderBy(e => e));

            // The ruler selects every kind of effect of the track; a zero-width range selects nothing.
            selectColumn(0, 300, true);
            Assert.Equal(new[] { 100, 120, 200 }, SelectService.getSelectedEffect().Select(e => e.TIMING).OrderBy(t => t));
            selectColumn(144, 144, false);
            Assert.Empty(SelectService.GetSelectedNote());
        }

        [Fact]
        public void CopiedSelectionPastesToTheSelectedTrackOrToItsOwnTracks()
        {
            AddNote(0, 0, 144, 60);
            AddNote(2, 144, 288, 64);
            ChangeService.ChangeEffect(0, 100, 64, 0, 11);
            ChangeService.ChangeEffect(1000, 1300, 5, 5, 11);
            ChangeService.Commit();
            selectColumn(0, 576, false);

            GeneralStatusService.SetSelectedTrackNumber(5);
            copyAndPasteAt(1152, true);
            Assert.Equal("0@0:60, 2@144:64, 5@1152:60, 5@1296:64", allNotes());
            // The copied controller replaces the one that was in the pasted range.
            Assert.Equal(new[] { "5:1252:64" }, StaticStore.DbInstance.EFFECT.Where(e => e.TRACK_NUMBER == 5).Select(e => e.TRACK_NUMBER + ":" + e.TIMING + ":" + e.VALUE));

            selectColumn(0, 576, false);
            copyAndPasteAt(576, false);
            Assert.Equal("0@0:60, 2@144:64, 0@576:60, 2@720:64, 5@1152:60, 5@1296:64", allNotes());
            Assert.Contains("0:676:64", StaticStore.DbInstance.EFFECT.Select(e => e.TRACK_NUMBER + ":" + e.TIMING + ":" + e.VALUE));
        }

        [Fact]
        public void PasteSkipsNotesBeforeTheStartOrOnOtherNotes()
        {
            AddNote(0, 0, 144, 60);
            AddNote(0, 144, 288, 62);
            ChangeService.ChangeEffect(0, 0, 30, 0, 11);
            ChangeService.Commit();
            selectColumn(0, 576, false);

            // Pasted 144 ticks earlier: the first note would start before 0, the second lands on
            // nothing of its pitch; the effect may go back to the lead-in bar.
            copyAndPasteAt(-144, false);
            Assert.Equal("0@0:60, 0@0:62, 0@144:62", allNotes());
            Assert.Contains(-144, StaticStore.DbInstance.EFFECT.Select(e => e.TIMING));
            // Pasted onto itself, every note conflicts and none is added.
            selectColumn(0, 576, false);
            copyAndPasteAt(0, false);
            Assert.Equal(3, StaticStore.DbInstance.NOTE.Rows.Count);
            // With no track selected, a paste to the selected track does nothing.
            GeneralStatusService.SetSelectedTrackNumber(-1);
            selectColumn(0, 576, true);
            copyAndPasteAt(1152, true);
            Assert.Equal(3, StaticStore.DbInstance.NOTE.Rows.Count);
        }

        [Fact]
        public void DeleteKeyRemovesTheSelectedNotesAndEffects()
        {
            AddNote(0, 0, 144, 60);
            AddNote(0, 600, 744, 60);
            ChangeService.ChangeEffect(0, 100, 64, 0, 11);
            ChangeService.Commit();
            selectColumn(0, 576, false);

            Press(Key.Delete);

            Assert.Equal("0@600:60", allNotes());
            Assert.Empty(StaticStore.DbInstance.EFFECT);
            HistoryService.Undo();
            Assert.Equal(2, StaticStore.DbInstance.NOTE.Rows.Count);
        }

        [Fact]
        public void OctaveUpAndDownMoveTheSelectedNotesAndDropThoseOutOfRange()
        {
            AddNote(0, 0, 144, 60);
            AddNote(0, 144, 288, 120);
            AddNote(0, 600, 744, 60);
            selectColumn(0, 576, false);

            // As RibbonBar's octave buttons.
            ChangeService.ChangeKey(12, SelectService.GetSelectedNote());
            ChangeService.Commit();
            GeneralStatusService.ComputeSelection();
            Assert.Equal("0@0:72, 0@600:60", allNotes());

            ChangeService.ChangeKey(-12, SelectService.GetSelectedNote());
            ChangeService.Commit();
            Assert.Equal("0@0:60, 0@600:60", allNotes());
        }
    }
}
