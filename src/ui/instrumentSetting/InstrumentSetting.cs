/*
 * Lets the user pick, in a grid, an instrument file or none for each MIDI output port now listed.
 * Load builds the choices and reads the saved port-to-file mapping. It shows a port's saved file
 * only if that file is still offered. OK merges the grid into the saved mapping, stores it, has
 * the ports reload and fires RefreshChSetting, while Cancel closes without saving. The localized
 * noFile text is both the first choice and the marker for no file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Scorerol.dataStore.settingDto;
using Scorerol.io.file;
using Scorerol.io.music;
using Scorerol.ui.common.callBack;

namespace Scorerol.ui.instrumentSetting
{
    /// <summary>
    /// MIDI出力ポートごとに、使う楽器定義ファイル(resource/instrument/*.xls)を選ぶ画面。
    /// 選ばないポートは標準の128音色になる。
    /// </summary>
    internal class InstrumentSetting : Form
    {
        private DataGridView portGrid;
        private DataGridViewTextBoxColumn portCol;
        private DataGridViewComboBoxColumn fileCol;
        private Button okButton;
        private Button cancelButton;
        private string noFile;

        public InstrumentSetting()
        {
            InitializeComponent();
        }

        private void InstrumentSetting_Load(object sender, EventArgs e)
        {
            Text = TextLoader.GetText("instrumentRegistryMenu");
            portCol.HeaderText = TextLoader.GetText("portLabel");
            fileCol.HeaderText = TextLoader.GetText("instrumentFileLabel");
            okButton.Text = TextLoader.GetText("okLabel");
            cancelButton.Text = TextLoader.GetText("cancelLabel");
            AcceptButton = okButton;
            CancelButton = cancelButton;

            noFile = TextLoader.GetText("noInstrumentFile");
            fileCol.Items.Add(noFile);
            // A null list is taken as empty, so AddRange adds nothing and IndexOf below finds
            // nothing.
            string[] files = SettingLoader.GetInstXlsList() ?? new string[0];
            fileCol.Items.AddRange(files);

            Dictionary<string, string> mapping = SettingLoader.ReadInstrumentFileMapping();
            foreach (MIDIPortCatalog port in MIDIFacade.GetPortInfo())
            {
                string file = noFile;
                // A saved name that is no longer offered falls back to noFile, since a combo
                // cell's value has to be one of its items.
                if (mapping.ContainsKey(port.Name) && Array.IndexOf(files, mapping[port.Name]) >= 0)
                {
                    file = mapping[port.Name];
                }
                // Cell 0 holds the port name and cell 1 the file; okButton_Click reads these same
                // indexes.
                portGrid.Rows.Add(port.Name, file);
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Ports not listed now (unplugged for the moment) keep their entries.
            Dictionary<string, string> mapping = SettingLoader.ReadInstrumentFileMapping();
            foreach (DataGridViewRow row in portGrid.Rows)
            {
                string file = (string)row.Cells[1].Value;
                // Choosing noFile deletes the port's entry instead of storing the marker text.
                if (file != noFile)
                {
                    mapping[(string)row.Cells[0].Value] = file;
                }
                else
                {
                    mapping.Remove((string)row.Cells[0].Value);
                }
            }
            SettingSaver.SaveInstrument(mapping);
            // The ports read their instrument lists again, and the track panels rebuild their menus.
            MIDIFacade.RefreshPortList();
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshChSetting);
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Grid edits are dropped and nothing is saved.
            Close();
        }

        private void InitializeComponent()
        {
            portGrid = new DataGridView();
            portCol = new DataGridViewTextBoxColumn();
            fileCol = new DataGridViewComboBoxColumn();
            okButton = new Button();
            cancelButton = new Button();
            ((System.ComponentModel.ISupportInitialize)portGrid).BeginInit();
            SuspendLayout();
            // portGrid
            portGrid.AllowUserToAddRows = false;
            portGrid.AllowUserToDeleteRows = false;
            portGrid.AllowUserToResizeRows = false;
            portGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            portGrid.Columns.AddRange(new DataGridViewColumn[] { portCol, fileCol });
            portGrid.Location = new System.Drawing.Point(12, 11);
            portGrid.Name = "portGrid";
            portGrid.RowTemplate.Height = 21;
            portGrid.Size = new System.Drawing.Size(500, 200);
            portGrid.TabIndex = 0;
            // portCol
            portCol.Name = "portCol";
            portCol.ReadOnly = true;
            portCol.Width = 250;
            // fileCol
            fileCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            fileCol.Name = "fileCol";
            // okButton
            okButton.Location = new System.Drawing.Point(356, 217);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 1;
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new EventHandler(okButton_Click);
            // cancelButton
            cancelButton.Location = new System.Drawing.Point(437, 217);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 2;
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new EventHandler(cancelButton_Click);
            // InstrumentSetting
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(524, 251);
            Controls.Add(portGrid);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "InstrumentSetting";
            Padding = new Padding(9, 8, 9, 8);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Load += new EventHandler(InstrumentSetting_Load);
            ((System.ComponentModel.ISupportInitialize)portGrid).EndInit();
            ResumeLayout(false);
        }
    }
}
