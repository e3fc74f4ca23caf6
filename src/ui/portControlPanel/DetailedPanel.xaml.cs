/*
 * A WPF user control that shows and edits one track's settings: port, channel, instrument, pan,
 * volume, reverb, chorus, velocity and time, plus its select, visible and mute toggles.
 * RefreshChSettingView copies the track row and GeneralStatusService state into the controls. The
 * event handlers send edits back through ChangeService, commit them, and may resend MIDI state.
 * LoadComplete makes handlers return early while the constructor fills the controls, and
 * processedByUser is false during a refresh so commit and sendMIDISignal do nothing while controls
 * are set from code. The constructor registers RefreshChSettingView with VisualCallBackManager,
 * and Dispose asks it to remove that callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Scorerol.service.music;
using Scorerol.service.generalStatus;
using Scorerol.util;

namespace Scorerol.ui.portControlPanel
{
	/// <summary>
	/// DetailedPanel.xaml の相互作用ロジック
	/// </summary>
	public partial class DetailedPanel : UserControl
	{
		/// <summary>
		/// number is the zero-based track index; the radio button shows it plus one, so track 0 is
		/// labelled "1".
		/// </summary>
		public DetailedPanel(int number)
		{
			TrackNum = number;
			this.InitializeComponent();

			// Adds items "1ch" to "16ch", so item index equals the zero-based channel. refreshCh
			// relies on this when it sets SelectedIndex to track.CH, and
			// chComboBox_SelectionChanged reverses it.
			for (int i = 1; i < 17; i++)
				chComboBox.Items.Add(i.ToString() + "ch");

			this.chSelectRadioBtn.Content = (TrackNum+1).ToString();

			//画面更新
			this.RefreshChSettingView();

			sendMIDISignal();
			// Set only after the first refresh, so selection, text and check events raised while
			// the controls are first filled skip writing back to the track. refreshPortName also
			// uses this flag to bind the port list only once.
			LoadComplete = true;

			// Lets other views ask this panel to reload itself through the RefreshChSetting key.
			Scorerol.ui.common.callBack.VisualCallBackManager.Add(Scorerol.ui.common.callBack.VisualCallBackManager.Keys.RefreshChSetting, new Scorerol.ui.common.callBack.VisualCallBackManager.CallBackFunc(this.RefreshChSettingView));
		}

		public void Dispose()
		{
			Scorerol.ui.common.callBack.VisualCallBackManager.Remove(Scorerol.ui.common.callBack.VisualCallBackManager.Keys.RefreshChSetting, new Scorerol.ui.common.callBack.VisualCallBackManager.CallBackFunc(this.RefreshChSettingView));
		}
		
		/// <summary>
		/// Assigning control values raises their change handlers, which still call ChangeService.
		/// Clearing processedByUser suppresses their commit and MIDI sends, and a single
		/// sendMIDISignal runs once at the end.
		/// </summary>
		public void RefreshChSettingView()
		{
			processedByUser = false;
			this.refreshInst();
			this.refreshPortName();
			this.refreshCh();
			this.refreshButtons();
			this.refreshValues();
			processedByUser = true;
			sendMIDISignal();
		}

		/// <summary>
		/// Zero-based track index that every lookup and ChangeService call in this panel uses.
		/// </summary>
		public int TrackNum;
		private bool LoadComplete = false;
		/// <summary>
		/// Port, instrument and channel the instrument menu was last built for; refreshInst skips
		/// the rebuild when all three still match.
		/// </summary>
		private string oldPortName = null;
		private Scorerol.dataStore.settingDto.InstrumentCatalog oldInst = null;
		private int oldCh = -1;

		//画面更新 - 音色設定
		private void refreshInst()
		{
			Scorerol.dataStore.MusicDb.TRACKRow track = MusicServiceBase.GetTrack(TrackNum);
			// The port number indexes GetPortCatalog(), so the catalog order must match what
			// GetPortNumber returns.
			int portNumber =GeneralStatusService.GetPortNumber(track.PORT_NAME);

			//データベース
			List<Scorerol.dataStore.settingDto.InstrumentCatalog> instCatalog = GeneralStatusService.GetPortCatalog()[portNumber].Instruments;
			List<MenuItem> instLists = new List<MenuItem>();
			Scorerol.dataStore.settingDto.InstrumentCatalog inst = GeneralStatusService.GetInst(portNumber, track.INST_MSB, track.INST_LSB, track.INST_PROGRAM_NUMBER, track.INST_NAME);
			// With no matching catalog entry, a placeholder named "-" in category "-" is shown
			// instead.
			if (inst == null)
			{
				inst = new Scorerol.dataStore.settingDto.InstrumentCatalog();
				inst.Category = "-";
				inst.Name = "-";
			}

			if (this.oldPortName == track.PORT_NAME && this.oldInst == inst && this.oldCh == track.CH)
				return;
			this.oldInst = inst;
			this.oldPortName = track.PORT_NAME;
			this.oldCh = track.CH;

			// Groups instruments into one submenu per Category, in first-seen order. For example,
			// catalog [Piano/A, Organ/B, Piano/C] gives Piano{A, C} and Organ{B}.
			instrumentMenu.Items.Clear();
			//メニューの作成
			foreach (Scorerol.dataStore.settingDto.InstrumentCatalog i in instCatalog)
			{
				MenuItem instrument = new MenuItem();
				instrument.Header = i.Name;
				instrument.DataContext = i;
				instrument.Height = 20;
				// Ticks the entry only when all five fields match the track's current instrument.
				if (i.LSB == inst.LSB && i.MSB == inst.MSB && i.ProgramNumber == inst.ProgramNumber && i.Category == inst.Category && i.Name == inst.Name)
					instrument.IsChecked = true;
				instrument.Click += new RoutedEventHandler(instrumentMenu_Click);

				//追加済みかどうか
				bool isExist = false;

				//カテゴリ検索
				foreach (MenuItem c in instLists)
				{
					// Categories are matched by their header text, so entries with the same
					// Category string share one submenu.
					if (c.Header.ToString() != i.Category) 
						continue;
					//音色を追加
					c.Items.Add(instrument);
					isExist = true;
					break;
				}

				//追加されていない場合はカテゴリを追加
				if (!isExist)
				{
					MenuItem category = new MenuItem();
					category.Header = i.Category;
					category.HorizontalAlignment = HorizontalAlignment.Stretch;
					category.Height = 20;
					category.VerticalAlignment = VerticalAlignment.Stretch;
					category.Margin = new Thickness(0, 0, 0, 0);
					category.Padding = new Thickness(0, 0, 0, 0);
					category.Items.Add(instrument);

					instLists.Add(category);
				}
			}

			//追加
			foreach (MenuItem i in instLists)
			{
				instrumentMenu.Items.Add(i);
			}

			for (int i = 0; i < instCatalog.Count; i++)
			{
				if (instCatalog[i].ProgramNumber == inst.ProgramNumber && instCatalog[i].LSB == inst.LSB && instCatalog[i].MSB == inst.MSB && instCatalog[i].Name == inst.Name)
				{
					instrumentMenu.Header = instCatalog[i].Name;
					break;
				}
				instrumentMenu.Header = "-";
			}
			string instName = inst.Name;
			// CH is zero-based, so 9 is MIDI channel 10, and the button label gets a drum prefix.
			if (track.CH == 9)
				instName = "[10ch:Drums]" + instName;

			closeButton.Content = instName;
		}

		//画面更新 - ポート番号
		private void refreshPortName()
		{
			// The port list is bound only during the first refresh; later refreshes only move the
			// selection.
			if(!LoadComplete)
			{
				portNameComboBox.ItemsSource = GeneralStatusService.GetPortCatalog();
				portNameComboBox.DisplayMemberPath = "Name";
			}
			portNameComboBox.SelectedIndex = GeneralStatusService.GetPortNumber(MusicServiceBase.GetTrack(TrackNum).PORT_NAME);
		}

		//画面更新 - チャンネル
		private void refreshCh()
		{
			Scorerol.dataStore.MusicDb.TRACKRow track = MusicServiceBase.GetTrack(TrackNum);
			chComboBox.SelectedIndex = track.CH;
		}

		//画面更新 - ボタン群
		private void refreshButtons()
		{
			chSelectRadioBtn.IsChecked = GeneralStatusService.GetSelectedTrackNumber() == TrackNum;
			visibleCheck.IsChecked = GeneralStatusService.GetVisibleList().Contains(TrackNum);
			muteCheck.IsChecked = GeneralStatusService.GetMuteList().Contains(TrackNum);
		}

		//画面更新 - パン、表情、音量、音調、ベロシティ、時間
		private void refreshValues()
		{
			Scorerol.dataStore.MusicDb.TRACKRow track = MusicServiceBase.GetTrack(TrackNum);
			panSlider.Value = track.INIT_PAN;
			volume.Text = track.INIT_VOLUME.ToString();
			reverb.Text = track.INIT_REVERB.ToString();
			chorus.Text = track.INIT_CHORUS.ToString();
			velocity.Text = track.INIT_VELOCITY.ToString();
			time.Text = track.TIME.ToString();
		}

		//メニュー - 音色変更
		private void instrumentMenu_Click(object sender, RoutedEventArgs e)
		{
			if (this.LoadComplete == false) return;
			// DataContext holds the catalog entry attached when the menu was built.
			Scorerol.dataStore.settingDto.InstrumentCatalog ins = (Scorerol.dataStore.settingDto.InstrumentCatalog)((MenuItem)sender).DataContext;
			ChangeService.ChangeInst(TrackNum, ins);
			sendMIDISignal();
			// The refresh rebuilds the menu with the new tick and resends MIDI; commit runs after
			// it, once processedByUser is true again.
			this.RefreshChSettingView();
			commit();
		}

		//ボタン - 閉じる
		private void closeButton_Click(object sender, RoutedEventArgs e)
		{
			// Toggles the expanded section and switches the header button between the selected and
			// normal track brushes.
			if (MainPanel.Visibility == Visibility.Collapsed)
			{
				MainPanel.Visibility = Visibility.Visible;
				this.closeButton.Background = Scorerol.dataStore.settingDto.ColorSetting.SelectedTrackButtonBrush;
			}
			else
			{
				MainPanel.Visibility = Visibility.Collapsed;
				this.closeButton.Background = Scorerol.dataStore.settingDto.ColorSetting.TrackButtonBrush;
			}
		}

		//ボタン - 選択した
		private void chSelectButton_Checked(object sender, RoutedEventArgs e)
		{
			if (LoadComplete == false) return;
			Scorerol.service.generalStatus.GeneralStatusService.SetSelectedTrackNumber((byte)TrackNum);
			sendMIDISignal();

			// The score view is redrawn because the selected track changed.
			Scorerol.ui.common.callBack.VisualCallBackManager.Invoke(Scorerol.ui.common.callBack.VisualCallBackManager.Keys.RefreshScore);
		}

		//コンボボックス - ポート列の選択変更
		private void portNameComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (LoadComplete == false) return;
			Scorerol.dataStore.settingDto.MIDIPortCatalog portName = (Scorerol.dataStore.settingDto.MIDIPortCatalog)portNameComboBox.SelectedItem;
			ChangeService.ChangePort(TrackNum, portName.Name);
			commit();
			refreshInst();
			sendMIDISignal();
		}

		//コンボボックス - チャンネル列の選択変更
		private void chComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (LoadComplete == false) return;
			string chStrWithoutCh = (string)chComboBox.SelectedItem;
			// Strips the trailing "ch" and converts to zero-based: "12ch" becomes 12, which is
			// stored as channel 11.
			chStrWithoutCh = chStrWithoutCh.Remove(chStrWithoutCh.Length - 2, 2);
			ChangeService.ChangeCh(TrackNum, int.Parse(chStrWithoutCh) - 1);
			commit();
			refreshInst();
			sendMIDISignal();
		}

		//チェック - 表示
		private void visibleCheck_Click(object sender, RoutedEventArgs e)
		{
			if (LoadComplete == false) return;
			if ((bool)this.visibleCheck.IsChecked)
				GeneralStatusService.GetVisibleList().Add(TrackNum);
			else
				GeneralStatusService.GetVisibleList().Remove(TrackNum);

			Scorerol.ui.common.callBack.VisualCallBackManager.Invoke(Scorerol.ui.common.callBack.VisualCallBackManager.Keys.RefreshScore);
		}

		//チェック - ミュート
		private void muteCheck_Click(object sender, RoutedEventArgs e)
		{
			if (LoadComplete == false) return;
			if ((bool)this.muteCheck.IsChecked)
				GeneralStatusService.GetMuteList().Add(TrackNum);
			else
				GeneralStatusService.GetMuteList().Remove(TrackNum);
		}

		//スライダー - パン
		private void panSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			if (LoadComplete == false) return;
			//パンを変更
			ChangeService.ChangePan(TrackNum, (int)panSlider.Value);
			commit();
			sendMIDISignal();

			Scorerol.ui.common.callBack.VisualCallBackManager.Invoke(Scorerol.ui.common.callBack.VisualCallBackManager.Keys.RefreshScore);
		}

		//テキスト - ベロシティ
		private void velocity_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Normalises the text to a signed value within ±99 before the LoadComplete check, so
			// text set from code is formatted too. Setting Text inside this handler raises
			// TextChanged again, so normalising re-enters the handler.
			toNumeric(sender, e, 99);
			if (LoadComplete == false) return;
			ChangeService.ChangeVelocity(TrackNum, getValue((TextBox)sender));
			commit();
			sendMIDISignal();
		}

		//テキスト - ベロシティ - 0チェック
		private void velocity_LostFocus(object sender, RoutedEventArgs e)
		{
			// Keeps an empty or sign-only velocity from staying in the box once focus leaves.
			checkZeroWithPlus(sender,e);
		}

		//テキスト - 音量
		private void volume_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Volume, chorus and reverb accept only 0 to 127.
			toPlusNumeric(sender, e, 127);
			if (LoadComplete == false) return;
			ChangeService.ChangeVolume(TrackNum, getValue((TextBox)sender));
			commit();
			sendMIDISignal();

			Scorerol.ui.common.callBack.VisualCallBackManager.Invoke(Scorerol.ui.common.callBack.VisualCallBackManager.Keys.RefreshScore);
		}

		//テキスト - 音量 - 0チェック
		private void volume_LostFocus(object sender, RoutedEventArgs e)
		{
			checkZero(sender, e);
		}

		//テキスト - 音色(コーラスセンド)
		private void chorus_TextChanged(object sender, TextChangedEventArgs e)
		{
			toPlusNumeric(sender, e, 127);
			if (LoadComplete == false) return;
			ChangeService.ChangeChorus(TrackNum, getValue((TextBox)sender));
			commit();
			sendMIDISignal();

			Scorerol.ui.common.callBack.VisualCallBackManager.Invoke(Scorerol.ui.common.callBack.VisualCallBackManager.Keys.RefreshScore);
		}

		//テキスト - 音色(コーラスセンド) - 0チェック
		private void chorus_LostFocus(object sender, RoutedEventArgs e)
		{
			checkZero(sender, e);
		}

		//テキスト - 表情(リバーブセンド)
		private void reverb_TextChanged(object sender, TextChangedEventArgs e)
		{
			toPlusNumeric(sender, e, 127);
			if (LoadComplete == false) return;
			ChangeService.ChangeReverb(TrackNum, getValue((TextBox)sender));
			commit();
			sendMIDISignal();

			Scorerol.ui.common.callBack.VisualCallBackManager.Invoke(Scorerol.ui.common.callBack.VisualCallBackManager.Keys.RefreshScore);
		}

		//テキスト - 表情(リバーブセンド) - 0チェック
		private void reverb_LostFocus(object sender, RoutedEventArgs e)
		{
			checkZero(sender, e);
		}

		//テキスト - 時間
		private void time_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Time is a signed offset limited to ±999.
			toNumeric(sender, e, 999);
			if (LoadComplete == false) return;
			ChangeService.ChangeTiming(TrackNum, getValue((TextBox)sender));
			commit();
			sendMIDISignal();
		}

		//テキスト - 時間 - 0チェック
		private void time_LostFocus(object sender, RoutedEventArgs e)
		{
			checkZeroWithPlus(sender, e);
		}

		//取得
		private int getValue(TextBox textBox)
		{
			// Returns 0 when the text does not parse; a leading "+" parses normally, so "+12"
			// gives 12.
			int val;
			int.TryParse(textBox.Text, out val);
			return val;
		}

		//該当なしでプラス0を入れる
		private void checkZeroWithPlus(Object sender, RoutedEventArgs e)
		{
			TextBox textBox = (TextBox)sender;
			// A lone sign is kept while typing but becomes "+0" when focus leaves.
			if (textBox.Text.Length == 0 || textBox.Text == "-" || textBox.Text == "+")
				textBox.Text = "+0";
		}

		//該当なしで0を入れる
		private void checkZero(Object sender, RoutedEventArgs e)
		{
			TextBox textBox = (TextBox)sender;
			if (textBox.Text.Length == 0)
				textBox.Text = "0";
		}

		//数値、符号に変換
		private void toNumeric(Object sender, TextChangedEventArgs e, uint maxAbs)
		{
			// Walk-through: typing "a" at the end of "+5" fails to parse, so the added "a" is
			// removed. A bare "5" becomes "+5", and "+150" with maxAbs 99 becomes "+99". A lone
			// "+" or "-" is left alone so a sign can be typed first.
			TextBox textBox = (TextBox)sender;
			int val;
			bool ok=int.TryParse(textBox.Text, out val);

			//無効な値は切る
			if (!(textBox.Text == "-" || textBox.Text == "+"))
			{
				if (!ok)
				{
					// Only the first text change is undone. Its inserted characters are removed,
					// and the caret moves to the end.
					TextChange change = e.Changes.ToList<TextChange>()[0];
					textBox.Text = textBox.Text.Remove(change.Offset, change.AddedLength);
					textBox.SelectionStart = textBox.Text.Length;
					int.TryParse(textBox.Text, out val);
				}

				//正負がなければプラスをつける
				if (0 < textBox.Text.Length && 0 <= val && !textBox.Text.StartsWith("+"))
				{
					textBox.Text = textBox.Text.Insert(0,"+");
					textBox.SelectionStart = textBox.Text.Length;
				}

				//最大値を超えた場合
				if (0 < textBox.Text.Length && maxAbs < Math.Abs(int.Parse(textBox.Text)))
				{
					if (0 <= int.Parse(textBox.Text))
						textBox.Text = "+"+maxAbs.ToString();
					else
						textBox.Text = "-" + maxAbs.ToString();
					textBox.SelectionStart = textBox.Text.Length;
				}
			}
		}

		//正の値だけ
		private void toPlusNumeric(Object sender, TextChangedEventArgs e, uint maxAbs)
		{
			// Same cut-back of unparsable input as toNumeric, then any text starting with "-"
			// becomes "0" and values above maxAbs clamp down: "200" with maxAbs 127 becomes "127".
			TextBox textBox = (TextBox)sender;
			int val;
			bool ok = int.TryParse(textBox.Text, out val);

			//無効な値は切る
			if (!ok)
			{
				TextChange change = e.Changes.ToList<TextChange>()[0];
				textBox.Text = textBox.Text.Remove(change.Offset, change.AddedLength);
				textBox.SelectionStart = textBox.Text.Length;
			}

			if (textBox.Text.StartsWith("-"))
			{
				textBox.Text = "0";
			}

			//最大値を超えた場合
			if (0 < textBox.Text.Length && maxAbs < Math.Abs(int.Parse(textBox.Text)))
			{
				textBox.Text = maxAbs.ToString();
				textBox.SelectionStart = textBox.Text.Length;
			}
		}

		//スピンボタン
		private void ButtonSpinner_Spin(object sender, Microsoft.Windows.Controls.SpinEventArgs e)
		{
			// The spinner's content is the TextBox it steps, and the new text goes through that
			// box's TextChanged handler. For example, "+99" in the velocity box increases to
			// "100", which toNumeric clamps back to "+99".
			Microsoft.Windows.Controls.ButtonSpinner spinner = (Microsoft.Windows.Controls.ButtonSpinner)sender;
			TextBox valueTextBox = (TextBox)spinner.Content;
			int val;
			int.TryParse(valueTextBox.Text, out val);
			if (e.Direction == Microsoft.Windows.Controls.SpinDirection.Increase)
				val++;
			else
				val--;
			valueTextBox.Text = val.ToString();
		}

		//MIDI送信する
		private void sendMIDISignal()
		{
			// Resends all MIDI state only for the selected track, only when not playing, and only
			// outside a programmatic refresh.
			if (TrackNum == GeneralStatusService.GetSelectedTrackNumber() && !Scorerol.io.music.MusicPlayer.IsPlaying && processedByUser)
				Scorerol.io.music.MIDIFacade.RefreshAll();
		}

		//コミット
		private void commit() {
			if (processedByUser)
			{
				ChangeService.Commit();
			}
		}

		/// <summary>
		/// False while RefreshChSettingView is writing controls; commit and sendMIDISignal check
		/// it.
		/// </summary>
		private bool processedByUser = true;
    }
}
