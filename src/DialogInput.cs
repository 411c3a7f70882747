/*
 * A fixed-size modal form that asks for one number. The constructor puts the prompt in the label
 * and puts the second argument in the text box as its starting value, not in the window title. OK
 * and Cancel set DialogResult, and Enter and Esc trigger them. GetOffset parses the entered text
 * afterwards.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Norvetor.MBox
{
    public class DialogInput : Form
    {
        private IContainer components;
        private Label lText;
        private TextBox tbValue;
        private Button btnOk;
        private Button btnCancel;

        public DialogInput(string text, string caption)
        {
            InitializeComponent();
            lText.Text = text;
            tbValue.Text = caption;
        }

        /// <summary>
        /// Returns the number entered, or SensorData.invalid_value when the entry is empty or not a number
        /// </summary>
        public double GetOffset()
        {
            double value;
            // TryParse uses the current culture, so "1,5" reads as 1.5 only where the comma is the
            // decimal separator.
            if (!double.TryParse(tbValue.Text, out value))
            {
                return SensorData.invalid_value;
            }
            return value;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lText = new Label();
            tbValue = new TextBox();
            btnOk = new Button();
            btnCancel = new Button();
            SuspendLayout();
            // 
            // lText
            // 
            lText.ForeColor = SystemColors.ControlLight;
            lText.Location = new Point(12, 12);
            lText.Name = "lText";
            lText.Size = new Size(211, 17);
            lText.TabIndex = 0;
            lText.Text = "Offset:";
            // 
            // tbValue
            // 
            tbValue.Location = new Point(15, 35);
            tbValue.Name = "tbValue";
            tbValue.Size = new Size(208, 20);
            tbValue.TabIndex = 1;
            // 
            // btnOk
            // 
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(12, 67);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(75, 23);
            btnOk.TabIndex = 2;
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(148, 67);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Отмена";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // DialogInput
            // 
            AcceptButton = btnOk;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ControlDarkDark;
            CancelButton = btnCancel;
            ClientSize = new Size(235, 100);
            Controls.Add(btnCancel);
            Controls.Add(btnOk);
            Controls.Add(tbValue);
            Controls.Add(lText);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DialogInput";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "MBox";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
