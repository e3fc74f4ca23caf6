/*
 * Mirrors Windows multimedia MIDI API constants as typed values: result codes, port capability
 * flags, the device-name buffer length, open-callback kinds and MIDI header status flags.
 */
using System;

namespace Scorerol.io.music.midi.api{
    public enum MMResult : uint {
        NoError = 0,
        InvalidDeviceID = 2,
        Allocated = 4,
    }

    [Flags]
    public enum MidiPortCapability :  uint{
        Volume    = 0x00000001,
        LRVolume  = 0x00000002,
        Cache     = 0x00000004,
        Stream    = 0x00000008,
    }

    public static class MidiPortConst {
        public const Int32 MaxPNameLen = 32;
    }

    /// <summary>
    /// Not a flags enum: each value is a separate callback kind held in the high word.
    /// </summary>
    public enum MidiPortOpenFlag : uint {
        NoCallback      = 0x00000000,
        CallbackWindow  = 0x00010000,
        CallbackThread  = 0x00020000,
        CallbackFunction = 0x00030000,
    }

    [Flags]
    public enum MidiHdrFlag : uint {
        None = 0,
        Done = 0x00000001,  // done bit
        Prepared = 0x00000002,  // set if header prepared
        InQueue = 0x00000004,  // reserved for driver
    }
}
