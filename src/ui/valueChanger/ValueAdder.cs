/*
 * Adds a fixed offset to the velocity of every selected note, clamping each result to 0..127, e.g.
 * 100 plus 40 gives 127. An offset outside -127..127 writes a localized range error and changes
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scorerol.io.file;
using static Scorerol.dataStore.MusicDb;
using Scorerol.service.generalStatus;
using Scorerol.service.music;
using Scorerol.util;

namespace Scorerol.ui.valueChanger
{
    class ValueAdder : IValueChangerLogic
    {
        private int val;
        
        public ValueAdder(int val)
        {
            this.val = val;
        }

        public void ChangeVelocity(){

            if ((val>127)|(val<-127)){
                String error = TextLoader.GetText("outOfRange");
                error = String.Format(error, "-127", "127");
                ErrorWriter.Write(error);
                return;
            }
            List<NOTERow> notes ;
            notes = SelectService.GetSelectedNote();
            int y;
            foreach (NOTERow row in notes)
            {
                y=row.VELOCITY + val;
                y = Math.Max(y, 0);
                y = Math.Min(y , 127);
                ChangeService.ChangeVelocity(row.NID, y);
            }
            // Commit is called once after the loop, not per note.
            ChangeService.Commit();
        }

        public void ChangeTempo()
        {
        }

        public void ChangeEffect(int controlNumber)
        {
        }
    }
}
