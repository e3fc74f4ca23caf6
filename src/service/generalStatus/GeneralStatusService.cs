/*
 * Holds the editor's shared UI and editing state as static accessors over StaticStore.AppModel, so
 * every caller reads and writes the same fields. Several setters follow the write with
 * VisualCallBackManager.Invoke so the matching view (score, track type, edit mode, language)
 * redraws from the new value. Horizontal zoom is stored both as a step count and as a derived
 * timing width, and the visible timing window is TimingLeft plus that width. Selection is kept as
 * a stored range in SelectionData and is only turned into selected notes or effects when
 * ComputeSelection hands it to SelectService.
 */
using Scorerol.dataStore;
using Scorerol.dataStore.settingDto;
using Scorerol.common;
using Scorerol.ui.common.callBack;
using Scorerol.io.music;
using System.Collections.Generic;
using System.Linq;
using Scorerol.io.file;

namespace Scorerol.service.generalStatus
{
    public static class GeneralStatusService
    {
        /// <summary>
        /// Each setter stores the reference it is given, so a list passed in is shared with
        /// AppModel rather than copied.
        /// </summary>
        public static List<MIDIEventCatalog> GetEventCatalog() { return StaticStore.AppModel.EventCatalog; }
        public static void SetEventCatalog(List<MIDIEventCatalog> value) { StaticStore.AppModel.EventCatalog = value; }
        public static List<SysExCatalog> GetSysExCatalog() { return StaticStore.AppModel.SysExCatalog; }
        public static void SetSysExCatalog(List<SysExCatalog> value) { StaticStore.AppModel.SysExCatalog = value; }
        public static List<MIDIPortCatalog> GetPortCatalog() { return StaticStore.AppModel.PortList; }
        public static void SetPortCatalog(List<MIDIPortCatalog> value) { StaticStore.AppModel.PortList = value; }
        public static ColorSetting GetColorSetting() { return StaticStore.AppModel.ColorSetting; }
        public static void SetColorSetting(ColorSetting value) { StaticStore.AppModel.ColorSetting = value; }

        /// <summary>
        /// Looks up the instrument on the given port whose program number, MSB, LSB and name all
        /// match exactly; any single mismatch excludes it.
        /// </summary>
        public static InstrumentCatalog GetInst(int portNum, int msb, int lsb, int programNum,string instName)
        {

            var inst = (from x in MIDIFacade.GetPortInfo()[portNum].Instruments
                        where x.ProgramNumber == programNum && x.MSB == msb && x.LSB == lsb
                            && x.Name == instName
                        select x);
            
            // Returns null when nothing matches; otherwise the first match in the port's
            // instrument order.
            return inst.Count() == 0 ? null : inst.First();

        }
        /// <summary>
        /// Maps a port name to its index in PortList.
        /// </summary>
        public static byte GetPortNumber(string portName)
        {
            int rtn = 0;
            // The loop does not stop at a match, so with duplicate names the last matching index
            // wins.
            for(int i = 0; i < StaticStore.AppModel.PortList.Count; i++)
            {
                if (StaticStore.AppModel.PortList[i].Name == portName)
                {
                    rtn = i;
                }
            }
            // An unknown name returns 0, the same as the first port, so callers cannot tell "not
            // found" from "port 0"; the byte cast also wraps indexes above 255 (256 becomes 0).
            return (byte)rtn;
        }
  

        public static List<int> GetVisibleList() { return StaticStore.AppModel.VisibleList; }
        public static void SetVisibleList(List<int> value) { StaticStore.AppModel.VisibleList = value; }

        public static List<int> GetMuteList() { return StaticStore.AppModel.MuteList; }
        public static void SetMuteList(List<int> value) { StaticStore.AppModel.MuteList = value; }

        #region Grid
        public static bool GetUseGrid() { return StaticStore.AppModel.UseGrid; }
        public static void SetUseGrid(bool value) { StaticStore.AppModel.UseGrid = value; }

        public static int GetGridLineScape() { return StaticStore.AppModel.GridLineScape; }
        public static void SetGridLineScape(int value) { StaticStore.AppModel.GridLineScape = value; }
        #endregion

        public static int GetSelectedTrackNumber() { return StaticStore.AppModel.SelectedTrackNumber; }
        /// <summary>
        /// Raises RefreshTrackType only after the new track number is stored, so listeners read the
        /// updated value.
        /// </summary>
        public static void SetSelectedTrackNumber(int value) { StaticStore.AppModel.SelectedTrackNumber = value; VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshTrackType); }

        public static CursorMode GetCursorMode() { return StaticStore.AppModel.CursorMode; }
        public static void SetCursorMode(CursorMode value) { StaticStore.AppModel.CursorMode = value; }

        public static bool GetIsEditing() { return StaticStore.AppModel.IsEditing; }
        public static void SetIsEditing(bool value) { StaticStore.AppModel.IsEditing = value; VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshEditMode); }

        public static int GetWindowWidth() { return StaticStore.AppModel.WindowWidth; }
        public static void SetWindowWidth(int value) { StaticStore.AppModel.WindowWidth = value; }

        public static int GetWindowHeight() { return StaticStore.AppModel.WindowHeight; }
        public static void SetWindowHeight(int value) { StaticStore.AppModel.WindowHeight = value; }

        public static int GetWindowTop() { return StaticStore.AppModel.WindowTop; }
        public static void SetWindowTop(int value) { StaticStore.AppModel.WindowTop = value; }

        public static int GetWindowLeft() { return StaticStore.AppModel.WindowLeft; }
        public static void SetWindowLeft(int value) { StaticStore.AppModel.WindowLeft = value; }

        public static string GetLanguage() { return StaticStore.AppModel.Language; }
        /// <summary>
        /// TextLoader is refreshed before RefreshLanguage fires, so handlers of that callback run
        /// after the loader has been given the new language.
        /// </summary>
        public static void SetLanguage(string value) { StaticStore.AppModel.Language = value; TextLoader.Refresh(value); VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshLanguage); }

        public static int GetHorizontalScale() { return StaticStore.AppModel.HorizontalScale; }
        /// <summary>
        /// Converts a zoom step count into the timing width shown on screen and then redraws the
        /// score.
        /// </summary>
        public static void SetHorizontalScale(int value)
        {
            StaticStore.AppModel.HorizontalScale = value;
            // Width restarts from 5760 on every call, so the result depends only on value, not on
            // the previous scale.
            StaticStore.AppModel.TimingScope = 5760d;
            for (int i = 0; i < value; i++)
            {
                // Each step shrinks the width to 80%: value 2 gives 5760 × 0.8 × 0.8 = 3686.4;
                // zero or a negative value leaves 5760.
                StaticStore.AppModel.TimingScope *= 800d / 1000;                
            }

            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);

        }

        public static double GetTimingScope() { return StaticStore.AppModel.TimingScope; }
        /// <summary>
        /// Sets the width directly without touching HorizontalScale, so the two can stop matching
        /// until SetHorizontalScale is called again.
        /// </summary>
        public static void setTimingScope(double value) { StaticStore.AppModel.TimingScope = value; VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore); }

        public static double GetTimingLeft() { return StaticStore.AppModel.TimingLeft; }
        /// <summary>
        /// Clamps the left edge so it never goes below -576: -1000 is stored as -576, while -576 or
        /// anything higher is kept.
        /// </summary>
        public static void SetTimingLeft(double value) { if (value < -576) { StaticStore.AppModel.TimingLeft = -576; } else { StaticStore.AppModel.TimingLeft = value; } VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore); }

        /// <summary>
        /// Right edge is derived, not stored: TimingLeft 0 with TimingScope 5760 gives 5760.
        /// </summary>
        public static double GetTimingRight() { return StaticStore.AppModel.TimingLeft + StaticStore.AppModel.TimingScope; }
  
        public static MIDIEventCatalog GetSelectedEffect() { return StaticStore.AppModel.SelectedEffect; }
        public static void SetSelectedEffect(MIDIEventCatalog value) { StaticStore.AppModel.SelectedEffect = value; VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore); }

        public static int GetWritingNote() { return StaticStore.AppModel.WritingNote; }
        public static void SetWritingNote(int value) { StaticStore.AppModel.WritingNote = value; }

        public static int GetWritingVelocity() { return StaticStore.AppModel.WritingVelocity; }
        public static void SetWritingVelocity(int value) { StaticStore.AppModel.WritingVelocity = value; }

        public static ChromaticType GetWritingChromatic() { return StaticStore.AppModel.WritingChromatic; }
        public static void SetWritingChromatic(ChromaticType value) { StaticStore.AppModel.WritingChromatic = value; }

        public static bool GetIsTripet() { return StaticStore.AppModel.IsTripet; }
        public static void SetIsTripet(bool value) { StaticStore.AppModel.IsTripet = value; }

        public static bool GetIsPointed() { return StaticStore.AppModel.IsPointed; }
        public static void SetIsPointed(bool value) { StaticStore.AppModel.IsPointed = value; }

        public static int GetChangingMeter() { return StaticStore.AppModel.ChangingMeter; }
        public static void SetChangingMeter(int value) { StaticStore.AppModel.ChangingMeter = value; }

        public static int GetChangingNote() { return StaticStore.AppModel.ChangingNote; }
        public static void SetChangingNote(int value) { StaticStore.AppModel.ChangingNote = value; }

        public static int GetChangingHarmoneyKey() { return StaticStore.AppModel.ChangingHarmoneyKey; }
        public static void SetChangingHarmoneyKey(int value) { StaticStore.AppModel.ChangingHarmoneyKey = value; }

        public static int GetCopyStartTiming() { return StaticStore.AppModel.CopyStartTiming; }
        public static void SetCopyStartTiming(int value) { StaticStore.AppModel.CopyStartTiming = value; }

        public static int GetCopyEndTiming() { return StaticStore.AppModel.CopyEndTiming; }
        public static void SetCopyEndTiming(int value) { StaticStore.AppModel.CopyEndTiming = value; }

        public static bool GetCopyedRestlictToSelectedTr() { return StaticStore.AppModel.CopyedRestlictToSelectedTr; }
        public static void SetCopyedRestlictToSelectedTr(bool value) { StaticStore.AppModel.CopyedRestlictToSelectedTr = value; }

        public static bool GetCopySingleEffect() { return StaticStore.AppModel.CopySingleEffect; }
        public static void SetCopySingleEffect(bool value) { StaticStore.AppModel.CopySingleEffect = value; }

        public static SelectRange GetSelectionData() { return StaticStore.AppModel.SelectionData; }
        public static void SetSelectionData(SelectRange value) { StaticStore.AppModel.SelectionData = value; }

        /// <summary>
        /// Rebuilds the actual selection from the stored range and redraws the score.
        /// </summary>
        public static void ComputeSelection()
        {
            // Uses the sorted copy of the range, so start and end come out ordered even if the
            // drag went backwards.
            var sdata = StaticStore.AppModel.SelectionData.GetSortedSelectRange();

            // Clears any earlier selection first, so the result reflects only the current range.
            SelectService.UnselectAll();
            // A zero-width timing range selects nothing but still reaches the redraw below.
            if (sdata.StartTiming != sdata.EndTiming)
            {
                if (sdata.IsScoreSelected)
                {
                    SelectService.SelectNote(sdata.StartTiming, sdata.EndTiming,
                        sdata.NoteStartNumber, sdata.NoteEndNumber, sdata.RestrictToSelectedTr, StaticStore.AppModel.SelectedTrackNumber);
                }

                // Notes and effects can both be selected in one call when both flags are set.
                if (sdata.IsEffectSelected)
                {
                    // The effect percentages are scaled to the value range of the current effect;
                    // the starting 127 is always overwritten by one of the branches.
                    int limit = 127;
                    // Control number -3 uses a range of 0–300; other effects use 0–16383 with high
                    // precision, else 0–127.
                    if (StaticStore.AppModel.SelectedEffect.ControlNumber == -3)
                    {
                        limit = 300;
                    }
                    else
                    {
                        limit = StaticStore.AppModel.SelectedEffect.UseHighPrecision ? 0x3FFF : 0x7F;

                    }
                    // Percent values become raw values: 50% with a limit of 127 gives 50 × 127 /
                    // 100 = 63 after truncation. The scale flag is read from the stored
                    // SelectionData, not the sorted copy.
                    SelectService.SelectEffect(sdata.StartTiming, sdata.EndTiming,
                        (int)(sdata.EffectStartPercentValue * limit / 100),
                        (int)(sdata.EffectEndPercentValue * limit / 100), sdata.RestrictToSelectedTr,
                        StaticStore.AppModel.SelectedTrackNumber,
                        StaticStore.AppModel.SelectedEffect.ControlNumber,
                        StaticStore.AppModel.SelectionData.IsScaleSelected);
                }

            }

            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
        }

        /// <summary>
        /// Clears the three selection-type flags and all selected items, but keeps the stored
        /// timing range and does not trigger a redraw.
        /// </summary>
        public static void ResetSelect()
        {

            StaticStore.AppModel.SelectionData.IsEffectSelected = false;
            StaticStore.AppModel.SelectionData.IsScaleSelected = false;
            StaticStore.AppModel.SelectionData.IsScoreSelected = false;
            SelectService.UnselectAll();
        }
        public static string GetOpendFilePath()
        {
            return StaticStore.AppModel.OpendFilePath;
        }
        public static void SetOpendFilePath(string path)
        {
            StaticStore.AppModel.OpendFilePath = path;
        }
    }

}
