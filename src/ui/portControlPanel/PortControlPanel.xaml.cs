/*
 * A WPF control that shows one DetailedPanel per track in detailedStack. Its buttons show, hide,
 * mute or unmute all tracks, add or delete a track, and move the track selection up or down.
 * Visibility and mute state are kept in GeneralStatusService lists, and after changing them the
 * handlers invoke the RefreshChSetting and RefreshScore callbacks so other views redraw. On load
 * it registers RefreshLanguage as a callback and binds the Up and Down keys to UpTr and DownTr.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Scorerol.dataStore.MusicDb;
using Scorerol.io.file;
using Scorerol.io.music;
using Scorerol.service.generalStatus;
using Scorerol.service.music;
using Scorerol.ui.common.callBack;
using Scorerol.util;

namespace Scorerol.ui.portControlPanel {
  /// <summary>
  /// PortControlPanel.xaml の相互作用ロジック
  /// </summary>
  public partial class PortControlPanel : UserControl {
    public PortControlPanel() {
      InitializeComponent();
    }

    private void UserControl_Loaded(object sender,RoutedEventArgs e) {
      VisualCallBackManager.Add(VisualCallBackManager.Keys.RefreshLanguage,RefreshLanguage);
      RefreshLanguage();
      RefreshDetailePanel();
      ShortcutKeyCallBack.AddCmd(Key.Down,true,DownTr);
      ShortcutKeyCallBack.AddCmd(Key.Up,true,UpTr);
    }

    public void RefreshDetailePanel() {
      // Panels are rebuilt only when their count differs from the track count; with equal counts
      // the existing panels are kept as they are.
      if(detailedStack.Children.Count!=MusicServiceBase.GetAllTracks().Count) {
        // Each old panel is disposed before the stack is cleared.
        foreach(UIElement moto in detailedStack.Children) {
          var mp=(DetailedPanel)moto;
          mp.Dispose();
        }
        detailedStack.Children.RemoveRange(0,detailedStack.Children.Count);
        var musics=MusicServiceBase.GetAllTracks();
        foreach(var trackRow in musics) {
          var mp=new DetailedPanel(trackRow.TRACK_NUMBER);
          detailedStack.Children.Add(mp);
        }
      }
      refreshAddDelButton();
    }

    private void dispAll_Click(object sender,RoutedEventArgs e) {
      // The list is cleared and refilled, so it ends up holding every current track number.
      GeneralStatusService.GetVisibleList().Clear();
      var tracks=MusicServiceBase.GetAllTracks();
      foreach(var track in tracks) {
        GeneralStatusService.GetVisibleList().Add(track.TRACK_NUMBER);
      }
      VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshChSetting);
      VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
    }

    private void hideAll_Click(object sender,RoutedEventArgs e) {
      GeneralStatusService.GetVisibleList().Clear();
      VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshChSetting);
      VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
    }

    private void muteAll_Click(object sender,RoutedEventArgs e) {
      GeneralStatusService.GetMuteList().Clear();
      var tracks=MusicServiceBase.GetAllTracks();
      foreach(var track in tracks) {
        GeneralStatusService.GetMuteList().Add(track.TRACK_NUMBER);
      }
      VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshChSetting);
      VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
    }

    private void unmuteAll_Click(object sender,RoutedEventArgs e) {
      GeneralStatusService.GetMuteList().Clear();
      VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshChSetting);
      VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
    }

    public void RefreshLanguage() {
      dispAll.Content=TextLoader.GetText("dipAllLabel");
      hideAll.Content=TextLoader.GetText("hideAllLabel");
      muteAll.Content=TextLoader.GetText("muteAllLabel");
      unmuteAll.Content=TextLoader.GetText("soundAllLabel");
      midiAddButton.ToolTip=TextLoader.GetText("addTrackButton");
      chDeleteButton.ToolTip=TextLoader.GetText("deleteTrackButton");
      upTrButton.ToolTip=TextLoader.GetText("selectUpperTrack");
      downTrButton.ToolTip=TextLoader.GetText("selectLowerTrack");
    }

    private void midiAddButton_Click(object sender,RoutedEventArgs e) {
      // The new track is committed before its panel is built around the returned number.
      int num=ChangeService.AddTrack();
      ChangeService.Commit();
      // Removing before adding prevents a second entry if the number was already in the visible
      // list.
      GeneralStatusService.GetVisibleList().Remove(num);
      GeneralStatusService.GetVisibleList().Add(num);
      var mp=new DetailedPanel(num);
      detailedStack.Children.Add(mp);
      refreshAddDelButton();
    }

    private void chDeleteButton_Click(object sender,RoutedEventArgs e) {
      // A selected number of -1 is refused with the localized waveTrackDelete message before the
      // user is asked to confirm.
      if(GeneralStatusService.GetSelectedTrackNumber()==-1) {
        ErrorWriter.Write(TextLoader.GetText("waveTrackDelete"));
        return;
      }
      if(MessageBox.Show(TextLoader.GetText("chDeleteConfirm"),TextLoader.GetText("confirmTitle"),MessageBoxButton.OKCancel)==
         MessageBoxResult.OK) {
        // Playback stops and all panels are disposed before the track is deleted, then the panels
        // are rebuilt from the remaining tracks.
        MusicPlayer.Stop();
        foreach(UIElement moto in detailedStack.Children) {
          var mp=(DetailedPanel)moto;
          mp.Dispose();
        }
        ChangeService.DeleteTrack(GeneralStatusService.GetSelectedTrackNumber());
        ChangeService.Commit();
        RefreshLanguage();
        detailedStack.Children.RemoveRange(0,detailedStack.Children.Count);
        var musics=MusicServiceBase.GetAllTracks();
        foreach(var trackRow in musics) {
          var mp=new DetailedPanel(trackRow.TRACK_NUMBER);
          detailedStack.Children.Add(mp);
        }
        // Selection moves to the top remaining track, cast to a byte.
        GeneralStatusService.SetSelectedTrackNumber((byte)MusicServiceBase.GetTopTrackNum());
        VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshChSetting);
        VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
        refreshAddDelButton();
      }
    }

    private void refreshAddDelButton() {
      int maximumLength=16;
      maximumLength=32;
      // The add button stays enabled while there are fewer than 32 tracks; delete needs at least
      // two, so one track is always left.
      midiAddButton.IsEnabled=MusicServiceBase.GetAllTracks().Count<maximumLength;
      if(midiAddButton.IsEnabled) {
        midiAddImage.Opacity=1;
      } else {
        // Disabled buttons show their image at half opacity.
        midiAddImage.Opacity=0.5;
      }
      chDeleteButton.IsEnabled=MusicServiceBase.GetAllTracks().Count>1;
      if(chDeleteButton.IsEnabled) {
        chDelImage.Opacity=1;
      } else {
        chDelImage.Opacity=0.5;
      }
    }

    private void upTrButton_Click(object sender,RoutedEventArgs e) {
      UpTr();
    }

    public void UpTr() {
      // When the first panel is already selected nothing happens; otherwise the panel above the
      // selected one is checked. With panel 2 of 3 selected, Up selects panel 1.
      var den=(DetailedPanel)detailedStack.Children[0];
      if(den.chSelectRadioBtn.IsChecked==true) {
        return;
      } else {
        for(int i=0;i<detailedStack.Children.Count;i++) {
          var p=(DetailedPanel)detailedStack.Children[i];
          if(p.chSelectRadioBtn.IsChecked==true&&i>0) {
            var pre=(DetailedPanel)detailedStack.Children[i-1];
            pre.chSelectRadioBtn.IsChecked=true;
            return;
          }
        }
      }
    }

    private void downTrButton_Click(object sender,RoutedEventArgs e) {
      DownTr();
    }

    public void DownTr() {
      // When the wave track is selected, Down moves to the first panel; at the last panel nothing
      // happens, and with no selection nothing changes.
      if(WaveTrack.ChSelectRadioBtn.IsChecked==true) {
        var den=(DetailedPanel)detailedStack.Children[0];
        den.chSelectRadioBtn.IsChecked=true;
        return;
      } else {
        for(int i=0;i<detailedStack.Children.Count;i++) {
          var p=(DetailedPanel)detailedStack.Children[i];
          if(p.chSelectRadioBtn.IsChecked==true&&i<detailedStack.Children.Count-1) {
            var nex=(DetailedPanel)detailedStack.Children[i+1];
            nex.chSelectRadioBtn.IsChecked=true;
            return;
          }
        }
      }
    }
  }
}
