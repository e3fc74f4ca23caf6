/*
 * Plays the score as MIDI using three dispatcher timers that share static state. Play records the
 * start position, fills a cache of note-on, note-off and effect signals from PlayService around
 * CurrentTiming, and starts the timers. The cache timer rebuilds that cache on a worker thread
 * every 50 ms. The player timer turns stopwatch time into score units, advances CurrentTiming and
 * sends the cached signals passed since its previous tick, and the third timer redraws the score.
 * The cache list is shared across threads and is only touched while its monitor is held, and Stop
 * ends playback when called directly or once CurrentTiming reaches PlayService.getLastNoteOff.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using static Scorerol.dataStore.MusicDb;
using Scorerol.dataStore.settingDto;
using Scorerol.io.music.midi.dto;
using Scorerol.io.music.midi.dto.comparer;
using Scorerol.service.generalStatus;
using Scorerol.service.music;
using Scorerol.ui.common.callBack;

namespace Scorerol.io.music
{
    public class MusicPlayer
    {
        private delegate void AsynchDelegate(object sender, EventArgs e);
        private static DispatcherTimer cacheTimer;
        private static DispatcherTimer playerTimer;
        private static DispatcherTimer rewriteTimer;

        /// <summary>
        /// The player timer runs at Send priority with a 1 ms interval, so it is dispatched ahead
        /// of other queued work. The redraw timer runs at SystemIdle, so drawing yields to
        /// everything else. None of the timers run until Play starts them.
        /// </summary>
        static MusicPlayer()
        {
            cacheTimer = new DispatcherTimer(DispatcherPriority.Normal);
            cacheTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            cacheTimer.Tick += new System.EventHandler(asyncMakeCache);

            playerTimer = new DispatcherTimer(DispatcherPriority.Send);
            playerTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            playerTimer.Tick += new System.EventHandler(playMusic);

            rewriteTimer = new DispatcherTimer(DispatcherPriority.SystemIdle);
            rewriteTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            rewriteTimer.Tick += new System.EventHandler(rewriteScore);
        }

        /// <summary>
        /// 再生経過ミリ秒
        /// </summary>
        private static System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// 再生開始時アドレス
        /// </summary>
        private static int startTiming;
        /// <summary>
        /// 再生拍数経過保存用
        /// </summary>
        private static double dTiming;
        /// <summary>
        /// 直前の再生アドレス
        /// </summary>
        private static int oldTiming = -1;
        /// <summary>
        /// 直前の再生時間
        /// </summary>
        private static long oldMilliSeconds = 0;
        /// <summary>
        /// 再生予約楽譜キャッシュ
        /// </summary>
        private static List<SignalWrapper> cache = new List<SignalWrapper>();
        /// <summary>
        /// 現在再生アドレス
        /// </summary>
        public static int CurrentTiming;
        /// <summary>
        /// テンポ
        /// </summary>
        private static int Tempo;
        /// <summary>
        /// 再生中か否か
        /// </summary>
        public static bool IsPlaying;

        /// <summary>
        /// 再生を開始します
        /// </summary>
        public static void Play()
        {
            // ポートを開く処理は負荷が高いので、再生開始時に実行しておく。単音に合わせて実行するNoteOnの中では実行しない
            MIDIFacade.RefreshAll();
            IsPlaying = true;
            startTiming = oldTiming = CurrentTiming;
            Tempo = MusicServiceBase.GetInitTempo();
            dTiming = 0;
            // The first cache is built synchronously so that the first player tick already has
            // signals to match; later rebuilds come from the cache timer.
            makeCache(null, null);
            // The restart pairs with Stop resetting oldMilliSeconds to 0, so the first tick
            // measures elapsed time from this call.
            sw.Restart();
            cacheTimer.Start();
            playerTimer.Start();
            rewriteTimer.Start();
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshEditTool);
        }

        /// <summary>
        /// キャッシュを作る
        /// </summary>
        private static void makeCache(object sender, EventArgs e)
        {
            // The monitor is held for the whole rebuild, so playMusic never sees a cleared or
            // half-filled list while this runs on a worker thread.
            try
            {
                Monitor.Enter(cache);
                cache.Clear();
                var noteOnList = PlayService.GetNoteOnCache(CurrentTiming, GeneralStatusService.GetMuteList());
                foreach (var note in noteOnList)
                {
                    cache.Add(new SignalWrapper(note, true));
                }

                var noteOffList = PlayService.GetNoteOffCache(CurrentTiming, GeneralStatusService.GetMuteList());
                foreach (var note in noteOffList)
                {
                    cache.Add(new SignalWrapper(note, false));
                }

                var effectList = PlayService.GetEffectCache(CurrentTiming, GeneralStatusService.GetMuteList());
                foreach (var eff in effectList)
                {
                    cache.Add(new SignalWrapper(eff));
                }
            }
            finally
            {
                Monitor.Exit(cache);
            }
        }

        /// <summary>
        /// タイマーで非同期処理を走らせるため、間にデリゲートを挟むメソッド
        /// </summary>
        private static void asyncMakeCache(object sender, EventArgs e)
        {
            // BeginInvoke runs makeCache on a thread-pool thread, so the table copies and filters
            // in PlayService do not block the dispatcher thread that sends notes.
            var dele = new AsynchDelegate(makeCache);
            dele.BeginInvoke(sender, e, null, null);
        }

        /// <summary>
        /// 再生処理を実行する
        /// </summary>
        private static void playMusic(object sender, EventArgs e)
        {
            if (oldMilliSeconds == -1)
            {
                oldMilliSeconds = sw.ElapsedMilliseconds;
            }
            // Progress comes from measured time rather than from counting ticks, because a 1 ms
            // timer interval is not met exactly; a late tick simply covers more milliseconds.
            var dMilliSeconds = sw.ElapsedMilliseconds - oldMilliSeconds;
            oldMilliSeconds = sw.ElapsedMilliseconds;
            // Treating Tempo as beats per minute, four beats span 48 × 12 = 576 units, so at Tempo
            // 120 each millisecond adds 576 × 120 / 240000 = 0.288 units. The total is kept as a
            // double because a per-tick integer would drop these fractions and a 1 ms step would
            // add nothing.
            dTiming += 48 * 12d * Tempo / (4 * 60 * 1000d) * dMilliSeconds;
            var newTiming = (int)(startTiming + dTiming);

            // あくまで視覚的制御なので、これは音のTimingと無関係
            if (newTiming > GeneralStatusService.GetTimingRight())
            {
                GeneralStatusService.SetTimingLeft(GeneralStatusService.GetTimingLeft() + GeneralStatusService.GetTimingScope());
            }
            else if (newTiming < GeneralStatusService.GetTimingLeft())
            {
                GeneralStatusService.SetTimingLeft(CurrentTiming);
            }

            if (newTiming != CurrentTiming)
            {
                CurrentTiming = newTiming;
                try
                {
                    // The cache is read under the same monitor, because a rebuild can be running
                    // at the same moment on the worker thread.
                    Monitor.Enter(cache);
                    var soundList = new List<SignalWrapper>();
                    foreach (var signalWrapper in cache)
                    {
                        var timing = signalWrapper.GetTiming();
                        // テンポ変更以外は追加時間ぶんずらす
                        var addTime = 0;
                        // Every signal except a tempo change (type 2 with effect -3) is delayed by
                        // its add time in milliseconds. A tempo change keeps a delta of 0 and acts
                        // at its written timing.
                        if (signalWrapper.GetSignalType() != 2 || signalWrapper.eff.EFFECT_NUMBER != -3)
                        {
                            addTime = signalWrapper.GetAddTime();
                        }
                        var delta = (int)(48 * 12d * Tempo / (4 * 60 * 1000d) * addTime);
                        // A signal fires when timing plus delta falls in [oldTiming, newTiming).
                        // For example, 100 ms at Tempo 120 gives delta (int)28.8 = 28, and with
                        // oldTiming 500 and newTiming 503 a note at 473 fires now. The half-open
                        // range keeps a signal from firing on two successive ticks.
                        if (timing >= oldTiming - delta && timing < newTiming - delta)
                        {
                            soundList.Add(signalWrapper);
                        }
                    }
                    // Signals gathered in one tick are sent in SignalWrapperComparer order rather
                    // than in cache order, which lists note-ons, then note-offs, then effects.
                    soundList.Sort(new SignalWrapperComparer());
                    // ソートしたリストを順に実行する
                    foreach (var sig in soundList)
                    {
                        switch(sig.GetSignalType()) {
                            // The note's velocity is an offset added to the track's INIT_VELOCITY
                            // and clamped to the MIDI range 0–127. For example, 120 plus 20 sends
                            // 127, and -30 plus 10 sends 0.
                            case 0:
                                var noteInfo = MusicServiceBase.GetTrack(sig.note.TRACK_NUMBER);
                                var noteNumber = (byte)sig.note.KEY;
                                var velocity = sig.note.VELOCITY + noteInfo.INIT_VELOCITY;
                                velocity = Math.Max(0, velocity);
                                velocity = Math.Min(127, velocity);
                                var noteCh = noteInfo.CH;
                                var notePortNumber = GeneralStatusService.GetPortNumber(noteInfo.PORT_NAME);
                                MIDIFacade.SoundSingleNote(notePortNumber, noteCh, noteNumber, (byte)velocity);
                                break;
                            case 1:
                                var noteOffInfo = MusicServiceBase.GetTrack(sig.note.TRACK_NUMBER);
                                var noteOffNumber = (byte)sig.note.KEY;
                                var defVelocity = 0;
                                var noteOffCh = noteOffInfo.CH;
                                var noteOffPortNumber = GeneralStatusService.GetPortNumber(noteOffInfo.PORT_NAME);
                                MIDIFacade.StopSingleNote(noteOffPortNumber, noteOffCh, noteOffNumber, (byte)defVelocity);
                                break;
                            case 2:
                                // Tempo changes are not tied to a track, so the track and port
                                // lookup is skipped for them; every other effect needs that lookup
                                // for its channel and port.
                                TRACKRow effTrack = null;
                                byte effPortNumber = 0;
                                if(sig.eff.EFFECT_NUMBER != -3) {
                                    effTrack = MusicServiceBase.GetTrack(sig.eff.TRACK_NUMBER);
                                    effPortNumber = GeneralStatusService.GetPortNumber(effTrack.PORT_NAME);
                                }
                                MIDIEventCatalog targetCatalog = null;
                                foreach(var catalog in GeneralStatusService.GetEventCatalog()) {
                                    if(sig.eff.EFFECT_NUMBER == catalog.ControlNumber) {
                                        targetCatalog = catalog;
                                        break;
                                    }
                                }
                                if (sig.eff.EFFECT_NUMBER >= 0)
                                {
                                    if (targetCatalog != null && targetCatalog.UseHighPrecision)
                                    {
                                        // High precision follows the MIDI 14-bit controller
                                        // pairing: controller n is sent together with its partner
                                        // n + 32, for example 7 with 39, along with the full
                                        // VALUE.
                                        MIDIFacade.SendLongControl(effPortNumber, (byte)effTrack.CH, (byte)sig.eff.EFFECT_NUMBER, (byte)(32 + sig.eff.EFFECT_NUMBER), sig.eff.VALUE);
                                    }
                                    else
                                    {
                                        MIDIFacade.SendShortControl(effPortNumber, (byte)effTrack.CH, (byte)sig.eff.EFFECT_NUMBER, (byte)sig.eff.VALUE);
                                    }
                                } else if (sig.eff.EFFECT_NUMBER == -3)
                                {
                                    // The new tempo takes effect from the next tick's dTiming
                                    // step; deltas already computed in this tick keep the old
                                    // tempo.
                                    Tempo = sig.eff.VALUE;
                                } else if(sig.eff.EFFECT_NUMBER == -2)
                                {
                                    // Effect numbers below 0 other than -3 and -2 send nothing in
                                    // this switch.
                                    MIDIFacade.ChangePich(effPortNumber, (byte)effTrack.CH, sig.eff.VALUE);
                                }
                                break;
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(cache);
                }
            }
            // Once playback reaches the end timing, CurrentTiming returns to the selection start
            // before Stop is called, so the next Play begins there.
            if (PlayService.getLastNoteOff() <= CurrentTiming)
            {
                CurrentTiming = GeneralStatusService.GetSelectionData().StartTiming;
                Stop();
            }

            oldTiming = newTiming;
        }

        /// <summary>
        /// 再描画させる
        /// </summary>
        private static void rewriteScore(object sender, EventArgs e)
        {
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
        }

        /// <summary>
        /// 再生を停止します
        /// </summary>
        public static void Stop()
        {
            // Stop is also called from inside a player tick. Stopping the timers there prevents
            // any further ticks, and All Notes are stopped only after the timers are halted, so no
            // later tick can start a new note.
            sw.Stop();
            IsPlaying = false;
            cacheTimer.Stop();
            oldMilliSeconds = 0;
            playerTimer.Stop();
            rewriteTimer.Stop();
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);

            MIDIFacade.StopAll();
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshEditTool);
        }
    }
}
