/*
 * Emits a three-byte note-on for a channel, note number and velocity at a tick.
 */
namespace Scorerol.util.converter.scrlToMIDI.signals{
	public class NoteOnSignal:AbsSMFSignal{
		public NoteOnSignal(int timing,byte ch,byte noteNumber,byte velocity){
			Timing=timing;
			ByteList.Add((byte)(0x90+ch));
			ByteList.Add(noteNumber);
			ByteList.Add(velocity);
		}
		public override int GetPriority(){
			return 30;
		}
	}
}
