/*
 * Fixed-size dialog that shows the program name, file version and contact lines read from
 * application settings. It takes its caption and button label from TextLoader. The Load handler,
 * wired up in InitializeComponent, builds all of this text, so nothing is filled in until the form
 * is loaded. The close button is both the accept and the cancel button, so Enter, Escape and a
 * click all close the dialog. The assembly attribute properties read metadata through reflection,
 * each returning the first matching attribute or a fallback.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Scorerol.io.file;

namespace Scorerol.ui.softwareInfo {

	internal class SoftwareInfo : Form {

		private System.ComponentModel.IContainer components;
		private Label label;
		private System.Windows.Forms.PictureBox pictureBox;
		private Button closeButton;

		public SoftwareInfo() {
			this.InitializeComponent();
		}

		#region Assembly Attribute Accessors

		/// <summary>
		/// Falls back to the executable's file name without extension when the title attribute is
		/// missing or empty.
		/// </summary>
		public string AssemblyTitle {
            get {
                // Get all Title attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes (typeof(AssemblyTitleAttribute), false);
                // If there is at least one Title attribute
                if (attributes.Length > 0) {
                    // Select the first one
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // If it is not an empty string, return it
                    if (titleAttribute.Title != "") {
                        return titleAttribute.Title;
                    }
                }
                // If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name
                return System.IO.Path.GetFileNameWithoutExtension (Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// This is the assembly version from the assembly name, which can differ from the file
        /// version shown by the Load handler.
        /// </summary>
        public string AssemblyVersion {
            get {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string AssemblyDescription {
            get {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes (typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0) {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct {
            get {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes (typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0) {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright {
            get {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes (typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0) {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany {
            get {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes (typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0) {
                    return "";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        #endregion

		/// <summary>
		/// Reads the version from the file version resource of the loaded assembly file and joins
		/// five pieces with Environment.NewLine breaks into one label text.
		/// </summary>
		private void AboutBox1_Load(object sender, EventArgs e) {
            this.Text = TextLoader.GetText ("softwareInfoMenu");
            System.Diagnostics.FileVersionInfo ev = System.Diagnostics.FileVersionInfo.GetVersionInfo (Assembly.GetExecutingAssembly().Location);

            string part1 = "Scorerol" + Environment.NewLine;
            string part2 = "Version: " + ev.FileVersion;
            string part3 = Environment.NewLine + Environment.NewLine + "Coded by: J.Doe" + Environment.NewLine;
            string part4 = "Mail: " + Scorerol.Properties.Settings.Default.MailAddress;
            string part5 = Environment.NewLine + "URL: " + Scorerol.Properties.Settings.Default.HomePageURL;
            string abText = part1 + part2 + part3 + part4 + part5;

            this.label.Text = abText;
            this.closeButton.Text = TextLoader.GetText ("closeLabel");
            // Making the close button the CancelButton and AcceptButton maps Escape and Enter to
            // it.
            this.CancelButton = this.closeButton;
            this.AcceptButton = this.closeButton;
        }

        private void closeButton_Click (object sender, EventArgs e)
        {
            this.Close();
        }


        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// Disposes the designer's component container when it exists, then lets the base form
        /// release its controls.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose (disposing);
        }
        #endregion
        #region Designer

        /// <summary>
        /// The label's AutoSize lets its zero width grow to fit the text set later, and the picture
        /// images come from the form's resource file.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof(SoftwareInfo));
            this.label = new System.Windows.Forms.Label();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.closeButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Font = new System.Drawing.Font ("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label.Location = new System.Drawing.Point (13, 12);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size (0, 17);
            this.label.TabIndex = 0;
            // 
            // pictureBox
            // 
            this.pictureBox.Image = ((System.Drawing.Image)(resources.GetObject ("pictureBox.Image")));
            this.pictureBox.InitialImage = ((System.Drawing.Image)(resources.GetObject ("pictureBox.InitialImage")));
            this.pictureBox.Location = new System.Drawing.Point (57, 132);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size (200, 57);
            this.pictureBox.TabIndex = 1;
            this.pictureBox.TabStop = false;
            // 
            // closeButton
            // 
            this.closeButton.Location = new System.Drawing.Point (236, 204);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size (75, 23);
            this.closeButton.TabIndex = 2;
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // SoftwareInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size (323, 238);
            this.Controls.Add (this.closeButton);
            this.Controls.Add (this.pictureBox);
            this.Controls.Add (this.label);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SoftwareInfo";
            this.Padding = new System.Windows.Forms.Padding (9, 8, 9, 8);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AboutBox1";
            this.Load += new System.EventHandler(this.AboutBox1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout (false);
            this.PerformLayout();

        }
        #endregion

    }
}
