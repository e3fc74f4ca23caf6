namespace Scorerol.util.converter.scrlToMIDI.signals{
	/// <summary>
	/// Writes a note-off as status 0x80 plus channel, then the note number and velocity 0, as
	/// playback sends it.
	/// </summary>
	public class NoteOffSignal:AbsSMFSignal{
		public NoteOffSignal(int timing,byte ch,byte noteNumber){
			Timing=timing;
			ByteList.Add((byte)(0x80+ch));
			ByteList.Add(noteNumber);
			ByteList.Add(0x00);
		}
		public override int GetPriority(){
			// Below the note-on's 30, so at one tick a note ends before the next one starts.
			return 25;
		}
	}
}
