/*
 * Saves user settings to four files under the resource setting folder. The general settings are
 * read, changed and written back: the file is loaded into a dictionary, the window geometry,
 * language and horizontal scale are overwritten from GeneralStatusService, and the dictionary is
 * saved again. SysEx and effect catalogs are turned into text with one line per entry, and the
 * instrument dictionary is saved as given. Each save catches any exception from writing and
 * reports a localized message through ErrorWriter instead of throwing.
 */
using System;
using System.Collections.Generic;
using static Scorerol.dataStore.MusicDb;
using Scorerol.dataStore.settingDto;
using Scorerol.io.file.common;
using Scorerol.service.generalStatus;
using Scorerol.util;

namespace Scorerol.io.file {
  public class SettingSaver {

    private const String GENERAL_FILE="\\resource\\setting\\general.dat";
    private const String SYSEX_FILE="\\resource\\setting\\sysex.dat";
    private const String EFFECT_FILE="\\resource\\setting\\effect.dat";
    private const String INST_DEF_FILE="\\resource\\setting\\instrument.dat";

    public static void SaveGeneralSetting() {
      try {
        // Reading the existing file first means keys this class never sets are written back
        // unchanged.
        Dictionary<String,String> setting=FileReader.ReadSettingFile(GENERAL_FILE);
        loadWindowSize(setting);
        loadLanguage(setting);
        loadHorizontalScale(setting);
        FileSaver.Save(GENERAL_FILE,setting);
      } catch(Exception e) {
        ErrorWriter.Write(TextLoader.GetText("settingSaveFault"));
      }
    }

    #region 一対一対応な普通の設定

    /// <summary>
    /// システムの横幅などを記録
    /// </summary>
    /// <param name="resultSet"></param>
    private static void loadWindowSize(Dictionary<String,String> resultSet) {
      // Every value is stored as text, so the reader has to parse these numbers back.
      resultSet["windowWidth"]=GeneralStatusService.GetWindowWidth().ToString();
      resultSet["windowHeight"]=GeneralStatusService.GetWindowHeight().ToString();
      resultSet["windowTop"]=GeneralStatusService.GetWindowTop().ToString();
      resultSet["windowLeft"]=GeneralStatusService.GetWindowLeft().ToString();
    }

    /// <summary>
    /// 言語を記録
    /// </summary>
    /// <param name="resultSet"></param>
    private static void loadLanguage(Dictionary<String,String> resultSet) {
      resultSet["language"]=GeneralStatusService.GetLanguage();
    }

    /// <summary>
    /// 横の幅の倍率を記録
    /// </summary>
    /// <param name="resultSet"></param>
    private static void loadHorizontalScale(Dictionary<String,String> resultSet) {
      resultSet["horizontalScale"]=GeneralStatusService.GetHorizontalScale().ToString();
    }

    #endregion

    /// <summary>
    /// 音噐の定義ファイルの保存
    /// </summary>
    /// <param name="newDef"></param>
    public static void SaveInstrument(Dictionary<String,String> newDef) {
      try {
        FileSaver.Save(INST_DEF_FILE,newDef);
      } catch(Exception e) {
        ErrorWriter.Write(TextLoader.GetText("settingSaveFault"));
      }
    }

    /// <summary>
    /// シンセサイザーのsysExコマンドのための情報を書いて、ファイルに保存
    /// </summary>
    /// <param name="sysExList"></param>
    public static void SaveSysEx(List<SysExCatalog> sysExList) {
      // Each catalog becomes NameTag, a bar, then the command elements joined by spaces, and ends
      // with CRLF; a command of x and y under tag A gives "A|x y".
      String message="";
      foreach(var catalog in sysExList) {
        message+=catalog.NameTag+"|";
        foreach(var bs in catalog.Command) {
          message+=bs+" ";
        }
        // This strips the space after the last element; the guard stops an empty command from
        // cutting off the bar, so such an entry saves as "A|".
        if(catalog.Command.Length>0) {
          message=message.Remove(message.Length-1);
        }
        message+="\r\n";
      }
      // Only the write is inside the try; building the text above happens before it.
      try {
        FileSaver.Save(SYSEX_FILE,message);
      } catch(Exception e) {
        ErrorWriter.Write(TextLoader.GetText("settingSaveFault"));
      }
    }

    /// <summary>
    /// エフェクトに関する情報を保存。
    /// 精度を２倍にするかどうか。
    /// </summary>
    /// <param name="catalog"></param>
    public static void SaveEffect(List<MIDIEventCatalog> catalog) {
      String message="";
      foreach(var soe in catalog) {
        // Each line is Name, a bar, the flag 1 or 0, a comma, then ControlNumber; a high-precision
        // entry on controller 7 saves as "Name|1,7".
        String doHighP="0";
        if(soe.UseHighPrecision) {
          doHighP="1";
        }
        message+=soe.Name+"|"+doHighP+","+soe.ControlNumber.ToString()+"\r\n";
      }
      try {
        FileSaver.Save(EFFECT_FILE,message);
      } catch(Exception e) {
        ErrorWriter.Write(TextLoader.GetText("settingSaveFault"));
      }
    }
  }
}
