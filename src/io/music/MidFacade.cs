/*
 * Drives MIDI output ports through static state, and converts canvas positions to notes and ticks
 * for a piano-roll canvas. RefreshPortList fills portList from the system's output ports.
 * OpenAllPort must run after it, because it opens one handle per listed port so that a port number
 * indexes both lists alike. The send methods build raw MIDI messages and write them to
 * _handles[port]. RefreshAll resets every port, replays stored SysEx rows and restores each
 * track's instrument and initial controllers. HelperBase keeps a clamped vertical key window and
 * maps between canvas coordinates and note numbers or timing.
 */
using System.Collections.Generic;
using Scorerol.dataStore;
using Scorerol.io.music.midi.api;
using Scorerol.service.generalStatus;
using Scorerol.service.music;
using Scorerol.util.converter.scrlToMIDI;
using Scorerol.dataStore.settingDto;
using Scorerol.io.file;
using Scorerol.common;

namespace Scorerol.io.music
{
    /// <summary>
    /// MIDIデバイスとの衣繕いをする仕事に徹している。
    /// 設定ファイルはロードするが、他の処理はしない。
    /// </summary>
    public class MIDIFacade
    {

        /// <summary>
        /// Open output handles, indexed by port number. OpenAllPort fills them in the same order as
        /// portList, and they are emptied only at the next OpenAllPort.
        /// </summary>
        private static List<MidiOutPortHandle> _handles = new List<MidiOutPortHandle>();
        /// <summary>
        /// Port descriptions rebuilt by RefreshPortList; GetPortInfo hands out this same list.
        /// </summary>
        private static List<MIDIPortCatalog> portList = new List<MIDIPortCatalog>();
        public static void RefreshPortList()
        {

            portList.Clear();
            // Enumerates ports 0 to count-1. The index becomes the port number later passed to
            // MidiOutPortHandle and to the send methods.
            for (int i = MidiOutPortHandle.GetPortCount(), j = 0; j < i; j++)
            {
                MIDIPortCatalog dto = new MIDIPortCatalog();
                MidiOutCapsA r = MidiOutPortHandle.GetPortInformation(j);

                // Stored as a byte, so port indices above 255 wrap around.
                dto.Number = (byte)j;
                // The split pieces of the device name are joined back into Name. Name starts null
                // and concatenation treats null as empty, so if no pieces are left, Name stays
                // null when it is handed to ReadInstrumentList.
                string[] temp = r.szPname.Split(new[] { "" }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string s in temp)
                {
                    dto.Name += s;
                }
                dto.Instruments = SettingLoader.ReadInstrumentList(dto.Name);


                portList.Add(dto);


            }
        }






        public static List<MIDIPortCatalog> GetPortInfo()
        {
            // Returns the live list, so callers see later refreshes and can change its contents.
            return portList;
        }

        /// <summary>
        /// リセットを仕掛けるメソッド。
        /// </summary>
        public static void RefreshAll()
        {
            // The reset message goes to every handle first, so the SysEx rows and track settings
            // that follow are not cleared by it.
            for (int i = 0; i < _handles.Count; i++)
            {
                _handles[i].Send(new byte[] { 0xF0, 0x7E, 0x7F, 0x09, 0x01, 0xF7 });

            }

            List<MusicDb.SYSEXRow> sysExes = PlayService.GetAllSysEx();
            foreach (MusicDb.SYSEXRow row in sysExes)
            {
                // TRACK_NUMBER is reduced by one before lookup, so a row for track 1 reads
                // GetTrack(0). The track's port name is then resolved to the port number used to
                // index _handles.
                string portName = MusicServiceBase.GetTrack(row.TRACK_NUMBER - 1).PORT_NAME;

                byte portNumber = GeneralStatusService.GetPortNumber(portName);
                SendSysEx(portNumber, row.CMD_STR);
            }

            List<MusicDb.TRACKRow> tracks = MusicServiceBase.GetAllTracks();
            foreach (MusicDb.TRACKRow track in tracks)
            {
                // The instrument is set before the controllers. Controller numbers 10, 7, 93 and
                // 91 carry the track's initial pan, volume, chorus and reverb.
                byte p = (GeneralStatusService.GetPortNumber(track.PORT_NAME));
                ChangeInstrument(p
                    , (byte)(track.CH), track.INST_MSB
                    , track.INST_LSB, track.INST_PROGRAM_NUMBER);
                SendShortControl(p, (byte)(track.CH)
                    , 10, track.INIT_PAN);
                SendShortControl(p, (byte)(track.CH)
                    , 7, track.INIT_VOLUME);
                SendShortControl(p, (byte)(track.CH)
                    , 93, track.INIT_CHORUS);
                SendShortControl(p, (byte)(track.CH)
                    , 91, track.INIT_REVERB);
            }
        }

        /// <summary>
        /// 再生によって発された音を消すためのメソッド。
        /// </summary>
        public static void StopAll()
        {

            // Silencing relies on the reset in RefreshAll, which also re-sends each track's
            // initial instrument and controller settings.
            RefreshAll();
        }

        /// <summary>
        /// ポートを開くメソッド
        /// </summary>
        public static void OpenAllPort()
        {
            // Empties handles left from a previous call so that index i again matches port i.
            _handles.RemoveRange(0, _handles.Count);
            for (int i = 0; i < portList.Count; i++)
            {
                _handles.Add(new MidiOutPortHandle(i));
                // Each newly opened port gets the same reset SysEx that RefreshAll sends.
                _handles[i].Send(new byte[] { 0xF0, 0x7E, 0x7F, 0x09, 0x01, 0xF7 });

            }
        }

        /// <summary>
        /// IOポートを閉じるメソッド。開いたポートは閉じなければ締め出しを食らう可能性がある
        /// </summary>
        public static void CloseAllPort()
        {
            // Handles stay in _handles after closing; the list is only emptied by the next
            // OpenAllPort.
            foreach (MidiOutPortHandle h in _handles)
            {
                h.Close();
            }
        }

        /// <summary>
        /// 鍵盤を押す音を出す
        /// </summary>
        /// <param name="port"></param>
        /// <param name="ch"></param>
        /// <param name="noteNum"></param>
        /// <param name="velocity"></param>
        public static void SoundSingleNote(int port, int ch, byte noteNum, byte velocity)
        {
            // The note-on status is 0x90 plus the channel, so ch must be 0 to 15; for example, ch
            // 16 gives 0xA0, which is a different message type. port indexes _handles and must be
            // an opened port.
            _handles[port].Send(new byte[] { (byte)(0x90 + ch), noteNum, velocity });
        }

        /// <summary>
        /// 鍵盤を離す
        /// </summary>
        /// <param name="port"></param>
        /// <param name="ch"></param>
        /// <param name="noteNum"></param>
        /// <param name="veloCity"></param>
        public static void StopSingleNote(int port, int ch, byte noteNum, byte veloCity)
        {
            // The note-off status is 0x80 plus the channel; the velocity byte is sent as given.
            _handles[port].Send(new byte[] { (byte)(0x80 + ch), noteNum, veloCity });
        }

        /// <summary>
        /// 楽器を変更する
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="msb"></param>
        /// <param name="lsb"></param>
        /// <param name="programNumber"></param>
        public static void ChangeInstrument(byte port, byte ch, int msb, int lsb, int programNumber)
        {
            // Bank select MSB (controller 0x00) and LSB (controller 0x20) are sent before the
            // program change, so the program is taken from the chosen bank. Each int is cut to its
            // low byte.
            SendShortControl(port, ch, 0x00, (byte)msb);
            SendShortControl(port, ch, 0x20, (byte)lsb);
            _handles[port].Send(new byte[] { (byte)(0xC0 + ch), (byte)programNumber });
        }

        /// <summary>
        /// コントロールチェンジ、1Byteタイプの物を送る時使用します。
        /// </summary>
        /// <param name="port">使用するポート</param>
        /// <param name="ch">何チャンネル</param>
        /// <param name="ctrlNum">コントロールナンバー</param>
        /// <param name="value">value</param>
        public static void SendShortControl(byte port, byte ch, byte ctrlNum, byte value)
        {
            // The control change status is 0xB0 plus the channel; every control message in this
            // class goes through here.
            _handles[port].Send(new byte[] { (byte)(0xB0 + ch), ctrlNum, value });
        }

        /// <summary>
        /// 本来2byteで扱うものを1byteで、扱うものはないが、将来的に必要になったら使用します。
        /// </summary>
        /// <param name="port"></param>
        /// <param name="ch"></param>
        /// <param name="msb"></param>
        /// <param name="lsb"></param>
        /// <param name="value"></param>
        public static void SendLongControl(byte port, byte ch, byte msb, byte lsb, int value)
        {
            // Splits value into two 7-bit parts sent as control changes on controllers msb and
            // lsb. Value 300 gives msbValue 2 and lsbValue 44. value should be within 0 to 16383.
            byte msbValue = (byte)(value / 128);
            byte lsbValue = (byte)(value - msbValue * 128);
            _handles[port].Send(new byte[] { (byte)(0xB0 + ch), msb, msbValue, (byte)(0xB0 + ch), lsb, lsbValue });
        }

        public static void SendSysEx(byte port, string sysExStr)
        {
            // Expects hex byte tokens separated by spaces, and extra spaces are dropped.
            // Convert.ToByte with base 16 throws on a token that is not hex or exceeds FF, and
            // then nothing is sent.
            string[] arr = sysExStr.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            byte[] bitStrm = new byte[arr.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                bitStrm[i] = System.Convert.ToByte(arr[i], 16);
            }

            // The whole token list is sent as one message, so the F0 and F7 framing bytes must be
            // part of the string.
            _handles[port].Send(bitStrm);

        }

        /// <summary>
        /// ピッチベンド
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="value"></param>
        public static void ChangePich(byte port, byte ch, int value)
        {
            // lsb holds the high seven bits and msb the low seven, and the low part is sent first.
            // Value 8192 gives msb 0 and lsb 64, sent as 0xE0+ch, 0, 64. value should be within 0
            // to 16383.
            byte lsb = (byte)(value / 128);
            byte msb = (byte)(value - lsb * 128);
            _handles[port].Send(new byte[] { (byte)(0xE0 + ch), msb, lsb });
        }

    }







}

namespace Scorerol.ui.role.helper
{
    /// <summary>
    /// Keeps the visible key window, as a centre and a height in white-key steps, and converts note
    /// numbers and timing to and from canvas pixels.
    /// </summary>
    public class HelperBase
    {

        protected System.Windows.Controls.Canvas cnv;
        /// <summary>
        /// Note numbers of grid lines. Together with ImportantLines and note 60, they are the
        /// candidates that ConvertYToNoteNumber snaps to.
        /// </summary>
        protected System.Collections.Generic.List<int> GeneralLines;
        protected System.Collections.Generic.List<int> ImportantLines;

        public HelperBase(System.Windows.Controls.Canvas cnv)
        {
            this.cnv = cnv;
            GeneralLines = util.MusicalUtil.GetGeneralLine();
            ImportantLines = util.MusicalUtil.GetImportantLine();
        }

        /// <summary>
        /// The defaults put the window from 15.5 to 54.5 white-key steps, which is 35 plus or minus
        /// 39/2.
        /// </summary>
        private double centerWhiteKey = 35;
        private double whiteKeyScope = 39;

        public double CenterWhiteKey
        {
            get { return centerWhiteKey; }
            set
            {
                // The centre is clamped to the range 0 to 73 rather than rejected.
                if (value < 0)
                {
                    centerWhiteKey = 0;
                    return;
                }
                if (value > 73)
                {
                    centerWhiteKey = 73;
                    return;
                }
                centerWhiteKey = value;
            }
        }

        public double WhiteKeyScope
        {
            get { return whiteKeyScope; }
            set
            {
                // The window height is clamped to the range 20 to 80 white-key steps.
                if (value > 80)
                {
                    whiteKeyScope = 80;
                    return;
                }
                if (value < 20)
                {
                    whiteKeyScope = 20;
                    return;
                }
                whiteKeyScope = value;
            }
        }


        public double TopWhiteKey
        {
            get { return CenterWhiteKey + WhiteKeyScope / 2; }

        }

        public double BottomWhiteKey
        {
            get { return CenterWhiteKey - WhiteKeyScope / 2; }
        }

        protected double ConvertNoteNumToY(int note, ChromaticType chromaticType,
                                           double topWhiteKeyInWindow, double bottomWhiteKeyInWindow)
        {
            // Shifts the note by the chromatic type's numeric value, then converts semitones to
            // white-key steps as round(note*7/12), so 60 becomes 35. Math.Round sends halves to
            // the even value, so 66 (38.5) becomes 38 and 54 (31.5) becomes 32.
            note = note - (int)chromaticType;
            double noteFactor = System.Math.Round(note * 7.0 / 12);
            double pureNoteFactor = topWhiteKeyInWindow - noteFactor;
            // Gives the distance below the window top as a fraction of the window, scaled to the
            // canvas height. With the defaults, note 60 lands at 19.5/39, the middle of the
            // canvas.
            return (pureNoteFactor / WhiteKeyScope) * cnv.ActualHeight;


        }

        /// <summary>
        /// ウィンドウ上のY座標から、音程を計算する
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        public int ConvertYToNoteNumber(ChromaticType chromaticType, double y)
        {
            //全ノートナンバー（ウィンドウに入るものだけ）のうちもっともウィンドウ上のY座標に対応した値とその次に近いものを選び出す
            double topKey = this.TopWhiteKey;
            double bottomKey = this.BottomWhiteKey;
            // The candidate notes are sorted, so when two are equally near, the lower note keeps
            // its place.
            System.Collections.Generic.List<int> lineDic = new System.Collections.Generic.List<int>();
            lineDic.AddRange(ImportantLines);
            lineDic.AddRange(GeneralLines);
            lineDic.Add(60);

            lineDic.Sort();


            // Both slots start at int.MaxValue, whose Y lies far off the canvas, so real
            // candidates replace it.
            int firstNearByNote = int.MaxValue;
            int secondNearByNote = int.MaxValue;

            foreach (int i in lineDic)
            {
                double ys = ConvertNoteNumToY(i, ChromaticType.Natural, topKey, bottomKey);
                double fn = ConvertNoteNumToY(firstNearByNote, ChromaticType.Natural, topKey, bottomKey);
                double sn = ConvertNoteNumToY(secondNearByNote, ChromaticType.Natural, topKey, bottomKey);
                // A nearer candidate pushes the previous nearest into second place.
                if (System.Math.Abs(ys - y) < System.Math.Abs(fn - y))
                {
                    secondNearByNote = firstNearByNote;
                    firstNearByNote = i;
                    continue;
                }
                if (System.Math.Abs(ys - y) < System.Math.Abs(sn - y))
                {
                    secondNearByNote = i;
                }



            }


            //この2つのノートナンバーに対応するY座標を求め、2つの中間がウィンドウ上のYに対応する、
            //と近似し、そこからノートナンバーを求める
            double ya = ConvertNoteNumToY(firstNearByNote, ChromaticType.Natural, topKey, bottomKey);
            double yb = ConvertNoteNumToY(secondNearByNote, ChromaticType.Natural, topKey, bottomKey);
            // Y grows downward. If y lies beyond the nearest line, on the side away from the
            // second, the pair does not bracket it and -1 is returned.
            if (y > ya && ya > yb)
                return -1;
            if (y < ya && ya < yb)
                return -1;

            // With y between the two lines, this holds once y is more than a third of the gap away
            // from ya; a note between the two lines is then chosen.
            if (System.Math.Abs(ya - y) * 2 > System.Math.Abs(yb - y))
            {
                int c = firstNearByNote > secondNearByNote ? firstNearByNote : secondNearByNote;
                int cc = c % 12;

                // When the upper note of the pair is a multiple of 12, or 5 more than one, the
                // note just below it is returned; otherwise the average is. For example, 62 and 64
                // give 63, and 59 and 60 give 59.
                if (cc == 0 || cc == 5)
                {
                    return c - 1;
                }
                return (firstNearByNote + secondNearByNote) / 2;
            }
            return firstNearByNote;



        }

        public double ConvertTimingToX(long count)
        {
            // Maps ticks to pixels: the tick offset from the left edge, divided by the visible
            // tick span, times the canvas width.
            return (((count - GeneralStatusService.GetTimingLeft()) / GeneralStatusService.GetTimingScope()) * cnv.ActualWidth);
        }


        public int ConvertXToTiming(double x)
        {
            double timingLeft = GeneralStatusService.GetTimingLeft();
            double timingScope = GeneralStatusService.GetTimingScope();
            // The inverse of ConvertTimingToX, truncated by the int cast. With left 0, a span of
            // 1920 and a width of 960, x 480 gives tick 960.
            double timing = timingLeft + (x / cnv.ActualWidth * timingScope);

            return (int)timing;
        }

        public void Move(double y)
        {
            // Dragging by y pixels moves the centre by the same fraction of the window height, so
            // a full canvas height shifts it by one WhiteKeyScope. A positive y lowers the centre,
            // and the setter clamps the result.
            this.CenterWhiteKey = this.CenterWhiteKey -
                                  (whiteKeyScope * (y / cnv.ActualHeight));
            
        }

        protected int applyGrid(int timing)
        {
            if (GeneralStatusService.GetUseGrid())
            {
                // The grid step in ticks is 576 divided by the grid line count, so that count must
                // not be zero. With 4, the step is 144 and timing 300 snaps down to 288.
                int everyGrid = 576 / GeneralStatusService.GetGridLineScape();

                //576を刻みのバンドに収める
                return timing - timing % everyGrid;
            }
            return timing;
        }
    }

}
