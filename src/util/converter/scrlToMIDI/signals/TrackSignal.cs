/*
 * Builds one Standard MIDI File track chunk from a list of signals. getTrackByteList sorts the
 * signals with SignalComparator and writes each signal's bytes followed by the delta time to the
 * next one. It then wraps the result in an MTrk header with a big-endian length and ends it with
 * an end-of-track meta event. Each signal subclass fills ByteList in its constructor and stores
 * its absolute tick in Timing.
 */
using System;
using System.Collections.Generic;
using Scorerol.service.generalStatus;
using Scorerol.util.converter.scrlToMIDI.signals;
namespace Scorerol.util.converter.scrlToMIDI.signals
{
    public class TrackSignal
    {
        public List<AbsSMFSignal> Signals = new List<AbsSMFSignal>();
        //シーケンサの処理順に並び変える（設定では前後してても、実際には設定順で動くため）
        public byte[] getTrackByteList()
        {
            List<byte> result = new List<byte>();
            // Sorting reorders Signals itself. The deltas below assume that each next signal's
            // Timing is not earlier.
            Signals.Sort(new SignalComparator());


            for (int i = 0; i < Signals.Count; i++)
            {
                AbsSMFSignal signal = Signals[i];
                result.AddRange(signal.GetByteCode());
                // The delta is written after an event, so it precedes the next one. The last event
                // gets none here, and the first event's zero delta is the 0x00 added before the
                // events.
                if (i < Signals.Count - 1)
                {
                    AbsSMFSignal nextSignal = Signals[i + 1];
                    int deltaTiming = nextSignal.Timing - signal.Timing;
                    byte[] dt = null; 
                    // Deltas use 7-bit groups, with the high bit set on every byte but the last.
                    // 20000 gives 0x81, 0x9C, 0x20 (1*16384 + 28*128 + 32), and 200 gives 0x81,
                    // 0x48.
                    if (deltaTiming >= 16384)
                    {
                        int u = deltaTiming / 16384;
                        int ue = deltaTiming % 16384;
                        int shit = ue / 128;
                        int d = deltaTiming % 128;
                        dt = new byte[] { (byte)(u + 128), (byte)(shit + 128), (byte)d };
                    }
                    else if (deltaTiming >= 128)
                    {
                        int shit = deltaTiming / 128;
                        int d = deltaTiming % 128;
                        dt = new byte[] { (byte)(shit + 128), (byte)d };
                    }
                    else
                    {
                        dt = new byte[]{(byte) deltaTiming};
                    }

                    foreach (byte b in dt)
                    {
                        result.Add(b);
                    }
                }
            }

            List<byte> Header = new List<byte>();
            Header.Add(0x4D); //M
            Header.Add(0x54); //T
            Header.Add(0x72); //r
            Header.Add(0x6B); //k

            // The length counts the events plus 5 bytes: the leading zero delta and the four
            // end-of-track bytes. BitConverter gives host byte order, so taking indices 3 down to
            // 0 gives big-endian order on a little-endian host.
            byte[] length = BitConverter.GetBytes(result.Count + 5);
            Header.Add(length[3]);
            Header.Add(length[2]);
            Header.Add(length[1]);
            Header.Add(length[0]);
            Header.Add(0x00);

            Header.AddRange(result);
            
            // A zero delta, then the FF 2F 00 end-of-track meta event.
            Header.Add(0x00); //デルタタイム
            Header.Add(0xff);
            Header.Add(0x2f);
            Header.Add(0x00);





            
            return Header.ToArray();
            
        }


    }
    public abstract class AbsSMFSignal
    {
        protected AbsSMFSignal()
        {
        }

        public int Timing;
        protected List<byte> ByteList = new List<byte>();
        public abstract int GetPriority();
        /// <summary>
        /// Returns the internal list itself, not a copy.
        /// </summary>
        public List<byte> GetByteCode()
        {
            return ByteList;
        }
    }
    public class TempoSignal : AbsSMFSignal
    {
        public TempoSignal(int timing, int tempo)
        {
            Timing = timing;
            // Tempo in beats per minute becomes microseconds per quarter note, split into three
            // big-endian bytes. Tempo 120 gives 500000, stored as bytes 0x07, 0xA1, 0x20. tempo
            // must be nonzero.
            int mTime = 60000000 / tempo;
            byte b1 = (byte)(mTime / 65536);
            byte b2 = (byte)(mTime % 65536 / 256);
            byte b3 = (byte)(mTime % 256);
            // FF 51 03 is the SMF set-tempo meta event with three data bytes.
            ByteList.Add(0xff);
            ByteList.Add(0x51);
            ByteList.Add(0x03);
            ByteList.Add(b1);
            ByteList.Add(b2);
            ByteList.Add(b3);
        }

        public override int GetPriority()
        {
            return -50;
        }
    }
}
