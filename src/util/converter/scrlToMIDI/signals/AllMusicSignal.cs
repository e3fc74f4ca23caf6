/*
 * Builds a MIDI file as bytes: GetByte writes the fixed header chunk and then adds each
 * TrackSignal's bytes in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scorerol.service.music;

namespace Scorerol.util.converter.scrlToMIDI.signals {
  /// <summary>
  /// MIDIファイルそのもの。
  /// </summary>
  public class AllMusicSignal {
    public List<TrackSignal> Tracks=new List<TrackSignal>();

    public AllMusicSignal() {
    }

    /// <summary>
    /// MIDIのバイト列を取得します。
    /// </summary>
    /// <returns></returns>
    public byte[] GetByte() {
      var result=new List<byte>();
      // The track count comes from MusicServiceBase, not from Tracks, and is cut down to one byte.
      byte trackNum=(byte)(MusicServiceBase.GetAllTracks().Count());
      int temp=144;
      // For the last two header bytes, 144/0xff is 0, so left is 0 and right is 144-0, which is
      // 144.
      byte left=(byte)(temp/0xff);
      byte right=(byte)(temp-left);
      result.Add(0x4D);
      result.Add(0x54);
      result.Add(0x68);
      result.Add(0x64);
      result.Add(0x00);
      result.Add(0x00);
      result.Add(0x00);
      result.Add(0x06);
      result.Add(0x00);
      result.Add(0x01);
      result.Add(0x00);
      result.Add(trackNum);
      result.Add(left);
      result.Add(right);
      foreach(TrackSignal track in Tracks) {
        result.AddRange(track.getTrackByteList());
      }
      return result.ToArray();
    }

  }
}
