/*
 * Holds the editor's shared, mutable state as public fields: window geometry, view position and
 * zoom, track visibility and mute lists, the parameters used when writing new notes, the current
 * selection and copy ranges, and catalogs of events, SysEx messages and ports.
 */
using System.Collections.Generic;
using Scorerol.common;
using Scorerol.dataStore.settingDto;

namespace Scorerol.dataStore
{
    public class GeneralStatus
    {
        public List<MIDIEventCatalog> EventCatalog;
        public ColorSetting ColorSetting;
        public int SelectedTrackNumber;
        public CursorMode CursorMode;
        public bool IsEditing;
        /// <summary>
        /// Window position and size default to zero.
        /// </summary>
        public int WindowWidth = 0;
        public int WindowHeight = 0;
        public int WindowTop = 0;
        public int WindowLeft = 0;
        public string Language;

        public int HorizontalScale;

        public double TimingScope;

        /// <summary>
        /// Unlike EventCatalog, these lists start empty rather than null, so callers can add to
        /// them without a null check.
        /// </summary>
        public List<SysExCatalog> SysExCatalog = new List<SysExCatalog>();
        public List<MIDIPortCatalog> PortList = new List<MIDIPortCatalog>();
        public List<int> VisibleList = new List<int>();
        public List<int> MuteList = new List<int>();


        public bool UseGrid = true;

        public int GridLineScape = 16;

        /// <summary>
        /// Starts at -576 (-192*3), so the view's left edge initially lies before timing zero.
        /// </summary>
        public double TimingLeft = -192*3;

        public int WritingNote = 4;
        public int WritingVelocity = 100;
        public MIDIEventCatalog SelectedEffect;

        public ChromaticType WritingChromatic;
        public bool IsTripet = false;
        public bool IsPointed = false;

        public SelectRange SelectionData = new SelectRange();

        public int ChangingMeter;
        public int ChangingNote;
        public int ChangingHarmoneyKey;

        public int CopyStartTiming;
        public int CopyEndTiming;

        public bool CopyedRestlictToSelectedTr;
        public bool CopySingleEffect;

        /// <summary>
        /// MusicDBをファイルから直接開いている場合は、ファイルの場所。
        /// 空文字列の場合は、開いていない。
        /// </summary>
        public string OpendFilePath;
    }
}
