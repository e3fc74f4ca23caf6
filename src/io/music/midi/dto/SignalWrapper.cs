/*
 * Wraps a note-on, a note-off or an effect row behind one interface, so each can report its timing
 * and its track's TIME value.
 */
using System;
using Scorerol.io.music.midi.dto;
using static Scorerol.dataStore.MusicDb;
using Scorerol.service.music;

namespace Scorerol.io.music.midi.dto{
    public class SignalWrapper{
        /// <summary>
        /// Set only by the constructors: 0 for note-on, 1 for note-off, 2 for effect. It decides
        /// which row and which field the getters read.
        /// </summary>
        private Int32 type;
        public NOTERow note;
        public EFFECTRow eff;

        /// <summary>
        /// Only one of note and eff is assigned by either constructor.
        /// </summary>
        public SignalWrapper(NOTERow note, bool isNoteOn) {
            this.note = note;
            if (isNoteOn) {
                this.type = 0;
            }else {
                this.type = 1;
            }
        }

        public SignalWrapper(EFFECTRow eff) {
            this.eff = eff;
            this.type = 2;
        }

        /// <summary>
        /// A note-on and a note-off wrapping the same row return NOTE_ON_TIMING and NOTE_OFF_TIMING
        /// respectively.
        /// </summary>
        public Int32 GetTiming() {
            var tmg = 0;
            switch(type){
                case 0:
                    tmg = this.note.NOTE_ON_TIMING;
                    break;
                case 1:
                    tmg = this.note.NOTE_OFF_TIMING;
                    break;
                case 2:
                    tmg = this.eff.TIMING;
                    break;
            }
            return tmg;
        }

        public Int32 GetSignalType() {
            return this.type;
        }

        /// <summary>
        /// Although the variable is named tmg, the switch picks a track number. The result is the
        /// TIME of that track, taken from MusicServiceBase.GetTrack.
        /// </summary>
        public Int32 GetAddTime() {
            var tmg = 0;
            switch (type) {
                case 0:
                    tmg = this.note.TRACK_NUMBER;
                    break;
                case 1:
                    tmg = this.note.TRACK_NUMBER;
                    break;
                case 2:
                    tmg = this.eff.TRACK_NUMBER;
                    break;
            }

            var track = MusicServiceBase.GetTrack(tmg);
            return track.TIME;
        }
    }
}
