/*
 * Draws controller or velocity values onto the selected track as the mouse moves over the canvas.
 * A click captures the mouse, clears the selection and records the start point. Each drag step
 * writes from the previously recorded position to the current one and then advances that position.
 * Release commits through ChangeService.Commit. Velocity is written when the selected effect's
 * control number is -1, the catalog's velocity entry.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Scorerol.service.generalStatus;
using Scorerol.util;
using Scorerol.service.music;
using Scorerol.common;
using Scorerol.ui.common.callBack;
using System.Windows;
using Scorerol.dataStore;
using Scorerol.dataStore.settingDto;

namespace Scorerol.ui.role.helper{
    public class EffectWriter : EffectRoleHelperBase{
        /// <summary>
        /// The last processed point for effect writing, used as the start of the next span.
        /// </summary>
        private Point oldPnt;
        private int dragStartTiming;
        /// <summary>
        /// The last processed timing for velocity writing, used as the start of the next span.
        /// </summary>
        private int oldStartTiming;

        public EffectWriter(Canvas cnv)
            : base(cnv) {
        }

        public override void MouseClick() {
            cnv.CaptureMouse();
            GeneralStatusService.ResetSelect();
            oldPnt = Mouse.GetPosition(this.cnv);
            dragStartTiming = this.ConvertXToTiming(oldPnt.X);
            oldStartTiming = dragStartTiming;
            // For effects, a click alone writes at the clicked point, where start equals end.
            // Velocity is written only while dragging.
            if (GeneralStatusService.GetSelectedEffect().ControlNumber != -1) {
                this.writeEffect(false);
            }
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
        }

        public override void MouseMove() {
            if (Mouse.LeftButton == MouseButtonState.Pressed) {
                var nowPoint = Mouse.GetPosition(this.cnv);
                // Points above the canvas, where Y is negative, are ignored.
                if (nowPoint.Y >= 0) {
                    if (GeneralStatusService.GetSelectedEffect().ControlNumber == -1) {
                        this.writeVelocity(true);
                    } else {
                        this.writeEffect(true);
                    }
                }
            }
        }

        private void writeVelocity(bool isDrag) {
            var nowPnt = Mouse.GetPosition(this.cnv);
            if (isDrag) {
                var nowTiming = ConvertXToTiming(nowPnt.X);
                var volume = (int)ConvertYToValue(nowPnt.Y);
                // Applies one velocity, taken from the current y, across the span from the
                // previous timing to the current one. It then advances the start so the next step
                // continues from here.
                ChangeService.ChangeVelocity(oldStartTiming, nowTiming, volume, GeneralStatusService.GetSelectedTrackNumber());
                oldStartTiming = nowTiming;
            }
            RewriteAll();
        }

        private void writeEffect(bool isDrag) {
            var nowPnt = Mouse.GetPosition(this.cnv);
            var eff = GeneralStatusService.GetSelectedEffect();
            var controlNumber = eff.ControlNumber;
            var nowTiming = this.ConvertXToTiming(nowPnt.X);
            var nowValue = this.ConvertYToValue(nowPnt.Y);

            // The span runs from the point stored at the click or the last move to the current x.
            // One value, taken from the current y, is written across the whole span.
            var changeStart = this.ConvertXToTiming(oldPnt.X);
            var changeEnd = this.ConvertXToTiming(nowPnt.X);

            ChangeService.ChangeEffect((int)changeStart, (int)changeEnd, (int)nowValue, GeneralStatusService.GetSelectedTrackNumber(), controlNumber);
            this.RewriteAll();

            oldPnt = nowPnt;
        }


        public override void MouseUp(object sender, MouseButtonEventArgs e) {
            this.cnv.ReleaseMouseCapture();
            var timing = ConvertXToTiming(Mouse.GetPosition(this.cnv).X);
            // The edits made during the drag are committed once, on release.
            ChangeService.Commit();
        }
    }
}
