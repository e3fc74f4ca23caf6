/*
 * Emits a time-signature meta event at a tick; a denominator of 8 is written as exponent 3, any
 * other as 2, meaning 4.
 */
namespace Scorerol.util.converter.scrlToMIDI.signals{
	public class MeterSignal:AbsSMFSignal{
		public MeterSignal(int timing,byte meter,byte note){
			this.Timing=timing;
			byte subNum=0x02;
			if(note==8){
				subNum=0x03;
			}
			ByteList.Add(0xff);
			ByteList.Add(0x58);
			ByteList.Add(0x04);
			ByteList.Add(meter);
			ByteList.Add(subNum);
			ByteList.Add(0x90);
			ByteList.Add(0x08);
		}
		public override int GetPriority(){
			return 10;
		}
	}
}
