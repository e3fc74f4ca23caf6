namespace Scorerol.ui.sysExRegistry
{
    partial class SysExRegistry
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SysExGrid = new System.Windows.Forms.DataGridView();
            this.TagNameCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CommandCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DoCancelButton = new System.Windows.Forms.Button();
            this.OkButton = new System.Windows.Forms.Button();
            this.sysExBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.SysExGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sysExBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // SysExGrid
            // 
            this.SysExGrid.AllowUserToResizeRows = false;
            this.SysExGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.SysExGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.TagNameCol,
            this.CommandCol});
            this.SysExGrid.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.SysExGrid.Location = new System.Drawing.Point(12, 11);
            this.SysExGrid.MultiSelect = false;
            this.SysExGrid.Name = "SysExGrid";
            this.SysExGrid.RowTemplate.Height = 21;
            this.SysExGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.SysExGrid.Size = new System.Drawing.Size(500, 232);
            this.SysExGrid.TabIndex = 0;
            // 
            // TagNameCol
            // 
            this.TagNameCol.HeaderText = "TagName";
            this.TagNameCol.MaxInputLength = 20;
            this.TagNameCol.Name = "TagNameCol";
            this.TagNameCol.Width = 150;
            // 
            // CommandCol
            // 
            this.CommandCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.CommandCol.HeaderText = "Command";
            this.CommandCol.MaxInputLength = 38;
            this.CommandCol.Name = "CommandCol";
            // 
            // DoCancelButton
            // 
            this.DoCancelButton.Location = new System.Drawing.Point(437, 249);
            this.DoCancelButton.Name = "DoCancelButton";
            this.DoCancelButton.Size = new System.Drawing.Size(75, 23);
            this.DoCancelButton.TabIndex = 1;
            this.DoCancelButton.UseVisualStyleBackColor = true;
            this.DoCancelButton.Click += new System.EventHandler(this.DoCancelButton_Click);
            // 
            // OkButton
            // 
            this.OkButton.Location = new System.Drawing.Point(356, 249);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(75, 23);
            this.OkButton.TabIndex = 2;
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // sysExBindingSource
            // 
            this.sysExBindingSource.DataSource = typeof(Scorerol.dataStore.settingDto.SysExCatalog);
            // 
            // SysExRegistry
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(524, 283);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.DoCancelButton);
            this.Controls.Add(this.SysExGrid);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SysExRegistry";
            this.Padding = new System.Windows.Forms.Padding(9, 8, 9, 8);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.SysExRegistry_Load);
            ((System.ComponentModel.ISupportInitialize)(this.SysExGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sysExBindingSource)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView SysExGrid;
        private System.Windows.Forms.BindingSource sysExBindingSource;
        private System.Windows.Forms.Button DoCancelButton;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.DataGridViewTextBoxColumn TagNameCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn CommandCol;
    }
}
