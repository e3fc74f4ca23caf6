/*
 * Dialog for editing the SysEx catalog. On load it localizes the labels, loads the catalog through
 * SettingLoader and lists each entry as a name and a space-separated hex command. OK runs four
 * checks in order, stopping at the first failure with an error message. It then asks for
 * confirmation, replaces GeneralStatusService's catalog with the grid's rows, saves it and closes.
 * The row loops stop at Count - 1 to skip the grid's trailing new-entry row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Scorerol.dataStore.settingDto;
using Scorerol.io.file;
using Scorerol.service.generalStatus;
using Scorerol.util;

namespace Scorerol.ui.sysExRegistry
{
    partial class SysExRegistry : Form
    {
        public SysExRegistry()
        {
            InitializeComponent();
            this.Text = TextLoader.GetText("sysExRegistryMenu");
        }

        public string AssemblyTitle
        {
            get
            {
                // Falls back to the assembly's file name without extension when there is no title
                // attribute or its title is empty.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title != "")
                    {
                        return titleAttribute.Title;
                    }
                }
                return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public string AssemblyDescription
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        private void SysExRegistry_Load(object sender, EventArgs e)
        {
            DoCancelButton.Text = TextLoader.GetText("cancelLabel");
            OkButton.Text = TextLoader.GetText("okLabel");
            TagNameCol.HeaderText = TextLoader.GetText("sysExName");
            CommandCol.HeaderText = TextLoader.GetText("sysExCommand");

            // If the catalog cannot be loaded, the dialog closes at once; the cancel and accept
            // buttons are still assigned below.
            bool loaded = SettingLoader.LoadSysEx();
            if (!loaded)
            {
                Close();
            }
            else
            {
                putRow(SysExGrid, GeneralStatusService.GetSysExCatalog());
                SysExGrid.Sort(SysExGrid.Columns[0], ListSortDirection.Ascending);
                // Rows[0] exists even with an empty catalog, because the grid keeps a new-entry
                // row at the end.
                SysExGrid.CurrentCell = SysExGrid.Rows[0].Cells[0];
                SysExGrid.CurrentRow.Selected = true;
            }
            CancelButton = DoCancelButton;
            AcceptButton = OkButton;
        }

        /// <summary>
        /// 登録済みのSysExをグリッドに並べる
        /// </summary>
        private void putRow(DataGridView grid, List<SysExCatalog> sysExList)
        {
            foreach (SysExCatalog catalog in sysExList)
            {
                DataGridViewRow row = new DataGridViewRow();
                row.CreateCells(grid);
                row.Cells[0].Value = catalog.NameTag;
                // The cell starts null and string.Concat treats null as empty, so {F0, 41, F7}
                // becomes "F0 41 F7 " with a trailing space, which isCmdValid trims.
                foreach (string cmd in catalog.Command)
                {
                    DataGridViewCell cell = row.Cells[1];
                    cell.Value = string.Concat(cell.Value, cmd, " ");
                }
                grid.Rows.Add(row);
            }
        }

        private void DoCancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // The checks run in this order, so a row with a command but a blank name reports the
            // empty name before any command error.
            if (!isNameNotEmpty())
            {
                ErrorWriter.Write(TextLoader.GetText("emptyName"));
                return;
            }
            if (!isNameCharValid())
            {
                ErrorWriter.Write(TextLoader.GetText("invalidName"));
                return;
            }
            if (!isCmdNotEmpty())
            {
                ErrorWriter.Write(TextLoader.GetText("emptyCommand"));
                return;
            }
            if (!isCmdValid())
            {
                ErrorWriter.Write(TextLoader.GetText("invalidCommand"));
                return;
            }
            save();
        }

        private void save()
        {
            // Confirmation uses a WPF message box; any answer other than OK leaves the dialog open
            // and saves nothing.
            if (System.Windows.MessageBox.Show(TextLoader.GetText("saveConfirmMessage"),
                    TextLoader.GetText("saveConfirmTitle"),
                    System.Windows.MessageBoxButton.OKCancel) != System.Windows.MessageBoxResult.OK)
                return;

            // The stored catalog is replaced, not merged, so entries deleted from the grid are
            // dropped.
            GeneralStatusService.SetSysExCatalog(new List<SysExCatalog>());
            DataGridViewRowCollection rows = SysExGrid.Rows;
            for (int i = 0; i < rows.Count - 1; i++)
            {
                string name = (string)rows[i].Cells[0].Value;
                string cmd = (string)rows[i].Cells[1].Value;
                // Rows where either cell is null are skipped.
                if (name != null && cmd != null)
                {
                    SysExCatalog catalog = new SysExCatalog();
                    catalog.NameTag = name;
                    // Commands are stored as separate hex tokens, the same form that putRow reads
                    // back.
                    catalog.Command = cmd.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    GeneralStatusService.GetSysExCatalog().Add(catalog);
                }
            }
            SettingSaver.SaveSysEx(GeneralStatusService.GetSysExCatalog());
            Close();
        }

        /// <summary>
        /// 名前にファイル名として使えない文字が含まれていないか
        /// </summary>
        private bool isNameCharValid()
        {
            foreach (DataGridViewRow row in SysExGrid.Rows)
            {
                if (row.Cells[0].Value != null)
                {
                    string name = (string)row.Cells[0].Value;
                    // Only '|' and the backslash are rejected. This loop also visits the new-entry
                    // row, whose null value is skipped.
                    if (name.Contains("|") || name.Contains("\\"))
                        return false;
                }
            }
            return true;
        }

        private bool isNameNotEmpty()
        {
            DataGridViewRowCollection rows = SysExGrid.Rows;
            for (int i = 0; i < rows.Count - 1; i++)
            {
                string name = (string)rows[i].Cells[0].Value;
                string cmd = (string)rows[i].Cells[1].Value;
                // Fails only for a row with command text but a blank name; fully empty rows pass.
                if (string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(cmd))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// コマンドが「16進2桁 + 空白」の並びになっているか
        /// </summary>
        private bool isCmdValid()
        {
            DataGridViewRowCollection rows = SysExGrid.Rows;
            for (int i = 0; i < rows.Count - 1; i++)
            {
                string cmd = (string)rows[i].Cells[1].Value;
                // Empty commands are left to isCmdNotEmpty, which runs before this check.
                if (string.IsNullOrEmpty(cmd))
                    continue;

                // Trailing spaces are trimmed, so the trailing space that putRow adds is accepted.
                // Leading spaces fail, because position 0 must be a hex digit.
                cmd = cmd.TrimEnd(' ');
                if (cmd.Length < 2)
                    return false;
                // n bytes take 3n-1 characters, so length+1 must divide by 3: "F0 41 F7" is 8
                // characters, and 9 % 3 == 0. The column's 38-character input limit therefore fits
                // at most 13 bytes.
                if ((cmd.Length + 1) % 3 != 0)
                    return false;

                // In each group of three, positions 0 and 1 must be hex digits in either case and
                // position 2 a single space. "F0  41", with two spaces, already fails on length.
                for (int j = 0; j < cmd.Length; j += 3)
                {
                    Regex hex = new Regex("[0-9A-F]", RegexOptions.IgnoreCase);
                    if (!hex.Match(cmd[j].ToString()).Success)
                        return false;
                }
                for (int j = 1; j < cmd.Length; j += 3)
                {
                    Regex hex = new Regex("[0-9A-F]", RegexOptions.IgnoreCase);
                    if (!hex.Match(cmd[j].ToString()).Success)
                        return false;
                }
                for (int j = 2; j < cmd.Length; j += 3)
                {
                    if (cmd[j] != ' ')
                        return false;
                }
            }
            return true;
        }

        private bool isCmdNotEmpty()
        {
            DataGridViewRowCollection rows = SysExGrid.Rows;
            for (int i = 0; i < rows.Count - 1; i++)
            {
                string cmd = (string)rows[i].Cells[1].Value;
                string name = (string)rows[i].Cells[0].Value;
                // Fails for a named row with a null or empty command. A whitespace-only command
                // passes here, but it trims to nothing and then fails isCmdValid.
                if (string.IsNullOrEmpty(cmd) && !string.IsNullOrWhiteSpace(name))
                    return false;
            }
            return true;
        }
    }
}
