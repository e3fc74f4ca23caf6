namespace Scorerol.ui.musicSetting {
  partial class SysExAddPanel {
    private System.ComponentModel.IContainer components=null;

    protected override void Dispose(bool disposing) {
      if(disposing&&(components!=null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent() {
      this.okButton=new System.Windows.Forms.Button();
      this.cancelButton=new System.Windows.Forms.Button();
      this.sysExList=new System.Windows.Forms.ComboBox();
      this.SuspendLayout();
      // 
      // okButton
      // 
      this.okButton.Location=new System.Drawing.Point(121,37);
      this.okButton.Name="okButton";
      this.okButton.Size=new System.Drawing.Size(75,23);
      this.okButton.TabIndex=1;
      this.okButton.UseVisualStyleBackColor=true;
      this.okButton.Click+=new System.EventHandler(this.okButton_Click);
      // 
      // cancelButton
      // 
      this.cancelButton.Location=new System.Drawing.Point(202,37);
      this.cancelButton.Name="cancelButton";
      this.cancelButton.Size=new System.Drawing.Size(75,23);
      this.cancelButton.TabIndex=2;
      this.cancelButton.UseVisualStyleBackColor=true;
      this.cancelButton.Click+=new System.EventHandler(this.cancelButton_Click);
      // 
      // sysExList
      // 
      this.sysExList.DropDownStyle=System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.sysExList.FormattingEnabled=true;
      this.sysExList.Location=new System.Drawing.Point(12,7);
      this.sysExList.Name="sysExList";
      this.sysExList.Size=new System.Drawing.Size(265,20);
      this.sysExList.TabIndex=3;
      // 
      // SysExAddPanel
      // 
      this.AutoScaleDimensions=new System.Drawing.SizeF(6F,12F);
      this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize=new System.Drawing.Size(289,71);
      this.Controls.Add(this.sysExList);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.okButton);
      this.FormBorderStyle=System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox=false;
      this.MinimizeBox=false;
      this.Name="SysExAddPanel";
      this.Padding=new System.Windows.Forms.Padding(9,8,9,8);
      this.ShowIcon=false;
      this.ShowInTaskbar=false;
      this.StartPosition=System.Windows.Forms.FormStartPosition.CenterParent;
      this.Load+=new System.EventHandler(this.SysExAddPanel_Load);
      this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.ComboBox sysExList;
  }
}
