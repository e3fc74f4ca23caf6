/*
 * Loads application settings from key/value files under resource\setting and publishes them into
 * GeneralStatusService. LoadInitData runs the startup steps in a fixed order, and the general
 * file's values sit in a static dictionary that the later steps read. The event catalog merges
 * fixed entries with user entries from the effect file, and sysex commands come from their own
 * file. Instrument lists are found per port through a mapping file and an .xls sheet, with 128
 * numbered programs as the fallback. Most read failures are caught, reported through ErrorWriter
 * and replaced by empty or default results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scorerol.dataStore.settingDto;
using Scorerol.ui.languageSelecter;
using System.Data;
using Scorerol.io.file.common;
using Scorerol.service.generalStatus;
using Scorerol.util;

namespace Scorerol.io.file{
    public class SettingLoader{
        /// <summary>
        /// Starts empty, so if the general file fails to load, every later lookup finds no key and
        /// leaves the status values as they were.
        /// </summary>
        private static Dictionary<string, string> generalSetting = new Dictionary<string,string>();

        private const string GENERAL_FILE = @"\resource\setting\general.dat";
        private const string SYSEX_FILE = @"\resource\setting\sysex.dat";
        private const string INST_FILE = @"\resource\setting\instrument.dat";
        /// <summary>
        /// Ends with a backslash so that a bare file name can be appended directly, as
        /// ReadInstExcelData does.
        /// </summary>
        private const string EXCEL_FOLDER = @"\resource\instrument\";
        private const string EFFECT_FILE = @"\resource\setting\effect.dat";

        /// <summary>
        /// The language list is set up first because loadLanguage checks the stored language
        /// against it. readGeneralSetting must run before the steps that read generalSetting. The
        /// language is chosen before LoadEventCatalog and LoadSysEx, which fetch localized text
        /// through TextLoader.GetText.
        /// </summary>
        public static void LoadInitData(){
            TextLoader.SetUpLanguageList();
            readGeneralSetting();
            loadLanguage();
            loadWindowSizeAndPos();
            readHorizontalScale();
            LoadEventCatalog();
            LoadSysEx();
            loadColorSetting();
        }

        private static void loadColorSetting() {
            GeneralStatusService.SetColorSetting(new ColorSetting());
        }

        /// <summary>
        /// Builds ten fixed entries and then appends any user entries from the effect file. It
        /// publishes the list and then re-points the selected effect at the matching new object.
        /// Fixed entries use negative control numbers for events that are not controllers, and the
        /// standard MIDI controller number for the rest.
        /// </summary>
        public static void LoadEventCatalog() {
            var cat = new List<MIDIEventCatalog>();
            var velocity = new MIDIEventCatalog();
            velocity.Name = TextLoader.GetText("velocity");
            // The value -1 marks velocity, and EffectWriter checks for -1 to switch from effect
            // writing to velocity writing.
            velocity.ControlNumber = -1;
            velocity.UseHighPrecision = false;
            velocity.IsUserAdded = false;
            cat.Add(velocity);

            var expr = new MIDIEventCatalog();
            expr.Name = TextLoader.GetText("expression");
            expr.ControlNumber = 11;
            expr.UseHighPrecision = false;
            expr.IsUserAdded = false;
            cat.Add(expr);

            var mod = new MIDIEventCatalog();
            mod.Name = TextLoader.GetText("modulation");
            mod.ControlNumber = 1;
            mod.UseHighPrecision = false;
            mod.IsUserAdded = false;
            cat.Add(mod);

            var pitch = new MIDIEventCatalog();
            pitch.Name = TextLoader.GetText("pitch");
            // Pitch is the only fixed entry with high precision, matching MIDI pitch bend, which
            // carries a 14-bit value.
            pitch.ControlNumber = -2;
            pitch.UseHighPrecision = true;
            pitch.IsUserAdded = false;
            cat.Add(pitch);

            var tempo = new MIDIEventCatalog();
            tempo.Name = TextLoader.GetText("tempo");
            tempo.ControlNumber = -3;
            tempo.UseHighPrecision = false;
            tempo.IsUserAdded = false;
            cat.Add(tempo);

            var vol = new MIDIEventCatalog();
            vol.Name = TextLoader.GetText("volume");
            vol.ControlNumber = 7;
            vol.UseHighPrecision = false;
            vol.IsUserAdded = false;
            cat.Add(vol);

            var pan = new MIDIEventCatalog();
            pan.Name = TextLoader.GetText("pan");
            pan.ControlNumber = 10;
            pan.UseHighPrecision = false;
            pan.IsUserAdded = false;
            cat.Add(pan);

            var reverb = new MIDIEventCatalog();
            reverb.Name = TextLoader.GetText("reverb");
            reverb.ControlNumber = 91;
            reverb.UseHighPrecision = false;
            reverb.IsUserAdded = false;
            cat.Add(reverb);

            var chorus = new MIDIEventCatalog();
            chorus.Name = TextLoader.GetText("chorus");
            chorus.ControlNumber = 93;
            chorus.UseHighPrecision = false;
            chorus.IsUserAdded = false;
            cat.Add(chorus);

            var soso = new MIDIEventCatalog();
            soso.Name = TextLoader.GetText("sostenuto");
            // 0x42 is controller 66, the MIDI sostenuto pedal.
            soso.ControlNumber = 0x42;
            soso.UseHighPrecision = false;
            soso.IsUserAdded = false;
            cat.Add(soso);

            // Stays null if the read throws, in which case only the ten fixed entries are
            // published.
            Dictionary<string, string> dic = null;
            try{
                dic = FileReader.ReadSettingFile(EFFECT_FILE);
            }catch{
                ErrorWriter.Write(TextLoader.GetText("effectFileReadFault"));
            }

            if (dic != null) {
                foreach (var item in dic.Keys) {
                    var value = dic[item].ToString();
                    // The key is the display name, and each value is expected as "flag,number".
                    // For example, "1,74" gives a high-precision entry with control number 74.
                    // Empty pieces are dropped, so "1,,74" still gives two parts, while values
                    // with any other part count are skipped.
                    var split = value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                    if (split.Length == 2) {
                        var name = item;
                        // Only the exact text "1" turns on high precision; any other flag means
                        // false.
                        var isHigh = (split[0] == "1");
                        var code = 0;
                        // A number that does not parse leaves code at 0, because TryParse writes 0
                        // on failure. These entries keep the IsUserAdded default of true.
                        int.TryParse(split[1], out code);

                        var newEvent = new MIDIEventCatalog();
                        newEvent.ControlNumber = code;
                        newEvent.Name = name;
                        newEvent.UseHighPrecision = isHigh;
                        cat.Add(newEvent);
                    }
                }
            }


            {
                // The selection is captured before the catalog is replaced, because the new list
                // holds new objects. It is then matched by name, control number and precision. If
                // nothing matches, the selection still refers to the old object.
                var tmp = GeneralStatusService.GetSelectedEffect();
                GeneralStatusService.SetEventCatalog(cat);
                if (tmp != null) {
                    GeneralStatusService.SetEventCatalog(cat);
                    foreach (var item in GeneralStatusService.GetEventCatalog()) {
                        if (item.UseHighPrecision == tmp.UseHighPrecision && item.Name == tmp.Name && item.ControlNumber == tmp.ControlNumber) {
                            GeneralStatusService.SetSelectedEffect(item);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null if listing the .xls files fails.
        /// </summary>
        public static string[] GetInstXlsList() {
            string[] output = null;
            try {
                output = FileReader.GetFileList(EXCEL_FOLDER, "*.xls");
            }catch(Exception){
                ErrorWriter.Write(TextLoader.GetText("xlsListLoadFault"));
            }
            return output;
        }

        /// <summary>
        /// Looks up the port name in the instrument mapping to find its .xls file. Unmapped ports,
        /// and ports whose mapping file could not be read (an empty dictionary), get the default
        /// list.
        /// </summary>
        public static List<InstrumentCatalog> ReadInstrumentList(string portName) {
            var catalog = new List<InstrumentCatalog>();
            var mapping = ReadInstrumentFileMapping();
            if (mapping.ContainsKey(portName)) {
                setExcelInstTo(catalog, mapping[portName]);
            }else {
                setDefaultInstListTo(catalog);
            }

            return catalog;
        }

        /// <summary>
        /// Adds 128 entries for program numbers 0 to 127, all with bank MSB and LSB 0, named "no.0"
        /// through "no.127".
        /// </summary>
        private static void setDefaultInstListTo(List<InstrumentCatalog> instrumentList) {
            for (int i = 0; i < 128; i++) {
                var info = new InstrumentCatalog();
                info.LSB = 0;
                info.MSB = 0;
                info.ProgramNumber = (byte)i;
                info.Name = "no." + i.ToString();
                info.Category = "-";
                instrumentList.Add(info);
            }
        }

        /// <summary>
        /// Also falls back to the default list when the sheet is unreadable or has too few columns.
        /// </summary>
        private static void setExcelInstTo(List<InstrumentCatalog> instrumentList, string excelFileName) {
            DataTable dt = ReadInstExcelData(excelFileName);
            if (dt != null) {
                for (int i = 0; i < dt.Rows.Count; i++) {
                    var info = new InstrumentCatalog();
                    var row = dt.Rows[i];
                    // Columns are read by position in the order Category, ProgramNumber, MSB, LSB,
                    // InstrumentName.
                    info.Category = row[0].ToString();
                    // The sheet's program numbers are 1-based and are stored 0-based, so 1 becomes
                    // 0 and 128 becomes 127.
                    info.ProgramNumber = (byte)(Convert.ToInt32(row[1]) - 1);
                    info.MSB = Convert.ToByte(row[2]);
                    info.LSB = Convert.ToByte(row[3]);
                    info.Name = Convert.ToString(row[4]);
                    instrumentList.Add(info);
                }
            } else {
                setDefaultInstListTo(instrumentList);
            }
        }

        public static Dictionary<string, string> ReadInstrumentFileMapping() {
            var output = new Dictionary<string, string>();
            try {
                output = FileReader.ReadSettingFile(INST_FILE);
            }catch {
                ErrorWriter.Write(TextLoader.GetText("instrumentMapLoadFault"));
            }
            return output;
        }

        public static DataTable ReadInstExcelData(string xlsFileName) {
            DataTable output = null;
            try {
                output = FileReader.ReadXlsFile(EXCEL_FOLDER + xlsFileName,
                    "Instrument",
                    new string[] { "Category", "ProgramNumber", "MSB", "LSB", "InstrumentName" });
                // A sheet with fewer than five columns counts as unreadable, and the null result
                // leads the caller to the default list.
                if (output.Columns.Count < 5) output = null;
            }catch(Exception){
                // This failure goes only to the console, not to ErrorWriter.
                System.Console.WriteLine("楽器設定の個別ファイル読み込み失敗");
            }
            return output;
        }

        /// <summary>
        /// On failure, generalSetting keeps its previous contents, which at startup is the empty
        /// dictionary.
        /// </summary>
        private static void readGeneralSetting(){
            try{
                generalSetting = FileReader.ReadSettingFile(GENERAL_FILE);
            }catch{
                ErrorWriter.Write("Failed to open setting file.");
            }
        }

        private static void readHorizontalScale() {
            if (generalSetting.ContainsKey("horizontalScale")) {
                int i;
                // A value that does not parse passes 0 to SetHorizontalScale.
                int.TryParse(generalSetting["horizontalScale"], out i);
                GeneralStatusService.SetHorizontalScale(i);
            }
        }

        private static void loadLanguage() {
            // If the stored language is missing or is not one of the known keys, the
            // LanguageSelecter is shown with the key and name lists instead.
            if (generalSetting.ContainsKey("language") && TextLoader.LanguageKeyList.Contains(generalSetting["language"])) {
                GeneralStatusService.SetLanguage(generalSetting["language"]);
            } else {
                var selecter = new LanguageSelecter(TextLoader.LanguageKeyList, TextLoader.LanguageNameList);
                selecter.ShowDialog();
            }
        }

        /// <summary>
        /// A missing key leaves that status value unchanged. A width or height of 0, or one that
        /// does not parse, falls back to 900 or 600, while top and left accept 0.
        /// </summary>
        private static void loadWindowSizeAndPos() {
            if(generalSetting.ContainsKey("windowWidth")){
                int w = 0;
                int.TryParse(generalSetting["windowWidth"], out w);
                if (w == 0) w = 900;
                GeneralStatusService.SetWindowWidth(w);
            }
            if (generalSetting.ContainsKey("windowHeight")) {
                int h = 0;
                int.TryParse(generalSetting["windowHeight"], out h);
                if(h == 0) h = 600;
                GeneralStatusService.SetWindowHeight(h);
            }

            if (generalSetting.ContainsKey("windowTop")) {
                int tp = 0;
                int.TryParse(generalSetting["windowTop"], out tp);
                GeneralStatusService.SetWindowTop(tp);
            }
            if (generalSetting.ContainsKey("windowLeft")) {
                int l = 0;
                int.TryParse(generalSetting["windowLeft"], out l);
                GeneralStatusService.SetWindowLeft(l);
            }

        }

        /// <summary>
        /// Resets the catalog to an empty list first, so a failed read leaves it empty or holding
        /// the entries added before the error. Each key becomes the name tag, and its value is
        /// split on spaces into command tokens, so "F0 41 10 F7" gives four strings. Returns false
        /// on any exception.
        /// </summary>
        public static bool LoadSysEx(){
            Dictionary<string, string> dic = new Dictionary<string, string>(); ;
            GeneralStatusService.SetSysExCatalog(new List<SysExCatalog>());
            try{
                dic = FileReader.ReadSettingFile(SYSEX_FILE);
                var keys = dic.Keys;
                foreach (string key in keys) {
                    var temp = new SysExCatalog();
                    temp.NameTag = key;
                    var tempInfo = dic[key];
                    temp.Command = tempInfo.Split(new string[]{" "},StringSplitOptions.RemoveEmptyEntries);
                    // Adds through the getter, which relies on it returning the list set at the
                    // start of this method.
                    GeneralStatusService.GetSysExCatalog().Add(temp);
                }

            }catch(Exception){
                ErrorWriter.Write(TextLoader.GetText("sysExReadFault"));
                return false;
            }

            return true;
        }
    }
}
