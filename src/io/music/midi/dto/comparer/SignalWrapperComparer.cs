/*
 * Orders signal wrappers by ascending timing; at equal timing, the one with the larger signal type
 * sorts first.
 */
using System.Collections.Generic;

namespace Scorerol.io.music.midi.dto.comparer{
	public class SignalWrapperComparer:IComparer<SignalWrapper>{
		public int Compare(SignalWrapper x,SignalWrapper y){
			int result=0;
			if(x.GetTiming() < y.GetTiming()){
				result=-1;
			}else if(x.GetTiming()>y.GetTiming()){
				result=1;
			}else{
				result=y.GetSignalType()-x.GetSignalType();
			}
			return result;
		}
	}
}
