/*
 * Describes one selectable MIDI event: its display name, controller number, whether it uses high
 * precision, and whether a user added it.
 */
namespace Scorerol.dataStore.settingDto{
    public class MIDIEventCatalog{
        public string Name { get; set; }
        public int ControlNumber { get; set; }
        public bool UseHighPrecision { get; set; }
        public bool IsUserAdded = true;
    }
}
