/*
 * Keeps the selection state of note and effect rows in the shared database held by StaticStore,
 * along with a static clipboard of copied rows. The Select methods set IS_SELECTED on matching
 * live rows, and UnselectAll clears it. Copy snapshots the flagged rows into two static lists,
 * which the getters expose and DeleteCopyedTrack prunes by track. All state is static, so every
 * caller shares one selection and one clipboard.
 */
using System.Data;

namespace Scorerol.service.generalStatus {
    public class SelectService : Scorerol.service.music.MusicServiceBase {

        /// <summary>
        /// Holds rows from a DataTable.Copy() snapshot, so later edits to the live NOTE table do
        /// not reach them.
        /// </summary>
        static System.Collections.Generic.List<Scorerol.dataStore.MusicDb.NOTERow> copyedNotes = new System.Collections.Generic.List<Scorerol.dataStore.MusicDb.NOTERow>();

        static System.Collections.Generic.List<Scorerol.dataStore.MusicDb.EFFECTRow> copyedEffects = new System.Collections.Generic.List<Scorerol.dataStore.MusicDb.EFFECTRow>();

        static public System.Collections.Generic.List<Scorerol.dataStore.MusicDb.NOTERow> GetSelectedNote() {
            var selectedNote = Scorerol.dataStore.StaticStore.DbInstance.NOTE.Where <Scorerol.dataStore.MusicDb.NOTERow>(note => note.IS_SELECTED);
            // Returns a new list on each call, so changing its membership leaves the table
            // untouched.
            return System.Linq.Enumerable.ToList <Scorerol.dataStore.MusicDb.NOTERow>(selectedNote);
        }

        static public System.Collections.Generic.List<Scorerol.dataStore.MusicDb.EFFECTRow> getSelectedEffect() {
            var selectedEffect = Scorerol.dataStore.StaticStore.DbInstance.EFFECT.Where <Scorerol.dataStore.MusicDb.EFFECTRow>(eff => eff.IS_SELECTED);
            return System.Linq.Enumerable.ToList <Scorerol.dataStore.MusicDb.EFFECTRow>(selectedEffect);
        }

        static public void UnselectAll() {
            // The identity Select simply enumerates every row so that each flag can be reset.
            var notes = Scorerol.dataStore.StaticStore.DbInstance.NOTE.Select(note => note);
            foreach (var n in notes) {
                n.IS_SELECTED = false;
            }

            var effectDatas = Scorerol.dataStore.StaticStore.DbInstance.EFFECT.Select(eff => eff);
            foreach (var x in effectDatas) {
                x.IS_SELECTED = false;
            }
        }

        static public void SelectNote(int startTiming, int endTiming, int startNote, int endNote, bool restlictToSelectedTrack, int trackNum) {
            // Selection is additive, and earlier selections stay set. A note matches if its span
            // overlaps the timing range in any of four ways: it starts in [start,end), it ends in
            // (start,end], it covers the whole range, or it lies inside it. For example, with
            // range 100–200, a note from 50 to 150 matches because its end falls in range. Its
            // pitch, KEY minus CHROMATIC_TYPE, must lie in [startNote,endNote] inclusive.
            var query = Scorerol.dataStore.StaticStore.DbInstance.NOTE.Where(
                note => (((note.TRACK_NUMBER == trackNum) || !restlictToSelectedTrack) && ((((((note.NOTE_ON_TIMING >= startTiming) && (note.NOTE_ON_TIMING < endTiming)) || ((note.NOTE_OFF_TIMING > startTiming) && (note.NOTE_OFF_TIMING <= endTiming))) || ((note.NOTE_ON_TIMING <= startTiming) && (note.NOTE_OFF_TIMING >= endTiming))) || ((note.NOTE_ON_TIMING >= startTiming) && (note.NOTE_OFF_TIMING <= endTiming))) && (((note.KEY - note.CHROMATIC_TYPE) >= startNote) && ((note.KEY - note.CHROMATIC_TYPE) <= endNote))))
                );
            foreach (var n in query) {
                n.IS_SELECTED = true;
            }
        }

        static public void SelectEffect(int startTiming, int endTiming, int startVal, int endVal, bool restlictToSelectedTrack, int trackNum, int effectNum, bool selectAllEffType) {
            // Effects with EFFECT_NUMBER -3 skip the track filter when effectNum is also -3.
            // TIMING must lie in [start,end) and VALUE in [startVal,endVal] inclusive. The
            // selectAllEffType flag ignores effectNum.
            var query = Scorerol.dataStore.StaticStore.DbInstance.EFFECT.Where(
                eff => (((((eff.TRACK_NUMBER == trackNum) || (!restlictToSelectedTrack || ((eff.EFFECT_NUMBER == -3) && (effectNum == -3)))) && ((eff.EFFECT_NUMBER == effectNum) || selectAllEffType) && ((eff.TIMING >= startTiming) && (eff.TIMING < endTiming))) && (eff.VALUE >= startVal)) && (eff.VALUE <= endVal))
                );
            foreach (var n in query) {
                n.IS_SELECTED = true;
            }
        }

        static public void Copy() {
            // Clearing first means each Copy replaces the clipboard instead of adding to it.
            copyedNotes.Clear();
            copyedEffects.Clear();
            // The copied rows keep their IS_SELECTED values, so the clipboard rows stay flagged.
            var dummyNote = ((Scorerol.dataStore.MusicDb.NOTEDataTable)(Scorerol.dataStore.StaticStore.DbInstance.NOTE.Copy()));
            var selectedNote = dummyNote.Where <Scorerol.dataStore.MusicDb.NOTERow>(note => note.IS_SELECTED);
            foreach (var n in selectedNote) {
                copyedNotes.Add(n);
            }

            var dummyEffect = ((Scorerol.dataStore.MusicDb.EFFECTDataTable)(Scorerol.dataStore.StaticStore.DbInstance.EFFECT.Copy()));
            var selectedEffect = dummyEffect.Where <Scorerol.dataStore.MusicDb.EFFECTRow>(eff => eff.IS_SELECTED);
            foreach (var a in selectedEffect) {
                copyedEffects.Add(a);
            }
        }

        /// <summary>
        /// Returns the stored list itself, so callers that modify it change the clipboard.
        /// </summary>
        static public System.Collections.Generic.List<Scorerol.dataStore.MusicDb.NOTERow> GetCopyedNotes() {
            return copyedNotes;
        }

        static public System.Collections.Generic.List<Scorerol.dataStore.MusicDb.EFFECTRow> GetCopyedEffects() {
            return copyedEffects;
        }

        static public void DeleteCopyedTrack(int track) {
            // Matches are gathered first because removing from a List during its foreach throws
            // InvalidOperationException.
            var selectedNote = new System.Collections.Generic.List<Scorerol.dataStore.MusicDb.NOTERow>();
            foreach (var n in copyedNotes) {
                if ((n.TRACK_NUMBER == track)) {
                    selectedNote.Add(n);
                }
            }

            foreach (var note in selectedNote) {
                copyedNotes.Remove(note);
            }

            var selectedEffect = new System.Collections.Generic.List<Scorerol.dataStore.MusicDb.EFFECTRow>();
            foreach (var eff in copyedEffects) {
                if ((eff.TRACK_NUMBER == track)) {
                    selectedEffect.Add(eff);
                }
            }

            foreach (var effect in selectedEffect) {
                copyedEffects.Remove(effect);
            }
        }
    }
}
