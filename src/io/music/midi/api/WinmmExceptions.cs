/*
 * Turns MMResult codes into exceptions. Throw returns quietly on NoError and raises
 * ArgumentOutOfRangeException for InvalidDeviceID, MMAllocatedException for Allocated, and a plain
 * MMException for any other code.
 */
using System;

namespace Scorerol.io.music.midi.api
{
    public class MMAllocatedException : MMException
    {
        public MMAllocatedException()
            : base("指定されたリソースは既に割り当てられています。")
        {
        }
    }
    public static class MMResultExtensions
    {
        public static void Throw(this MMResult result)
        {
            switch (result)
            {
                case MMResult.NoError:
                    return;
                case MMResult.InvalidDeviceID:
                    throw new ArgumentOutOfRangeException();
                case MMResult.Allocated:
                    throw new MMAllocatedException();
                default:
                    throw new MMException();
            }
        }
    }
}
