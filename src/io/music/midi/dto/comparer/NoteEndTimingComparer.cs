/*
 * Sorts note rows by note-off timing, earliest first; a negative result means x ends before y.
 */
using System.Collections.Generic;
using Scorerol.dataStore;

namespace Scorerol.io.music.midi.dto.comparer
{
    public class NoteEndTimingComparer : IComparer<MusicDb.NOTERow>
    {
        public int Compare(MusicDb.NOTERow x, MusicDb.NOTERow y)
        {
            return x.NOTE_OFF_TIMING - y.NOTE_OFF_TIMING;
        }
    }
}
