using System;

namespace Scorerol.util.converter.scrlToMIDI.signals
{
    public class HarmoneySignal : AbsSMFSignal
    {
        /// <summary>
        /// Builds an SMF key signature meta event. harmoney is the signed accidental count:
        /// positive for sharps, negative for flats.
        /// </summary>
        public HarmoneySignal(int timing, int harmoney)
        {
            Timing = timing;
            ByteList.Add((byte)0xFF);
            ByteList.Add((byte)0x59);
            ByteList.Add((byte)0x02);
            // sf is a signed byte (negative for flats); the mode byte is 0, major.
            ByteList.Add((byte)harmoney);
            ByteList.Add((byte)0x00);
        }
        public override int GetPriority()
        {
            return 20;
        }
    }
}
