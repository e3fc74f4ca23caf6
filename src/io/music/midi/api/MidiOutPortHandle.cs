/*
 * Drives one Windows MIDI output device through winmm.dll. The constructor opens the device by
 * index and keeps its handle. Send walks a byte array, passing each channel message to
 * midiOutShortMsg and each system exclusive block to sendLong, and Close releases the handle. The
 * two static methods query devices without opening one, and every winmm call's result is passed to
 * Throw.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Scorerol.io.music.midi.api
{
    /// <summary>
    /// MIDI出力ポート。winmm.dllを通してメッセージを送る。
    /// </summary>
    public class MidiOutPortHandle
    {
        /// <summary>
        /// Set by midiOutOpen in the constructor and used by Send, sendLong and Close. After Close
        /// it no longer names an open device.
        /// </summary>
        private IntPtr handle;

        /// <summary>
        /// ポートをコールバックなしで開く。
        /// </summary>
        public MidiOutPortHandle(int port)
        {
            // NoCallback with zero callback and instance means the driver reports nothing back,
            // which is why sendLong polls dwFlags.
            midiOutOpen(out handle, (uint)port, IntPtr.Zero, IntPtr.Zero, MidiPortOpenFlag.NoCallback).Throw();
        }

        public static int GetPortCount()
        {
            // Valid port numbers for the constructor and GetPortInformation run from 0 to this
            // count minus one.
            return (int)midiOutGetNumDevs();
        }

        public static MidiOutCapsA GetPortInformation(int port)
        {
            MidiOutCapsA caps = new MidiOutCapsA();
            // The struct size tells winmm how many bytes of caps it may fill.
            midiOutGetDevCapsA((UIntPtr)port, ref caps, (uint)Marshal.SizeOf(typeof(MidiOutCapsA))).Throw();
            return caps;
        }

        /// <summary>
        /// Sends each message of a run of MIDI bytes: a status of 0x80-0xBF or 0xE0-0xEF starts a
        /// 3-byte message, 0xC0-0xDF a 2-byte one, and 0xF0 ... 0xF7 is one system exclusive.
        /// </summary>
        public void Send(byte[] bytes)
        {
            // For {0x90, 0x3C, 0x64, 0xC0, 0x05}, the loop sends 0x643C90 and advances i by 3,
            // then sends 0x05C0 and advances by 2. A short message's data bytes must follow its
            // status in the array, since bytes[i + 1] and bytes[i + 2] are read without a length
            // check.
            int i = 0;
            while (i < bytes.Length)
            {
                byte status = bytes[i];
                if (status == 0xF0)
                {
                    // The block runs to the first 0xF7 at or after i, or to the last byte if there
                    // is none. Its length end - i + 1 counts both ends, so F0 at index 10 and F7
                    // at 14 send 5 bytes.
                    int end = Array.IndexOf(bytes, (byte)0xF7, i);
                    if (end < 0)
                    {
                        end = bytes.Length - 1;
                    }
                    sendLong(bytes, i, end - i + 1);
                    i = end + 1;
                }
                else if ((status >= 0x80 && status < 0xC0) || (status >= 0xE0 && status < 0xF0))
                {
                    // winmm packs a short message with the status in the low byte and the data
                    // bytes in the next two.
                    midiOutShortMsg(handle, (uint)(status | bytes[i + 1] << 8 | bytes[i + 2] << 16)).Throw();
                    i += 3;
                }
                else if (status >= 0xC0 && status < 0xE0)
                {
                    midiOutShortMsg(handle, (uint)(status | bytes[i + 1] << 8)).Throw();
                    i += 2;
                }
                else
                {
                    // Data bytes without a status, and 0xF1 to 0xFF, are skipped one at a time.
                    i++;
                }
            }
        }

        public void Close()
        {
            midiOutClose(handle).Throw();
        }

        private void sendLong(byte[] bytes, int offset, int length)
        {
            // The data and header go to unmanaged memory that does not move. winmm keeps using
            // both after midiOutLongMsg returns and writes its flags into the header.
            int headerSize = Marshal.SizeOf(typeof(MidiHdr));
            IntPtr data = Marshal.AllocHGlobal(length);
            IntPtr header = Marshal.AllocHGlobal(headerSize);
            try
            {
                Marshal.Copy(bytes, offset, data, length);
                MidiHdr hdr = new MidiHdr();
                hdr.lpData = data;
                hdr.dwBufferLength = (uint)length;
                hdr.dwBytesRecorded = (uint)length;
                // The array length must match SizeConst 8 for StructureToPtr to lay out the
                // reserved words.
                hdr.dwReserved = new IntPtr[8];
                // false because the block was just allocated and holds no old structure to free.
                Marshal.StructureToPtr(hdr, header, false);
                midiOutPrepareHeader(handle, header, (uint)headerSize).Throw();
                midiOutLongMsg(handle, header, (uint)headerSize).Throw();
                // The device sets Done once it has taken the buffer.
                int flagsOffset = Marshal.OffsetOf(typeof(MidiHdr), "dwFlags").ToInt32();
                // The thread waits here, checking about every millisecond, until Done is set.
                // Unpreparing and freeing earlier would take the buffer away while the device may
                // still read it.
                while ((Marshal.ReadInt32(header, flagsOffset) & (int)MidiHdrFlag.Done) == 0)
                {
                    Thread.Sleep(1);
                }
                midiOutUnprepareHeader(handle, header, (uint)headerSize).Throw();
            }
            finally
            {
                // The finally frees both blocks even if one of the calls above throws.
                Marshal.FreeHGlobal(header);
                Marshal.FreeHGlobal(data);
            }
        }

        /// <summary>
        /// The fields follow the winmm MIDIHDR order, so the header block has the layout winmm
        /// expects and OffsetOf finds dwFlags where winmm writes it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MidiHdr
        {
            public IntPtr lpData;
            public uint dwBufferLength;
            public uint dwBytesRecorded;
            public IntPtr dwUser;
            public MidiHdrFlag dwFlags;
            public IntPtr lpNext;
            public IntPtr reserved;
            public uint dwOffset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public IntPtr[] dwReserved;
        }

        [DllImport("winmm.dll")]
        private static extern uint midiOutGetNumDevs();

        [DllImport("winmm.dll")]
        private static extern MMResult midiOutGetDevCapsA(UIntPtr deviceId, ref MidiOutCapsA caps, uint size);

        [DllImport("winmm.dll")]
        private static extern MMResult midiOutOpen(out IntPtr handle, uint deviceId, IntPtr callback, IntPtr instance, MidiPortOpenFlag flags);

        [DllImport("winmm.dll")]
        private static extern MMResult midiOutShortMsg(IntPtr handle, uint message);

        [DllImport("winmm.dll")]
        private static extern MMResult midiOutPrepareHeader(IntPtr handle, IntPtr header, uint size);

        [DllImport("winmm.dll")]
        private static extern MMResult midiOutLongMsg(IntPtr handle, IntPtr header, uint size);

        [DllImport("winmm.dll")]
        private static extern MMResult midiOutUnprepareHeader(IntPtr handle, IntPtr header, uint size);

        [DllImport("winmm.dll")]
        private static extern MMResult midiOutClose(IntPtr handle);
    }

    /// <summary>
    /// MIDIOUTCAPS (ANSI) の構造体。
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MidiOutCapsA
    {
        /// <summary>
        /// The Ansi CharSet with ByValTStr reads szPname from a fixed-size char array inline in the
        /// struct, matching the A form of the caps call.
        /// </summary>
        public ushort wMid;
        public ushort wPid;
        public uint vDriverVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MidiPortConst.MaxPNameLen)]
        public string szPname;
        public ushort wTechnology;
        public ushort wVoices;
        public ushort wNotes;
        public ushort wChannelMask;
        public MidiPortCapability dwSupport;
    }
}
