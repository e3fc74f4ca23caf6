/*
 * Holds a timing and a HarmoneyKey integer together as a small mutable value.
 */
namespace Scorerol.ui.role.helper.lightUI {
  public struct HarmoneyKeyMarkData {
    public int Timing;
    public int HarmoneyKey;

    public HarmoneyKeyMarkData(int timing,int harmoneyKey) {
      Timing=timing;
      HarmoneyKey=harmoneyKey;
    }
  }
}
