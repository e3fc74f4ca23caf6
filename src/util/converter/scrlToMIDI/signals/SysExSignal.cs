using Scorerol.dataStore;

namespace Scorerol.util.converter.scrlToMIDI.signals
{
    public class SysExSignal : AbsSMFSignal
    {
        /// <summary>
        /// SysExの変換処理
        /// </summary>
        /// <param name="cmd">コマンド</param>
        public SysExSignal(MusicDb.SYSEXRow cmd)
        {
            string file = (string)cmd.CMD_STR;
            string[] array = file.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            // Every SysEx command is placed at timing 0.
            Timing = 0; //コマンドは最初固定

            byte[] cmdbyte = new byte[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                // Each space-separated token is read as hex, so "F0 41 F7" gives three bytes. A
                // non-hex token throws FormatException, and a value above FF throws
                // OverflowException.
                cmdbyte[i] = System.Convert.ToByte(array[i], 16);
            }
            ByteList.AddRange(cmdbyte);
            // In a MIDI file F0 is followed by the count of the bytes after it. Commands are short
            // (the registry takes 38 characters), so the count is one byte of a variable-length
            // quantity.
            ByteList.Insert(1, (byte)(cmdbyte.Length - 1));
        }

        public override int GetPriority()
        {
            return -60;
        }
    }
}
