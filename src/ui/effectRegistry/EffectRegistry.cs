/*
 * Dialog for editing the MIDI event catalog, which playback consults to choose high-precision
 * controllers. On load it copies the catalog from GeneralStatusService into a DataTable bound to
 * the grid and makes read-only the rows that match a built-in entry. Values are checked when the
 * grid commits them and again whenever an edit ends, with problems reported through ErrorWriter.
 * After a confirmed OK, rows that are not built-in entries are written through SettingSaver, the
 * catalog is reloaded and a UI refresh callback runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Scorerol.dataStore.settingDto;
using Scorerol.io.file;
using Scorerol.service.generalStatus;
using Scorerol.ui.common.callBack;
using Scorerol.util;
using MessageBox = System.Windows.MessageBox;

namespace Scorerol.ui.effectRegistry
{
    /// <summary>
    /// MIDIイベントカタログの編集画面
    /// </summary>
    internal class EffectRegistry : System.Windows.Forms.Form
    {
        private IContainer components;
        private DataGridView registryGrid;
        private Button cancelButton;
        private Button okButton;
        /// <summary>
        /// Cells[0], Cells[1] and Cells[2] used elsewhere rely on these three columns being added
        /// in this order by InitializeComponent.
        /// </summary>
        private DataGridViewCheckBoxColumn HighPrecision;
        private DataGridViewTextBoxColumn EffectName;
        private DataGridViewTextBoxColumn ControlNumber;

        #region "情報取得"

        /// <summary>
        /// Falls back to the assembly's file name without extension when the title attribute is
        /// missing or empty. The other properties in this region return an empty string when their
        /// attribute is missing.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                // Assembly.AssemblyTitle属性の値(文字列)を取得する
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    var titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    return titleAttribute.Title != "" ? titleAttribute.Title : System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
                }

                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string AssemblyDescription
        {
            get
            {
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                return attributes.Length == 0 ? "" : ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                return attributes.Length == 0 ? "" : ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                return attributes.Length == 0 ? "" : ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                return attributes.Length == 0 ? "" : ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        #endregion

        public EffectRegistry()
        {
            InitializeComponent();
        }

        private void EffectRegistry_Load(object sender, EventArgs e)
        {
            // form及びコンポーネントの文言設定
            Text = TextLoader.GetText("effectRegistryMenu");
            HighPrecision.HeaderText = TextLoader.GetText("useHighPrecision");
            EffectName.HeaderText = TextLoader.GetText("effectName");
            ControlNumber.HeaderText = TextLoader.GetText("controlNumber");
            okButton.Text = TextLoader.GetText("okLabel");
            cancelButton.Text = TextLoader.GetText("cancelLabel");
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // grid内容設定
            var eventList = GeneralStatusService.GetEventCatalog();
            var table = new DataTable();
            // Column types are taken from the first catalog entry, so the catalog must hold at
            // least one entry. Name and ControlNumber reject DBNull, which reaches
            // registryGrid_DataError as NoNullAllowedException when such a cell is cleared.
            var highPrecisionColumn = new DataColumn("UseHighPrecision", eventList[0].UseHighPrecision.GetType());
            table.Columns.Add(highPrecisionColumn);
            var nameColumn = new DataColumn("Name", eventList[0].Name.GetType()) { AllowDBNull = false };
            table.Columns.Add(nameColumn);
            var numberColumn = new DataColumn("ControlNumber", eventList[0].ControlNumber.GetType());
            table.Columns.Add(numberColumn);
            numberColumn.AllowDBNull = false;
            foreach (var eve in eventList)
            {
                table.Rows.Add(eve.UseHighPrecision, eve.Name, eve.ControlNumber);
            }
            // Binding works through the columns' DataPropertyName values, which must match these
            // DataTable column names.
            registryGrid.DataSource = table;

            // 編集不可項目の設定
            foreach (DataGridViewRow row in registryGrid.Rows)
            {
                // int.MinValue marks a missing number cell. A value that fails TryParse yields 0
                // instead, so such a row passes only if it also has a non-empty name.
                var controlNumber = int.MinValue;
                var numberCell = row.Cells[2];
                if (numberCell.Value != null) int.TryParse(numberCell.Value.ToString(), out controlNumber);
                String eventName = null;
                var nameCell = row.Cells[1];
                if (nameCell.Value != null) eventName = nameCell.Value.ToString();
                var usehighPrecision = false;
                var highPrecisionCell = row.Cells[0];
                if (highPrecisionCell.Value != null && !(highPrecisionCell.Value is System.DBNull))
                    usehighPrecision = (bool)highPrecisionCell.Value;
                if (controlNumber > int.MinValue && !string.IsNullOrEmpty(eventName))
                {
                    var ev = new MIDIEventCatalog
                    {
                        UseHighPrecision = usehighPrecision,
                        Name = eventName,
                        ControlNumber = controlNumber
                    };
                    // ユーザー追加項目以外は編集不可にすること
                    foreach (var eve in GeneralStatusService.GetEventCatalog())
                    {
                        if (eve.IsUserAdded) continue;
                        // A row is locked only when its number, name and precision flag all equal
                        // those of a built-in, non-user-added entry; user-added entries and rows
                        // that differ in any field stay editable.
                        if (eve.ControlNumber == ev.ControlNumber && eve.Name == ev.Name
                            && eve.UseHighPrecision == ev.UseHighPrecision)
                        {
                            row.ReadOnly = true;
                        }
                    }
                }
            }
        }

        private void registryGrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // The grid raises this when a value cannot be stored in the bound column. In column 1
            // only a null name is reported. In column 2 a null gets its own message, and any other
            // failure, such as text that is not an integer, gets the invalid-number message.
            if (e.Exception != null)
            {
                if (e.ColumnIndex == 1)
                {
                    if (e.Exception is NoNullAllowedException)
                    {
                        ErrorWriter.Write(TextLoader.GetText("emptyName"));
                    }
                }
                else if (e.ColumnIndex == 2)
                {
                    if (e.Exception is NoNullAllowedException)
                    {
                        ErrorWriter.Write(TextLoader.GetText("emptyControlNumber"));
                    }
                    else
                    {
                        ErrorWriter.Write(TextLoader.GetText("invalidControlNumber"));
                    }
                }
                // Cancelling discards the pending edit, so the rejected value never reaches the
                // table.
                registryGrid.CancelEdit();
            }
        }

        private void registryGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Every row is rechecked, not only the edited one, each time an edit ends, so a row
            // that is still out of range is reported again. The check only writes messages, and
            // the value stays in the table as entered.
            foreach (DataGridViewRow row in registryGrid.Rows)
            {
                var numberCell = row.Cells[2];
                if (numberCell.Value != null)
                {
                    var numValue = 0;
                    int.TryParse(numberCell.Value.ToString(), out numValue);
                    // The accepted range is -3 through 95, which includes the negative numbers
                    // MusicPlayer uses for tempo (-3) and pitch bend (-2).
                    if (numValue < -3 || numValue > 95)
                    {
                        ErrorWriter.Write(TextLoader.GetText("invalidValueControlNumber"));
                    }
                }
                var nameCell = row.Cells[1];
                if (nameCell.Value != null)
                {
                    var valueString = nameCell.Value.ToString();
                    if (valueString.Contains('|') || valueString.Contains(','))
                    {
                        ErrorWriter.Write(TextLoader.GetText("invalidName"));
                    }
                }
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Saving and closing happen only when the confirmation returns OK; choosing Cancel
            // leaves the dialog open with its edits.
            if (MessageBox.Show(TextLoader.GetText("saveConfirmMessage"), TextLoader.GetText("saveConfirmTitle"), System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
            {
                save();
                Close();
            }
        }

        private void save()
        {
            // Rows are rebuilt from the grid the same way as in EffectRegistry_Load, so rows
            // lacking a number value or a name are dropped.
            var list = new List<MIDIEventCatalog>();
            foreach (DataGridViewRow row in registryGrid.Rows)
            {
                var controlNumber = int.MinValue;
                var numberCell = row.Cells[2];
                if (numberCell.Value != null) int.TryParse(numberCell.Value.ToString(), out controlNumber);
                String eventName = null;
                var nameCell = row.Cells[1];
                if (nameCell.Value != null) eventName = nameCell.Value.ToString();
                var usehighPrecision = false;
                var highPrecisionCell = row.Cells[0];
                if (highPrecisionCell.Value != null && !(highPrecisionCell.Value is System.DBNull))
                    usehighPrecision = (bool)highPrecisionCell.Value;
                if (controlNumber > int.MinValue && !string.IsNullOrEmpty(eventName))
                {
                    var ev = new MIDIEventCatalog
                    {
                        UseHighPrecision = usehighPrecision,
                        Name = eventName,
                        ControlNumber = controlNumber
                    };
                    // ユーザー追加項目以外は保存対象外
                    foreach (var eve in GeneralStatusService.GetEventCatalog())
                    {
                        // Rows that match a built-in entry on all three fields have IsUserAdded
                        // cleared. Only rows whose IsUserAdded is still set after this check are
                        // added to the saved list.
                        if (eve.IsUserAdded) continue;
                        if (eve.ControlNumber == ev.ControlNumber && eve.Name == ev.Name
                            && eve.UseHighPrecision == ev.UseHighPrecision)
                        {
                            ev.IsUserAdded = false;
                        }
                    }
                    if (ev.IsUserAdded)
                    {
                        list.Add(ev);
                    }
                }
            }
            // After saving, the catalog is reloaded through SettingLoader and the RefreshLanguage
            // callbacks run.
            SettingSaver.SaveEffect(list);
            SettingLoader.LoadEventCatalog();
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshLanguage);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the grid with one check-box column and two text columns bound by
        /// DataPropertyName. It limits control-number input to three characters, which fits both -3
        /// and 95, and wires the load, end-edit, data-error and OK click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            registryGrid = new DataGridView();
            HighPrecision = new DataGridViewCheckBoxColumn();
            EffectName = new DataGridViewTextBoxColumn();
            ControlNumber = new DataGridViewTextBoxColumn();
            cancelButton = new Button();
            okButton = new Button();
            ((ISupportInitialize)registryGrid).BeginInit();
            SuspendLayout();
            // registryGrid
            registryGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            registryGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            registryGrid.Columns.AddRange(new DataGridViewColumn[] { HighPrecision, EffectName, ControlNumber });
            registryGrid.Location = new Point(13, 12);
            registryGrid.Name = "registryGrid";
            registryGrid.RowTemplate.Height = 21;
            registryGrid.Size = new Size(410, 202);
            registryGrid.TabIndex = 0;
            registryGrid.CellEndEdit += new DataGridViewCellEventHandler(registryGrid_CellEndEdit);
            registryGrid.DataError += new DataGridViewDataErrorEventHandler(registryGrid_DataError);
            // HighPrecision
            HighPrecision.DataPropertyName = "UseHighPrecision";
            HighPrecision.HeaderText = "";
            HighPrecision.Name = "HighPrecision";
            HighPrecision.Resizable = DataGridViewTriState.True;
            HighPrecision.SortMode = DataGridViewColumnSortMode.Automatic;
            // EffectName
            EffectName.DataPropertyName = "Name";
            EffectName.HeaderText = "";
            EffectName.Name = "EffectName";
            // ControlNumber
            ControlNumber.DataPropertyName = "ControlNumber";
            ControlNumber.HeaderText = "";
            ControlNumber.MaxInputLength = 3;
            ControlNumber.Name = "ControlNumber";
            // cancelButton
            cancelButton.Location = new Point(348, 227);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 1;
            cancelButton.UseVisualStyleBackColor = true;
            // okButton
            okButton.Location = new Point(267, 226);
            okButton.Name = "okButton";
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 2;
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new EventHandler(okButton_Click);
            // EffectRegistry
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(435, 261);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            Controls.Add(registryGrid);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "EffectRegistry";
            Padding = new Padding(9, 8, 9, 8);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "EffectRegistry";
            Load += new EventHandler(EffectRegistry_Load);
            ((ISupportInitialize)registryGrid).EndInit();
            ResumeLayout(false);
        }
    }
}
