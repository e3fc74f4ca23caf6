/*
 * Builds a three-byte MIDI pitch bend message: status 0xE0 plus the channel, then the effect
 * value's low and high 7-bit parts, with sort priority 5.
 */
using static Scorerol.dataStore.MusicDb;

namespace Scorerol.util.converter.scrlToMIDI.signals
{
    public class PitchSignal : AbsSMFSignal
    {
        public PitchSignal(int timing,EFFECTRow evt, int ch)
        {
            Timing = timing;

            // Splits VALUE into 7-bit halves: 8192 gives c 64 and a 0, sent low byte first.
            byte c = (byte)(evt.VALUE / 128);
            byte a = (byte)(evt.VALUE - c * 128);
            ByteList.Add((byte)(0xE0 + (ch)));
            ByteList.Add(a);
            ByteList.Add(c);
        }

        public override int GetPriority()
        {
            return 5;
        }
    }
}
