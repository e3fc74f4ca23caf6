using static Scorerol.dataStore.MusicDb;
using Scorerol.dataStore.settingDto;
using Scorerol.service.generalStatus;

namespace Scorerol.util.converter.scrlToMIDI.signals {
  public class EffectSignal:AbsSMFSignal {

    public EffectSignal(int timing,EFFECTRow evt,int ch) {
      // Effect numbers of 0 or below produce no bytes.
      if(evt.EFFECT_NUMBER>0) {
        Timing=timing;
        MIDIEventCatalog orgj=null;
        // If several catalog entries share the control number, the last one wins.
        foreach(var mec in GeneralStatusService.GetEventCatalog()) {
          if(evt.EFFECT_NUMBER==mec.ControlNumber) {
            orgj=mec;
          }
        }
        // An effect not found in the catalog produces no bytes.
        if(orgj!=null) {
          if(orgj.UseHighPrecision) {
            // Splits the value into a high part and a remainder below 128; for example, 300 gives
            // 2 and 44.
            byte left=(byte)(evt.VALUE/128);
            byte right=(byte)(evt.VALUE-left*128);

            // 0xB0 plus the channel is a control change status on that channel; for example,
            // channel 3 gives 0xB3.
            ByteList.Add((byte)(0xB0+ch));
            ByteList.Add((byte)(evt.EFFECT_NUMBER));
            ByteList.Add(left);
            // A zero delta time separates the two control changes, as in InstSignal.
            ByteList.Add(0x00);
            ByteList.Add((byte)(0xB0+ch));
            // The low part goes to the controller whose number is 32 higher, as playback sends it.
            ByteList.Add((byte)(evt.EFFECT_NUMBER+32));
            ByteList.Add(right);
          } else {
            ByteList.Add((byte)(0xB0+ch));
            ByteList.Add((byte)(evt.EFFECT_NUMBER));
            ByteList.Add((byte)(evt.VALUE));
          }
        }
      }
    }


    public override int GetPriority() {
      return 5;
    }
  }
}
