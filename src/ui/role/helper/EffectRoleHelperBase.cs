/*
 * Base for the effect lane canvas, which draws a value axis, bar lines, either note velocities or
 * the events of the selected controller, and the selection rectangle. The constructor registers
 * RewriteAll for RefreshScore, and Dispose removes it again. Each redraw returns the previous
 * shapes to LightUIMaker, clears the canvas, fills five lists from DisplayService and
 * GeneralStatusService, then adds the lists to the canvas in a fixed order. Subclasses supply the
 * mouse handling and use the value conversions and limits defined here.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Scorerol.dataStore;
using Scorerol.dataStore.settingDto;
using Scorerol.service.music;
using Scorerol.service.generalStatus;
using Scorerol.ui.common.callBack;
using Scorerol.ui.role.helper.lightUI;
using System.Windows.Controls;
using Scorerol.ui.role;

namespace Scorerol.ui.role.helper{
	public abstract class EffectRoleHelperBase:HelperBase{
		/// <summary>
		/// These lists hold only the shapes of the current drawing; each redraw hands them back to
		/// LightUIMaker and empties them.
		/// </summary>
		protected List<Label> LabelList=new List<Label>();
		protected List<LLine> BarLineList=new List<LLine>();
		protected List<LLine> VelocityLineList=new List<LLine>();
		protected List<LLine> EffectLineList=new List<LLine>();
		protected List<LRectangle> SelectRectList=new List<LRectangle>();
		public EffectRoleHelperBase(Canvas cnv):base(cnv){
			VisualCallBackManager.Add(VisualCallBackManager.Keys.RefreshScore,RewriteAll);
			cnv.Background=ColorSetting.EffectBackGroundBrush;
			
		}
		public virtual void Dispose(){
			VisualCallBackManager.Remove(VisualCallBackManager.Keys.RefreshScore,RewriteAll);
		}
		/// <summary>
		/// Shapes go back to LightUIMaker before the lists are cleared; clearing first would lose
		/// the references.
		/// </summary>
		private void clearAllElements(){
			LightUIMaker.Return(LabelList);
			LightUIMaker.Return(BarLineList);
			LightUIMaker.Return(VelocityLineList);
			LightUIMaker.Return(EffectLineList);
			LightUIMaker.Return(SelectRectList);
			LabelList.Clear();
			BarLineList.Clear();
			VelocityLineList.Clear();
			EffectLineList.Clear();
			SelectRectList.Clear();
		}
		public void RewriteAll(){
			// Before layout the canvas height is zero and the value and y conversions have nothing
			// to scale against, so drawing waits for a real size.
			if(cnv.ActualHeight>0){
				clearAllElements();
				cnv.Children.Clear();
				computeDisplayElements();
				drawAllElementLists();
			}
		}
		private void computeDisplayElements(){
			computeBackLineAndLabel();
			computeBarLine();
			computeVelocityLine();
			computeEffetctLine();
			computeRect();
		}
		/// <summary>
		/// Children added later are drawn on top, so labels lie beneath the lines and the selection
		/// rectangle covers everything.
		/// </summary>
		private void drawAllElementLists(){
			foreach(Label label in LabelList){
				cnv.Children.Add(label);
			}
			foreach(LLine line in BarLineList){
				cnv.Children.Add(line);
			}
			foreach(LLine line in VelocityLineList){
				cnv.Children.Add(line);
			}
			foreach(LLine line in EffectLineList){
				cnv.Children.Add(line);
			}
			foreach(LRectangle rect in SelectRectList){
				cnv.Children.Add(rect);
			}
		}
		private void computeBackLineAndLabel(){
			LLine centerLine=LightUIMaker.getLine(0,cnv.ActualHeight/2,cnv.ActualWidth,cnv.ActualHeight/2,ColorSetting.BarLineBrush,1);
			BarLineList.Add(centerLine);

			Label upperLabel=LightUIMaker.getLabel(maxValue.ToString(),11,0,0);
			LabelList.Add(upperLabel);
			// Raised by twice the font size so the bottom label stays inside the canvas.
			Label lowerLabel=LightUIMaker.getLabel(MinValue.ToString(),11,0,cnv.ActualHeight-upperLabel.FontSize*2);
			LabelList.Add(lowerLabel);
			Label centerLabel=LightUIMaker.getLabel(centerValue.ToString(),11,0,cnv.ActualHeight/2);
			LabelList.Add(centerLabel);
		}
		private void computeBarLine(){
			List<int> timingList=new List<int>();
			List<MusicDb.BARRow> barList=DisplayService.GetDisplayingBar((int)GeneralStatusService.GetTimingLeft(),(int)GeneralStatusService.GetTimingRight());
			foreach(MusicDb.BARRow row in barList){
				// Bars that start left of the visible range are dropped, so no bar line lands left
				// of the view.
				if(row.START_TIMING >= GeneralStatusService.GetTimingLeft()){
					timingList.Add(row.START_TIMING);
				}
			}
			
			foreach(int timing in timingList){
				double x=ConvertTimingToX(timing);
				LLine l=LightUIMaker.getLine(x,0,x,cnv.ActualHeight,ColorSetting.BarLineBrush,2);
				BarLineList.Add(l);
			}
		}
		
		private void computeVelocityLine(){
			// Velocity bars are drawn only when the selected effect has control number -1;
			// computeEffetctLine covers every other number, so exactly one of the two draws.
			if(GeneralStatusService.GetSelectedEffect().ControlNumber==-1){
				List<MusicDb.NOTERow> noteList=DisplayService.GetDisplayNotes((int)GeneralStatusService.GetTimingLeft(),(int)GeneralStatusService.GetTimingRight(),GeneralStatusService.GetSelectedTrackNumber());
				foreach(var note in noteList){
					if(
						GeneralStatusService.GetSelectedTrackNumber()==note.TRACK_NUMBER&&
						note.NOTE_ON_TIMING>=GeneralStatusService.GetTimingLeft()&&
						note.NOTE_ON_TIMING<=GeneralStatusService.GetTimingRight()
					){
						double start=ConvertTimingToX(note.NOTE_ON_TIMING);
						// Velocity is scaled against a fixed 127, not maxValue: on a 254-pixel
						// canvas velocity 64 ends at 254*(63/127) = 126 from the top, and each bar
						// rises from the bottom edge.
						double velocityY=convertValueToY(note.VELOCITY,127);
						LLine velocity=LightUIMaker.getLine(start,cnv.ActualHeight,start,velocityY,ColorSetting.EffectBrush,2);
						VelocityLineList.Add(velocity);
					}
				}
			}
		}
		
		private void computeEffetctLine(){
			if(GeneralStatusService.GetSelectedEffect().ControlNumber!=-1){
				List<MusicDb.EFFECTRow> effectList=DisplayService.GetEffects(GeneralStatusService.GetSelectedTrackNumber(),GeneralStatusService.GetSelectedEffect().ControlNumber,(int)GeneralStatusService.GetTimingLeft(),(int)GeneralStatusService.GetTimingRight());
				// Each segment needs a following event for its end, so the last event draws no
				// line and a list of one or zero draws no line at all.
				for(int i=0;i < effectList.Count-1;i++){
					MusicDb.EFFECTRow beforeEffect=effectList[i];
					MusicDb.EFFECTRow afterEffect=effectList[i+1];
					// Each pair of events gives a step: a horizontal line holding the earlier
					// value until the later timing, then a vertical line at that timing to the
					// later value.
					double y=convertValueToY(beforeEffect.VALUE,maxValue);
					double startX=ConvertTimingToX(beforeEffect.TIMING);
					double endX=ConvertTimingToX(afterEffect.TIMING);
					LLine line=LightUIMaker.getLine(startX,y,endX,y,ColorSetting.EffectBrush,1);
					EffectLineList.Add(line);
					
					double middleX=ConvertTimingToX(afterEffect.TIMING);
					double middleStartY=convertValueToY(beforeEffect.VALUE,maxValue);
					double middleEndY=convertValueToY(afterEffect.VALUE,maxValue);
					LLine middleLine=LightUIMaker.getLine(middleX,middleStartY,middleX,middleEndY,ColorSetting.EffectBrush,1);
					EffectLineList.Add(middleLine);
				}
				// Every selected event, the last one included, is marked at its own point.
				foreach(MusicDb.EFFECTRow effect in effectList){
					if(effect.IS_SELECTED){
						double x=ConvertTimingToX(effect.TIMING);
						double y=convertValueToY(effect.VALUE,maxValue);
						LLine selLine=LightUIMaker.getLine(x-2,y,x+2,y,ColorSetting.EffectBrush,5);
						EffectLineList.Add(selLine);
					}
				}
			}
		}
		
		protected virtual void computeRect(){
			SelectRange sr=GeneralStatusService.GetSelectionData().GetSortedSelectRange();
			if(GeneralStatusService.GetSelectionData().IsEffectSelected){
				double startX=ConvertTimingToX(sr.StartTiming);
				double endX=ConvertTimingToX(sr.EndTiming);
				// Percent maps to height from the bottom: on a 200-pixel canvas 25% gives y = 200
				// - 50 = 150.
				double startY=cnv.ActualHeight-(cnv.ActualHeight*(sr.EffectStartPercentValue/100));
				double endY=cnv.ActualHeight-(cnv.ActualHeight*(sr.EffectEndPercentValue/100));
				LRectangle rect=LightUIMaker.getRect(startX,endY,endX-startX,startY-endY,0.5,ColorSetting.CenterC4LineBrush);
				SelectRectList.Add(rect);
			}
		}
		
		protected double convertValueToY(double value,double maxValue){
			// Value 0 maps to the bottom edge and maxValue to the top; with maxValue 127 on a
			// 254-pixel canvas, 63.5 gives y = 127.
			return  cnv.ActualHeight * ((maxValue-value) / maxValue);
		}
		protected double ConvertYToValue(double y){
			// Inverse of convertValueToY for the current maxValue; it divides by the canvas
			// height, so it needs a laid-out canvas.
			return maxValue * ((cnv.ActualHeight-y) / cnv.ActualHeight);
		}
		protected double maxValue{
			get{
				if(GeneralStatusService.GetSelectedEffect().ControlNumber==-3){return 300;}
				// Control number -3 uses a range up to 300; others use 16383 with high precision
				// and 127 otherwise.
				return GeneralStatusService.GetSelectedEffect().UseHighPrecision?16383:127;
			}
		}
		
		protected int MinValue{
			get{
				if(GeneralStatusService.GetSelectedEffect().ControlNumber==-3){return 1;}
				return 0;
			}
		}
		protected int centerValue{
			get{
				if(GeneralStatusService.GetSelectedEffect().ControlNumber==-3){return 150;}
				// Midpoint rounded up: (0 + 127 + 1) / 2 = 64, and 8192 for 16383; -3 takes a
				// fixed 150.
				return (int)((MinValue+maxValue+1)/2);
			}
		}
		
		public virtual void RefreshSelectRange(){}
		
		public abstract void MouseClick();
		public abstract void MouseMove();
		public abstract void MouseUp(object sender,MouseButtonEventArgs e);
	}
}
