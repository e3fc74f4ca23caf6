/*
 * Plain record of an instrument's program number, MSB, LSB, name and category.
 */
namespace Scorerol.dataStore.settingDto{
	public class InstrumentCatalog{
		public byte ProgramNumber{get;set;}
		public byte LSB{get;set;}
		public byte MSB{get;set;}
		public string Name{get;set;}
		public string Category{get;set;}
	}
}
