/*
 * Multiplies the velocity of each selected note by a percentage and commits all changes at once;
 * out-of-range percentages only report an error, and tempo and effect changes do nothing.
 */
using System.Collections.Generic;
using Scorerol.io.@file;
using Scorerol.service.generalStatus;

namespace Scorerol.ui.valueChanger{
	
	internal class ValueMultiplyer:IValueChangerLogic{
		private int val;
		public ValueMultiplyer(int val){
			this.val=val;
		}
		public void ChangeVelocity(){
			if(val > 999|val < 0){
				string txt=TextLoader.GetText("outOfRange");
				txt=string.Format(txt,"0","999");
				util.ErrorWriter.Write(txt);
				return;
			}
			List<dataStore.MusicDb.NOTERow> noteList=SelectService.GetSelectedNote();
			foreach(var note in noteList){
				// Truncates toward zero and clamps to 0..127: velocity 100 at 150 percent gives
				// 127, and 33 at 50 percent gives 16.
				int newValue=(int)((double)note.VELOCITY*(double)val/100);
				newValue=System.Math.Max(newValue,0);
				newValue=System.Math.Min(newValue,127);
				service.music.ChangeService.ChangeVelocity(note.NID,newValue);
			}
			service.music.ChangeService.Commit();
		}

		public void ChangeTempo(){}
		public void ChangeEffect(int effectNumber){}
	}
}
