/*
 * Emits bank select MSB, bank select LSB and a program change for one channel at a tick, with zero
 * delta times between them.
 */
namespace Scorerol.util.converter.scrlToMIDI.signals{
	
	public class InstSignal:AbsSMFSignal{
		public InstSignal(int timing,int ch,int msb,int lsb,int programNum){
			this.Timing=timing;
			ByteList.Add((byte)(0xB0+ch));
			ByteList.Add(0x00);
			ByteList.Add((byte)msb);
			ByteList.Add(0x00);
			
			ByteList.Add((byte)(0xB0+ch));
			ByteList.Add(0x20);
			ByteList.Add((byte)lsb);
			ByteList.Add(0x00);
			
			ByteList.Add((byte)(0xC0+ch));
			ByteList.Add((byte)programNum);
		}
		public override int GetPriority(){
			return 5;
		}
	}
}
