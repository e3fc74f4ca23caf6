/*
 * Describes one MIDI output port: its index number, its device name and the instruments loaded for
 * it.
 */
using System.Collections.Generic;

namespace Scorerol.dataStore.settingDto
{
    public class MIDIPortCatalog
    {
        public byte Number { get; set; }
        public string Name { get; set; }
        public List<InstrumentCatalog> Instruments { get; set; }


    }
}
