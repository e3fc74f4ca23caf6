/*
 * Builds a Standard MIDI File byte image from the song data, with one TrackSignal per track. The
 * first track also carries the conductor events: tempo, meter and key signature. Each track then
 * gets a device signal from its port name, the SysEx rows assigned to it and an instrument
 * selection at timing 0. Note on/off pairs and effect events follow, bar by bar from bar 1.
 * AllMusicSignal collects the tracks and its GetByte produces the bytes.
 */
using System.Collections.Generic;
using static Scorerol.dataStore.MusicDb;
using Scorerol.io.music;
using Scorerol.ui.common.callBack;
using Scorerol.util.converter.scrlToMIDI.signals;
using Scorerol.service.music;

namespace Scorerol.util
{
    public class MusicByteFormatter
    {
        public static byte[] ConvertToByte()
        {
            //全て取得
            AllMusicSignal allSignals = new AllMusicSignal();
            //トラック一つ一つ作成
            List<TRACKRow> tracks = MusicServiceBase.GetAllTracks();
            for(int i = 0; i < tracks.Count; i++)
            {
                TRACKRow track = tracks[i];
                TrackSignal trSignal = new TrackSignal();
                // Track 0 replaces the empty TrackSignal with the conductor track, so tempo, meter
                // and key events share the first track with that track's notes.
                if(i == 0)
                {
                    trSignal = getConductor();
                }
                //デバイスを追加
                MidiMachineSignal deviceSignal = new MidiMachineSignal(track.PORT_NAME);
                trSignal.Signals.Add(deviceSignal);
                //SysEx
                List<SYSEXRow> sysExRows = PlayService.GetAllSysEx();
                foreach(SYSEXRow sysex in sysExRows)
                {
                    // SYSEX TRACK_NUMBER is one-based against the zero-based loop index, so a row
                    // with TRACK_NUMBER 1 goes to the first track, i = 0.
                    if(sysex.TRACK_NUMBER-1 == i)
                    {
                        SysExSignal sysExSignal = new SysExSignal(sysex);
                        trSignal.Signals.Add(sysExSignal);
                    }
                }
                //音色の情報を追加
                InstSignal isSignal = new InstSignal(0, track.CH, track.INST_MSB, track.INST_LSB, track.INST_PROGRAM_NUMBER);
                trSignal.Signals.Add(isSignal);
                //Noteの情報を追加
                List<BARRow> bars = MidiService.GetAllBar();
                // Notes and effects are gathered bar by bar, and each query is bounded by that
                // bar's START_TIMING and END_TIMING.
                for (int j = 1; j < bars.Count; j++)//1 starts! Because 0 is 4/4
                {
                    BARRow bar = bars[j];
                    List <NOTERow> notes = MidiService.GetNotesOfTrack(track.TRACK_NUMBER,bar.START_TIMING,bar.END_TIMING);
                    foreach (NOTERow note in notes)
                    {
                        // Each note yields an on event at its on-timing and an off event at its
                        // off-timing on the track's channel; the byte casts keep only the low 8
                        // bits.
                        NoteOnSignal nosi = new NoteOnSignal(note.NOTE_ON_TIMING, (byte)track.CH, (byte)note.KEY, (byte)note.VELOCITY);
                        trSignal.Signals.Add(nosi);
                        NoteOffSignal nofs = new NoteOffSignal(note.NOTE_OFF_TIMING, (byte)track.CH, (byte)note.KEY);
                        trSignal.Signals.Add(nofs);
                    }
                    //Effectの情報を追加
                    List<dataStore.MusicDb.EFFECTRow> effects = MidiService.GetEffectsOfTrack(track.TRACK_NUMBER, bar.START_TIMING, bar.END_TIMING);
                    foreach (dataStore.MusicDb.EFFECTRow effect in effects)
                    {
                        // Positive effect numbers become EffectSignals and -2 becomes a
                        // PitchSignal. Zero and the other negative numbers, including -1 and -3,
                        // are skipped here, and tempo events come from MidiService.GetTempo in the
                        // conductor instead.
                        if(effect.EFFECT_NUMBER > 0)
                        {
                            EffectSignal efSignal = new EffectSignal(effect.TIMING, effect, track.CH);
                            trSignal.Signals.Add(efSignal);
                        }else if(effect.EFFECT_NUMBER == -2)
                        {
                            PitchSignal pitchSignal = new PitchSignal(effect.TIMING, effect, track.CH);
                            trSignal.Signals.Add(pitchSignal);
                        }
                    }
                }
                allSignals.Tracks.Add(trSignal);
            }
            byte[] bytes = allSignals.GetByte();
            return bytes;
        }
        /// <summary>
        /// Starts with the initial tempo at timing 0, then walks the bars from 1. It emits a meter
        /// event when METER or NOTE differs from the previous bar and a key event when HARMONEY
        /// differs, and bar 1 always emits both. Tempo effects are appended last. E.g. bars 1–3 in
        /// 3/4 and bar 4 in 6/8 give meter events at bars 1 and 4 only.
        /// </summary>
        private static TrackSignal getConductor()
        {
            TrackSignal conductorSignal = new TrackSignal();
            TempoSignal firstTempo = new TempoSignal(0,MusicServiceBase.GetInitTempo());
            conductorSignal.Signals.Add(firstTempo);
            List<BARRow> bars = MidiService.GetAllBar();
            for (int i = 1; i < bars.Count; i++)//1 starts! Because 0 is 4/4
            {
                BARRow bar = bars[i];
                BARRow preBar = bars[i-1];
                if(i == 1 || preBar.METER != bar.METER || preBar.NOTE != bar.NOTE)
                {
                    MeterSignal meterSignal = new MeterSignal(bar.START_TIMING, (byte)bar.METER, (byte)bar.NOTE);
                    conductorSignal.Signals.Add(meterSignal);
                }
                if (i == 1 || preBar.HARMONEY != bar.HARMONEY)
                {
                    HarmoneySignal harmoneySignal = new HarmoneySignal(bar.START_TIMING, bar.HARMONEY);
                    conductorSignal.Signals.Add(harmoneySignal);
                }
            }
            //Tempoの情報を追加
            List<dataStore.MusicDb.EFFECTRow> tempos = MidiService.GetTempo();
            foreach (dataStore.MusicDb.EFFECTRow tempo in tempos)
            {
                TempoSignal tempoSignal = new TempoSignal(tempo.TIMING, tempo.VALUE);
                conductorSignal.Signals.Add(tempoSignal);
            }
            return conductorSignal;
        }
    }
}
