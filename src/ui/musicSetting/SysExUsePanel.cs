/*
 * Edits the song's SysEx list through a grid backed by a copy of the SYSEX table. Load fills the
 * grid from the copy. Add appends a chosen SysEx with the next order number for the selected
 * track, and Delete removes the selected rows. Only OK writes back: it rebuilds the copy from the
 * grid, passes it to ChangeService, commits, and refreshes MIDI output. Cancel closes and the song
 * keeps its list.
 */
using System;
using System.Windows.Forms;
using Scorerol.dataStore;
using Scorerol.io.file;
using Scorerol.io.music;
using Scorerol.service.generalStatus;
using Scorerol.service.music;

namespace Scorerol.ui.musicSetting
{
    /// <summary>
    /// 曲で使うSysExの一覧。登録済みのSysExをトラックごとに選び、OKで曲に書き込んで送信する。
    /// </summary>
    internal class SysExUsePanel : Form
    {
        private DataGridView sysExGrid;
        private DataGridViewTextBoxColumn orderCol;
        private DataGridViewTextBoxColumn trackCol;
        private DataGridViewTextBoxColumn commandCol;
        private Button addButton;
        private Button deleteButton;
        private Button okButton;
        private Button cancelButton;
        /// <summary>
        /// A copy, so grid edits never touch the song until okButton_Click hands it to
        /// ChangeService.
        /// </summary>
        private MusicDb.SYSEXDataTable sysExTable;

        public SysExUsePanel()
        {
            InitializeComponent();
        }

        private void SysExUsePanel_Load(object sender, EventArgs e)
        {
            Text = TextLoader.GetText("sysExSettingPanelLabel");
            orderCol.HeaderText = TextLoader.GetText("sysExOrder");
            trackCol.HeaderText = TextLoader.GetText("trackLabel");
            commandCol.HeaderText = TextLoader.GetText("sysExCommand");
            addButton.Text = TextLoader.GetText("addLabel");
            deleteButton.Text = TextLoader.GetText("deleteLabel");
            okButton.Text = TextLoader.GetText("okLabel");
            cancelButton.Text = TextLoader.GetText("cancelLabel");
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // The track number is shown and kept 1-based, as the SYSEX table holds it.
            sysExTable = DisplayService.GetSysExTableCopy();
            foreach (MusicDb.SYSEXRow row in sysExTable)
            {
                sysExGrid.Rows.Add(row.ORDER, row.TRACK_NUMBER, row.CMD_STR);
            }
            sysExGrid.Sort(new CustomComparer(SortOrder.Ascending));
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            SysExAddPanel addPanel = new SysExAddPanel();
            addPanel.ShowDialog();
            if (addPanel.IsOk)
            {
                int order = 0;
                foreach (DataGridViewRow row in sysExGrid.Rows)
                {
                    // The new order is one above the highest in the grid, or 0 when the grid is
                    // empty; orders 0 and 3 give 4.
                    order = Math.Max(order, Convert.ToInt32(row.Cells[0].Value) + 1);
                }
                // The selected track number is stored one higher, so 0 becomes 1, keeping the
                // table's 1-based numbering.
                sysExGrid.Rows.Add(order, GeneralStatusService.GetSelectedTrackNumber() + 1, addPanel.SelectedSysEx);
            }
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in sysExGrid.SelectedRows)
            {
                sysExGrid.Rows.Remove(row);
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Clearing first and adding every grid row back makes deleted rows vanish and the
            // table follow the grid's row order.
            sysExTable.Clear();
            foreach (DataGridViewRow row in sysExGrid.Rows)
            {
                MusicDb.SYSEXRow sysEx = sysExTable.NewSYSEXRow();
                // Convert.ToInt32 takes the int values that Load and Add placed in the cells.
                sysEx.ORDER = Convert.ToInt32(row.Cells[0].Value);
                sysEx.TRACK_NUMBER = Convert.ToInt32(row.Cells[1].Value);
                sysEx.CMD_STR = (string)row.Cells[2].Value;
                sysExTable.AddSYSEXRow(sysEx);
            }
            ChangeService.UpdateSysExTable(sysExTable);
            ChangeService.Commit();
            // The ports are reset so that the device gets the song's SysEx at once.
            MIDIFacade.RefreshAll();
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Closing without OK leaves the copy unused, so the song keeps its SysEx list.
            Close();
        }

        private void InitializeComponent()
        {
            sysExGrid = new DataGridView();
            orderCol = new DataGridViewTextBoxColumn();
            trackCol = new DataGridViewTextBoxColumn();
            commandCol = new DataGridViewTextBoxColumn();
            addButton = new Button();
            deleteButton = new Button();
            okButton = new Button();
            cancelButton = new Button();
            ((System.ComponentModel.ISupportInitialize)sysExGrid).BeginInit();
            SuspendLayout();
            // sysExGrid
            sysExGrid.AllowUserToAddRows = false;
            sysExGrid.AllowUserToResizeRows = false;
            sysExGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            sysExGrid.Columns.AddRange(new DataGridViewColumn[] { orderCol, trackCol, commandCol });
            sysExGrid.Location = new System.Drawing.Point(12, 11);
            sysExGrid.Name = "sysExGrid";
            sysExGrid.ReadOnly = true;
            sysExGrid.RowTemplate.Height = 21;
            sysExGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            sysExGrid.Size = new System.Drawing.Size(500, 232);
            sysExGrid.TabIndex = 0;
            // orderCol
            orderCol.Name = "orderCol";
            orderCol.Width = 60;
            // trackCol
            trackCol.Name = "trackCol";
            trackCol.Width = 60;
            // commandCol
            commandCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            commandCol.Name = "commandCol";
            // addButton
            addButton.Location = new System.Drawing.Point(12, 249);
            addButton.Name = "addButton";
            addButton.Size = new System.Drawing.Size(75, 23);
            addButton.TabIndex = 1;
            addButton.UseVisualStyleBackColor = true;
            addButton.Click += new EventHandler(addButton_Click);
            // deleteButton
            deleteButton.Location = new System.Drawing.Point(93, 249);
            deleteButton.Name = "deleteButton";
            deleteButton.Size = new System.Drawing.Size(75, 23);
            deleteButton.TabIndex = 2;
            deleteButton.UseVisualStyleBackColor = true;
            deleteButton.Click += new EventHandler(deleteButton_Click);
            // okButton
            okButton.Location = new System.Drawing.Point(356, 249);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 3;
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new EventHandler(okButton_Click);
            // cancelButton
            cancelButton.Location = new System.Drawing.Point(437, 249);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 4;
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new EventHandler(cancelButton_Click);
            // SysExUsePanel
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(524, 283);
            Controls.Add(sysExGrid);
            Controls.Add(addButton);
            Controls.Add(deleteButton);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SysExUsePanel";
            Padding = new Padding(9, 8, 9, 8);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Load += new EventHandler(SysExUsePanel_Load);
            ((System.ComponentModel.ISupportInitialize)sysExGrid).EndInit();
            ResumeLayout(false);
        }
    }
}
