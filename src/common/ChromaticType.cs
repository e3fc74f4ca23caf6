/*
 * Names a pitch's accidental as a signed semitone offset, flats negative.
 */
namespace Scorerol.common{
    public enum ChromaticType{
        /// <summary>ナチュラル系。ド。ハ。</summary>
        Natural = 0,
        Sharp = 1,
        DoubleSharp = 2,
        Flat = -1,
        DoubleFlat = -2
    }
}
