/*
 * Dialog that reads an integer and a mode, builds the matching IValueChangerLogic, and applies it
 * to the lane selected in GeneralStatusService: velocity, tempo or a controller number. Load fills
 * the captions from TextLoader. When the selected lane is not velocity, Load leaves only the fixed
 * mode enabled and checked. OK reports a non-integer through ErrorWriter and keeps the dialog
 * open; otherwise it applies the change, asks the score and tempo views to redraw, and closes.
 */
using System;
using System.Windows.Forms;
using Scorerol.io.file;
using Scorerol.service.generalStatus;
using Scorerol.ui.common.callBack;
using Scorerol.util;

namespace Scorerol.ui.valueChanger
{
    /// <summary>
    /// 選択範囲の値を一括で変える画面。加算、乗算(%)、ランダム、固定の中から選び、
    /// エフェクト欄で選ばれているもの(ベロシティ、テンポ、コントローラ)に適用する。
    /// </summary>
    internal class ValueChanger : Form
    {
        private Label valueLabel;
        private TextBox valueBox;
        private RadioButton addRadio;
        private RadioButton multiplyRadio;
        private RadioButton randomRadio;
        private RadioButton fixRadio;
        private Button okButton;
        private Button cancelButton;

        public ValueChanger()
        {
            InitializeComponent();
        }

        private void ValueChanger_Load(object sender, EventArgs e)
        {
            Text = TextLoader.GetText("changeValueButton");
            valueLabel.Text = TextLoader.GetText("valueLabel");
            addRadio.Text = TextLoader.GetText("addMode");
            multiplyRadio.Text = TextLoader.GetText("multiplyMode");
            randomRadio.Text = TextLoader.GetText("randomMode");
            fixRadio.Text = TextLoader.GetText("fixMode");
            okButton.Text = TextLoader.GetText("okLabel");
            cancelButton.Text = TextLoader.GetText("cancelLabel");
            // Enter clicks OK and Esc clicks Cancel.
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // Adding, multiplying and randomising apply to velocity only; tempo and controllers can only be set.
            if (GeneralStatusService.GetSelectedEffect().ControlNumber != -1)
            {
                addRadio.Enabled = false;
                multiplyRadio.Enabled = false;
                randomRadio.Enabled = false;
                fixRadio.Checked = true;
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            int value;
            // Only whole numbers parse. For example, "64" gives 64, while "6.4" or an empty box
            // shows the invalidValue message and changes nothing.
            if (!int.TryParse(valueBox.Text, out value))
            {
                ErrorWriter.Write(TextLoader.GetText("invalidValue"));
                return;
            }

            // The checked radio picks the logic, and the fixed mode is the fallback, so it is the
            // one used once Load has disabled the others.
            IValueChangerLogic logic;
            if (addRadio.Checked)
            {
                logic = new ValueAdder(value);
            }
            else if (multiplyRadio.Checked)
            {
                logic = new ValueMultiplyer(value);
            }
            else if (randomRadio.Checked)
            {
                logic = new ValueRandomizer(value);
            }
            else
            {
                logic = new ValueFixer(value);
            }

            // -1 is the velocity lane and -3 the tempo lane; any other number is a controller.
            int controlNumber = GeneralStatusService.GetSelectedEffect().ControlNumber;
            if (controlNumber == -1)
            {
                logic.ChangeVelocity();
            }
            else if (controlNumber == -3)
            {
                logic.ChangeTempo();
            }
            else
            {
                logic.ChangeEffect(controlNumber);
            }

            // Both the score view and the tempo view are told to redraw, whichever lane was
            // changed.
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshScore);
            VisualCallBackManager.Invoke(VisualCallBackManager.Keys.RefreshTempo);
            // Closing a form opened with Show also disposes it.
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lays out the value box, the four radios stacked 22 pixels apart and the two buttons.
        /// Captions stay empty until Load sets them, and the add mode starts checked.
        /// </summary>
        private void InitializeComponent()
        {
            valueLabel = new Label();
            valueBox = new TextBox();
            addRadio = new RadioButton();
            multiplyRadio = new RadioButton();
            randomRadio = new RadioButton();
            fixRadio = new RadioButton();
            okButton = new Button();
            cancelButton = new Button();
            SuspendLayout();
            // valueLabel
            valueLabel.Location = new System.Drawing.Point(12, 15);
            valueLabel.Name = "valueLabel";
            valueLabel.Size = new System.Drawing.Size(80, 20);
            // valueBox
            valueBox.Location = new System.Drawing.Point(98, 12);
            valueBox.Name = "valueBox";
            valueBox.Size = new System.Drawing.Size(100, 19);
            valueBox.TabIndex = 0;
            valueBox.Text = "0";
            // addRadio
            addRadio.Checked = true;
            addRadio.Location = new System.Drawing.Point(12, 40);
            addRadio.Name = "addRadio";
            addRadio.Size = new System.Drawing.Size(186, 20);
            addRadio.TabIndex = 1;
            // multiplyRadio
            multiplyRadio.Location = new System.Drawing.Point(12, 62);
            multiplyRadio.Name = "multiplyRadio";
            multiplyRadio.Size = new System.Drawing.Size(186, 20);
            multiplyRadio.TabIndex = 2;
            // randomRadio
            randomRadio.Location = new System.Drawing.Point(12, 84);
            randomRadio.Name = "randomRadio";
            randomRadio.Size = new System.Drawing.Size(186, 20);
            randomRadio.TabIndex = 3;
            // fixRadio
            fixRadio.Location = new System.Drawing.Point(12, 106);
            fixRadio.Name = "fixRadio";
            fixRadio.Size = new System.Drawing.Size(186, 20);
            fixRadio.TabIndex = 4;
            // okButton
            okButton.Location = new System.Drawing.Point(42, 134);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 5;
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new EventHandler(okButton_Click);
            // cancelButton
            cancelButton.Location = new System.Drawing.Point(123, 134);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 6;
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new EventHandler(cancelButton_Click);
            // ValueChanger
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(210, 168);
            Controls.Add(valueLabel);
            Controls.Add(valueBox);
            Controls.Add(addRadio);
            Controls.Add(multiplyRadio);
            Controls.Add(randomRadio);
            Controls.Add(fixRadio);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ValueChanger";
            Padding = new Padding(9, 8, 9, 8);
            ShowIcon = false;
            ShowInTaskbar = false;
            Load += new EventHandler(ValueChanger_Load);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
