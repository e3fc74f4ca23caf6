/*
 * Lists the kinds of note drag edit: none, changing gate time, or moving timing.
 */
namespace Scorerol.ui.role.helper{
    public enum NoteEditMode {
        None,
        /// <summary>どれだけの長さで此処音符を伸ばすか</summary>
        GateTimeChanging,
        /// <summary>音符を移動する</summary>
        TimingChanging,
    }
}
