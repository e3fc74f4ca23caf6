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
            // The magnitude is written as a byte, so values outside 0..255 wrap.
            ByteList.Add((byte)Math.Abs(harmoney));
            // The last data byte is the mode flag, 0 for major and 1 for minor, and it is chosen
            // from the sign of harmoney. For example, -3 gives FF 59 02 03 01.
            if (harmoney >= 0)
            {
                ByteList.Add((byte)0x00);
            }
            else
            {
                ByteList.Add((byte)0x01);
            }
        }
        public override int GetPriority()
        {
            return 20;
        }
    }
}
