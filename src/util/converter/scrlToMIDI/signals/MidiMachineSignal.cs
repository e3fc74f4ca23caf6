using System.Collections.Generic;
using static Scorerol.dataStore.MusicDb;

namespace Scorerol.util.converter.scrlToMIDI.signals {
  public class MidiMachineSignal:AbsSMFSignal {

    public MidiMachineSignal(string machineName) {
      Timing=0;
      char[] c=machineName.ToCharArray();
      List<byte> bs=new List<byte>();
      // Each char is cast to byte, so only its low 8 bits are kept.
      foreach(char i in c) {
        bs.Add((byte)i);
      }
      // Device name meta event: 0xFF, type 9, a one-byte length, then one byte per character.
      ByteList.Add(255);
      ByteList.Add(9);
      // The length is cast to byte; a name of 256 characters is written with length 0.
      ByteList.Add((byte)c.Length);
      ByteList.AddRange(bs);
    }

    public override int GetPriority() {
      // Priority value used when ordering signals at the same timing.
      return -60;
    }
  }
}
