/*
 * Plays WAV data held in memory asynchronously through winmm's PlaySound with SND_MEMORY. The
 * bytes are copied into a private buffer that is pinned with a GCHandle, so the address passed to
 * PlaySound stays valid while the sound plays. Starting a new sound first stops the previous one.
 * StopWaveSound purges playback and releases the pin, and a non-null waveBuffer marks that a
 * handle is currently held.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Scorerol.wave
{
    /// <summary>WAV形式のファイルを再生するためのクラスです。</summary>
    public class WavePlayer
    {   
        [DllImport("winmm.dll" )]
        private static extern bool PlaySound(IntPtr pszSound, IntPtr hmod, PlaySoundFlags fdwSound);

        // PlaySound関数のフラグ
        public enum PlaySoundFlags : int
        {
            SND_SYNC = 0x0000,
            SND_ASYNC = 0x0001,
            SND_NODEFAULT = 0x0002,
            SND_MEMORY = 0x0004,
            SND_LOOP = 0x0008,
            SND_NOSTOP = 0x0010,
            SND_NOWAIT = 0x00002000,
            SND_ALIAS = 0x00010000,
            SND_ALIAS_ID = 0x00110000,
            SND_FILENAME = 0x00020000,
            SND_RESOURCE = 0x00040004,
            SND_PURGE = 0x0040,
            SND_APPLICATION = 0x0080,
        }

        /// <summary>WAV形式のデータを非同期で再生します。</summary>
        /// <param name="wave">WAV形式のデータ。</param>
        public void PlayWaveSound(byte[] wave)
        {
            // Wraps the caller's array read-only; the copy below is separate from that array.
            MemoryStream ms = new MemoryStream(wave, 0, wave.Length, false, true);

            // 前回使ったバッファを削除していないなら、ここで
            // 削除しておく
            if (this.waveBuffer != null)
                this.StopWaveSound();

            // 読み込んだWaveファイルをバッファより(あるいはMemoryStreamより)1バイトずつ内部に作成したBufferに
            // 移す。内部バッファのポインタを取得
            this.waveBuffer = new byte[ms.Length];

            // A single Read copies the whole array, since the buffer length equals the stream
            // length.
            ms.Read(this.waveBuffer, 0, (int)this.waveBuffer.Length);

            // エンジンに内部バッファのポインタを教える
            this.gcHandle = GCHandle.Alloc(this.waveBuffer, GCHandleType.Pinned);

            // 音を鳴らす
            PlaySound(this.gcHandle.AddrOfPinnedObject(), IntPtr.Zero, PlaySoundFlags.SND_ASYNC | PlaySoundFlags.SND_MEMORY);
        }

        /// <summary>PlayWaveSoundメソッドで再生したWAV形式のファイルを停止します。</summary>
        public void StopWaveSound()
        {
            // PlayWaveSoundメソッドなどで再生していない時はここで
            // 復帰。Disposeで複数回呼ばれるかもしれないため。
            if (this.waveBuffer == null)
                return;

            // サウンドを停止する
            PlaySound(IntPtr.Zero, IntPtr.Zero, PlaySoundFlags.SND_PURGE);

            // バッファを開放
            this.gcHandle.Free();
            // Clearing the buffer reference makes later calls return early, so the handle is never
            // freed twice.
            this.waveBuffer = null;
        }

        /// <summary>A player dropped while it still plays stops the sound and unpins its buffer.</summary>
        ~WavePlayer()
        {
            this.StopWaveSound();
        }

        /// <summary>
        /// Valid only while waveBuffer is non-null.
        /// </summary>
        private GCHandle gcHandle;
        private byte[] waveBuffer;
    }
}
