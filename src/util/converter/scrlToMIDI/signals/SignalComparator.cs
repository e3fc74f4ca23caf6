/*
 * Orders SMF signals by ascending Timing, and signals with the same Timing by ascending
 * GetPriority value. A pair equal on both compares as 0.
 */
using System.Collections.Generic;


namespace Scorerol.util.converter.scrlToMIDI.signals {
    public class SignalComparator : IComparer<AbsSMFSignal> {
        public int Compare(AbsSMFSignal x, AbsSMFSignal y) {
            int delta = x.Timing - y.Timing;
            if (delta == 0) {
                if (x.GetPriority() < y.GetPriority()) {
                    return -1;
                } else if (x.GetPriority() > y.GetPriority()) {
                    return 1;
                }
            }

            return x.Timing - y.Timing;
        }
    }
}
