/*
 * Bulk edits driven by a single entered value, in two strategies: ValueRandomizer moves each
 * selected note's velocity up or down by a random amount up to that value, and ValueFixer sets
 * velocity, tempo or a controller value directly. Each method first checks the value's range and
 * reports a formatted "outOfRange" text through ErrorWriter on failure. The changes then go
 * through ChangeService, followed by a single Commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scorerol.service.music;
using Scorerol.service.generalStatus;
using Scorerol.util;
using System.Windows;
using Scorerol.io.file;

namespace Scorerol.ui.valueChanger
{
    //実行 - 入力された値をパターン化したもの
    interface IValueChangerLogic
    {
        void ChangeVelocity();
        void ChangeTempo();
        void ChangeEffect(int controlNumber);
    }

    //ランダム
    class ValueRandomizer : IValueChangerLogic
    {
        /// <summary>
        /// Largest random velocity deviation, checked against 0 to 127.
        /// </summary>
        private int val;
        public ValueRandomizer(int val)
        {
            this.val = val;
        }

        public void ChangeVelocity()
        {
            if (val > 127|val < 0)
            {
                string message = TextLoader.GetText("outOfRange");
                message = string.Format(message, "0", "127");
                ErrorWriter.Write(message);
                return;
            }

			List<Scorerol.dataStore.MusicDb.NOTERow> selectedNotes = SelectService.GetSelectedNote();

			Random rnd = new Random();
			foreach (Scorerol.dataStore.MusicDb.NOTERow note in selectedNotes)
			{
				// Picks an amount from 0 to val inclusive and a random sign. For example, velocity
				// 120 with +15 gives 135, which is clamped to 127.
				int rndVal = rnd.Next(val+1);
				int plusOrMinus = rnd.Next(2);
				int newVelocity = 0;
				if (plusOrMinus == 1)
				{
					newVelocity = note.VELOCITY + rndVal;
				}
				else
				{
					newVelocity = note.VELOCITY - rndVal;
				}

				newVelocity = Math.Max(newVelocity, 0);
				newVelocity = Math.Min(newVelocity, 127);

				ChangeService.ChangeVelocity(note.NID, newVelocity);
			}
			ChangeService.Commit();
        }

        public void ChangeTempo()
        {
		}

        public void ChangeEffect(int controlNumber)
        {
            
        }
    }

    //固定
    class ValueFixer : IValueChangerLogic
    {
        private int val;
        public ValueFixer(int val)
        {
            this.val = val;
        }

        public void ChangeVelocity()
        {
            if (val > 127 | val < 0)
            {
                string message = TextLoader.GetText("outOfRange");
                message = string.Format(message, "0", "127");
                ErrorWriter.Write(message);
                return;
            }

			List<Scorerol.dataStore.MusicDb.NOTERow> rowList = SelectService.GetSelectedNote();
			
			foreach (Scorerol.dataStore.MusicDb.NOTERow row in rowList)
			{
				// Every selected note gets the same velocity.
				int newVelocity = val;
				ChangeService.ChangeVelocity(row.NID, newVelocity);
			}

			ChangeService.Commit();
        }

        public void ChangeTempo()
        {
            // Tempo must be between 1 and 300.
            if (val > 300 | val < 1)
            {
                string message = TextLoader.GetText("outOfRange");
                message = string.Format(message, "1", "300");
                ErrorWriter.Write(message);
                return;
            }

            Scorerol.dataStore.settingDto.SelectRange range = GeneralStatusService.GetSelectionData().GetSortedSelectRange();

            // Writes val over the sorted selection range on track 0 with control number -3,
            // through the same ChangeEffect call the effect path uses.
            ChangeService.ChangeEffect(range.EndTiming, range.StartTiming, val, 0, -3);
            ChangeService.Commit();
        }

        public void ChangeEffect(int controlNumber)
        {
            //mask値を調べる
            List<Scorerol.dataStore.settingDto.MIDIEventCatalog> eventCatalog = GeneralStatusService.GetEventCatalog();
            Scorerol.dataStore.settingDto.MIDIEventCatalog selectedEvent = null;
            foreach (Scorerol.dataStore.settingDto.MIDIEventCatalog c in eventCatalog)
            {
                if (controlNumber != c.ControlNumber)
                    continue;
                selectedEvent = c;
                break;
            }

			if (selectedEvent != null)
			{
				// High-precision controllers allow 0 to 16383 (14 bits), and the others allow 0 to
				// 127 (7 bits).
				int bit = selectedEvent.UseHighPrecision ? 14 : 7;
				int maxVal = (1 << bit) - 1;

				if (val > maxVal | val < 0)
				{
					string message = TextLoader.GetText("outOfRange");
					message = string.Format(message, 0, maxVal);
					ErrorWriter.Write(message);
					return;
				}

				Scorerol.dataStore.settingDto.SelectRange range = GeneralStatusService.GetSelectionData().GetSortedSelectRange();
				// Applies to the currently selected track over the selected range.
				ChangeService.ChangeEffect(range.EndTiming, range.StartTiming, val, GeneralStatusService.GetSelectedTrackNumber(), controlNumber);
				ChangeService.Commit();
			}
        }
    }
}
