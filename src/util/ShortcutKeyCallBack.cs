/*
 * Keeps a static table that maps a key plus a Ctrl flag to a parameterless command, and registers
 * the default shortcuts. Delete removes the selected notes and effects, Right/D and Left/A scroll
 * the view by 5% of the visible timing scope, and Space toggles playback. The table key is the Key
 * name joined with the bool text, e.g. Key.D without Ctrl becomes "DFalse".
 */
using System.Collections.Generic;
using System.Windows.Input;
using Scorerol.ui.common.callBack;
using Scorerol.service.generalStatus;
using Scorerol.service.music;
using Scorerol.io.music;

namespace Scorerol.util
{
    public class ShortcutKeyCallBack
    {
        private static Dictionary<string, ShortcutCmd> commands = new Dictionary<string, ShortcutCmd>();
        public delegate void ShortcutCmd();
        public static void AddCmd(Key key, bool WithCtrl, ShortcutCmd cmd)
        {
            // Dictionary.Add throws ArgumentException on a pair already present, so each key/Ctrl
            // pair can be registered once per process.
            commands.Add(key.ToString() + WithCtrl, cmd);
        }
        public static void DoCmd(Key key, bool WithCtrl)
        {
            // Throws KeyNotFoundException for an unregistered pair; checking HasCmd first avoids
            // that.
            commands[key.ToString() + WithCtrl]();
        }
        public static bool HasCmd(Key key, bool WithCtrl)
        {
            return commands.ContainsKey(key.ToString() + WithCtrl);
        }
        public static void AddDefaultCmds()
        {
            AddCmd(Key.Delete, false, Delete);
            AddCmd(Key.Right, false, ToRight);
            AddCmd(Key.Left, false, ToLeft);
            AddCmd(Key.D, false, ToRight);
            AddCmd(Key.A, false, ToLeft);
            AddCmd(Key.Space, false, Stop);
        }
        private static void Delete()
        {
            // Notes and effects are both removed before one Commit call, and the score is redrawn
            // afterwards.
            var noteRows = SelectService.GetSelectedNote();
            ChangeService.DeleteNotes(noteRows);
            var effectRows = SelectService.getSelectedEffect();
            ChangeService.DeleteEffects(effectRows);
            ChangeService.Commit();
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
        }
        private static void ToRight()
        {
            // Moves the left edge by 5% of the visible scope; e.g. a scope of 2304 gives a step of
            // 115.2 ticks.
            GeneralStatusService.SetTimingLeft(GeneralStatusService.GetTimingLeft() + GeneralStatusService.GetTimingScope() * 0.05);
        }
        private static void ToLeft()
        {
            GeneralStatusService.SetTimingLeft(GeneralStatusService.GetTimingLeft() - GeneralStatusService.GetTimingScope() * 0.05);
        }
        private static void Stop()
        {
            if (MusicPlayer.IsPlaying)
            {
                MusicPlayer.Stop();
            }
            else
            {
                MusicPlayer.Play();
            }
        }
    }
}
