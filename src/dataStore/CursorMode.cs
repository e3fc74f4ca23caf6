/*
 * Lists the cursor's special modes, where None means no special mode is active.
 */
namespace Scorerol.dataStore{
    public enum CursorMode {
        None,
        ChangeHarmoneyKey,
        ChangeMeter
    }
}
