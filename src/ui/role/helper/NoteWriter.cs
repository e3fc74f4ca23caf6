using System.Windows.Input;
using System.Windows.Controls;
using Scorerol.dataStore;
using Scorerol.service.music;
using Scorerol.service.generalStatus;
using System.Windows;
using Scorerol.ui.common.hotkeysHandler;
using Scorerol.ui.common.callBack;
using Scorerol.util;
using Scorerol.common;

namespace Scorerol.ui.role.helper{
    public class NoteWriter : NoteRoleHelper{
        public NoteWriter(Canvas cnv):base(cnv) {
        }

        /// <summary>
        /// A click writes a note at once, and each move while the button is held writes again from
        /// the last point.
        /// </summary>
        public override void MouseClick() {
            this.cnv.CaptureMouse();
            var pos = Mouse.GetPosition(this.cnv);
            oldPnt = pos;
            dragStartTiming = this.ConvertXToTiming(oldPnt.X);
            oldStartTiming = dragStartTiming;
            oldPitchCode = this.ConvertYToValue(oldPnt.Y);
            this.writeNote(false);

            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
            
        }
        public override void MouseMove() {
            if (Mouse.LeftButton == MouseButtonState.Pressed){
                this.writeNote(true);
                return;
            }
        }

        /// <summary>
        /// Writes from the previous point to the current one at the current pitch with the selected
        /// gate time. A negative start timing is clamped to 0.
        /// </summary>
        private void writeNote(bool isDrag) {
            var nowPnt = Mouse.GetPosition(this.cnv);
            var nowTiming = this.ConvertXToTiming(nowPnt.X);
            var nowPitchCode = this.ConvertYToValue(nowPnt.Y);

            var changeStart = this.ConvertXToTiming(oldPnt.X);
            if (changeStart <= 0) changeStart = 0;
            var changeEnd   = this.ConvertXToTiming(nowPnt.X);
            ChangeService.WriteNote(changeStart, changeEnd, (int)nowPitchCode, GeneralStatusService.GetSelectedTrackNumber(), GeneralStatusService.GetSelectedGateTime());
            this.RewriteAll();

            oldPnt = nowPnt;
            oldStartTiming = nowTiming;
            oldPitchCode   = nowPitchCode;
        }


        /// <summary>
        /// Capture is released and the drag's edits are committed on button release.
        /// </summary>
        public override void MouseUp(object sender, MouseButtonEventArgs e) {
            this.cnv.ReleaseMouseCapture();
            var timing = ConvertXToTiming(Mouse.GetPosition(this.cnv).X);
            ChangeService.Commit();
        }
    }
}
