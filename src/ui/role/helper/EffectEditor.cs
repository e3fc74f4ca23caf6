/*
 * Turns mouse input on the effect canvas into a rectangular selection of time and value. A click
 * makes effects the selected kind, anchors both ends of the range at the pointer and captures the
 * mouse. Each move with the left button held moves only the end, recomputes the selection and
 * redraws. Releasing the button does nothing here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Scorerol.dataStore;
using Scorerol.dataStore.settingDto;
using Scorerol.service.generalStatus;
using Scorerol.ui.common.callBack;
using Scorerol.ui.role.helper.lightUI;
using Scorerol.util;

namespace Scorerol.ui.role.helper{
	public class EffectEditor:EffectRoleHelperBase{
		public EffectEditor(Canvas cnv):base(cnv){}
		public override void MouseClick(){
			Point p=Mouse.GetPosition(cnv);
			GeneralStatusService.GetSelectionData().IsEffectSelected=true;
			GeneralStatusService.GetSelectionData().IsScaleSelected=false;
			GeneralStatusService.GetSelectionData().IsScoreSelected=false;

			GeneralStatusService.GetSelectionData().StartTiming=ConvertXToTiming(p.X);
			GeneralStatusService.GetSelectionData().EndTiming=GeneralStatusService.GetSelectionData().StartTiming;
			// The value is stored as a percent of the lane maximum: on a 200-pixel canvas, y = 50
			// gives 150/200 of maxValue, which is 75 percent.
			GeneralStatusService.GetSelectionData().EffectStartPercentValue=ConvertYToValue(p.Y)/maxValue*100;
			GeneralStatusService.GetSelectionData().EffectEndPercentValue=GeneralStatusService.GetSelectionData().EffectStartPercentValue;
			GeneralStatusService.ComputeSelection();
			cnv.CaptureMouse();

		}
		public override void MouseMove(){
			if(Mouse.LeftButton==MouseButtonState.Pressed){
				Point p=Mouse.GetPosition(cnv);
				GeneralStatusService.GetSelectionData().EndTiming=ConvertXToTiming(p.X);
				GeneralStatusService.GetSelectionData().EffectEndPercentValue=ConvertYToValue(p.Y)/maxValue*100;
				// Mouse capture keeps moves arriving past the edges, and each such move scrolls
				// the view by 5% of the visible timing span.
				if(p.X > cnv.ActualWidth){
					GeneralStatusService.SetTimingLeft(GeneralStatusService.GetTimingLeft()+GeneralStatusService.GetTimingScope()*0.05);
					VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshHScroll);
				}else if(p.X < 0){
					GeneralStatusService.SetTimingLeft(GeneralStatusService.GetTimingLeft()-GeneralStatusService.GetTimingScope()*0.05);
					VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshHScroll);
				}
				GeneralStatusService.ComputeSelection();
				RewriteAll();
			}
		}
		public override void MouseUp(object sender,MouseButtonEventArgs e){}
	}
}
