/*
 * Shows a small fixed dialog where the user picks a language from a drop-down list. The caller
 * passes two parallel lists: the display names fill the list, and the keys are kept. Pressing OK
 * maps the chosen row back to its key by index, hands that key to GeneralStatusService.SetLanguage
 * and closes the form. The Assembly properties read the title, version and other attributes of the
 * running assembly.
 */
namespace Scorerol.ui.languageSelecter{
	
	using System.Collections.Generic;
	using System.Windows.Forms;
	using Scorerol.io.@file;
	using Scorerol.service.generalStatus;
	
	internal class LanguageSelecter:Form{
		private System.ComponentModel.IContainer components=null;
		private ComboBox languageBox;
		private Button okButton;
		/// <summary>
		/// Parallel to the name list: row i of the drop-down selects key i, so this list must be at
		/// least as long as the name list.
		/// </summary>
		private List<string> languageKey;

		protected override void Dispose(bool disposing){
			if(disposing&&(components!=null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent(){
			this.languageBox=new System.Windows.Forms.ComboBox();
			this.okButton=new System.Windows.Forms.Button();
			this.SuspendLayout();

			this.languageBox.DropDownStyle=System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.languageBox.FormattingEnabled=true;
			this.languageBox.Location=new System.Drawing.Point(13,12);
			this.languageBox.Name="languageBox";
			this.languageBox.Size=new System.Drawing.Size(129,20);
			this.languageBox.TabIndex=0;

			this.okButton.Location=new System.Drawing.Point(67,38);
			this.okButton.Name="okButton";
			this.okButton.Size=new System.Drawing.Size(75,23);
			this.okButton.TabIndex=1;
			this.okButton.Text="OK";
			this.okButton.UseVisualStyleBackColor=true;
			this.okButton.Click+=new System.EventHandler(this.okButton_Click);

			this.AutoScaleDimensions=new System.Drawing.SizeF(6F,12F);
			this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize=new System.Drawing.Size(150,70);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.languageBox);
			this.FormBorderStyle=FormBorderStyle.FixedDialog;
			this.MaximizeBox=false;
			this.MinimizeBox=false;
			this.Name="LanguageSelecter";
			this.Padding=new System.Windows.Forms.Padding(9,8,9,8);
			this.ShowIcon=false;
			this.ShowInTaskbar=false;
			this.StartPosition=FormStartPosition.CenterParent;
			this.Text="Select language.";
			this.ResumeLayout(false);
		}
		public LanguageSelecter(List<string> languageKey,List<string> languageName){
			this.languageKey=languageKey;
			InitializeComponent();
			this.languageBox.DataSource=languageName;
			// The name list must not be empty, since selecting row 0 of an empty list throws;
			// setting AcceptButton lets Enter confirm the choice.
			this.languageBox.SelectedIndex=0;
			this.AcceptButton=this.okButton;
		}
		public string AssemblyTitle{
			get
			{
				object[] attributes=System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute),false);
				if(attributes.Length>0){
					System.Reflection.AssemblyTitleAttribute titleAttribute=(System.Reflection.AssemblyTitleAttribute)attributes[0];
					// An empty title falls through, like a missing one, to the assembly file name
					// without its extension.
					if(titleAttribute.Title!=""){
						return titleAttribute.Title;
					}
				}
				return System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
			}
		}

		public string AssemblyVersion{
			get{
				return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
		}

		public string AssemblyDescription{
			get{
				object[] attributes=System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyDescriptionAttribute),false);
				if(attributes.Length==0){
					return "";
				}
				return((System.Reflection.AssemblyDescriptionAttribute)attributes[0]).Description;
			}
		}

		public string AssemblyProduct{
			get{
				object[] attributes=System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute),false);
				if(attributes.Length==0){
					return "";
				}
				return((System.Reflection.AssemblyProductAttribute)attributes[0]).Product;
			}
		}

		public string AssemblyCopyright{
			get{
				object[] attributes=System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute),false);
				if(attributes.Length==0){
					return "";
				}
				return((System.Reflection.AssemblyCopyrightAttribute)attributes[0]).Copyright;
			}
		}

		public string AssemblyCompany{
			get{
				object[] attributes=System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute),false);
				if(attributes.Length==0){
					return "";
				}
				return((System.Reflection.AssemblyCompanyAttribute)attributes[0]).Company;
			}
		}
		private void okButton_Click(object sender,System.EventArgs e){
			// The drop-down-list style allows no typed text, so the index names a row of the bound
			// list.
			int index=languageBox.SelectedIndex;
			GeneralStatusService.SetLanguage(languageKey[index]);
			this.Close();
		}
	}
}
