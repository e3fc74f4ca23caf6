/*
 * One named SysEx entry, with its command kept as separate hex-byte strings.
 */
namespace Scorerol.dataStore.settingDto
{
    public class SysExCatalog
    {
        public string[] Command;
        public string NameTag { get; set; }
    }
}
