/*
 * Provides the settings dialog for the main form. The constructor fills the port, data-source and
 * units lists and restores the saved choices from application settings. OK writes the choices
 * back, saves them, then has the main form invalidate and reinitialise its data source. Changing
 * the data source switches which controls are enabled. The firmware button extracts avrdude files
 * into the temp folder, pauses the main form's connection and timer while the tool flashes the
 * device, then reports the result and cleans up.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

namespace Norvetor.MBox
{
    public class SetupDialog : Form
    {
        /// <summary>
        /// Owning form, set once in the constructor; the OK and firmware handlers call into it.
        /// </summary>
        private Form1 mainForm;
        private IContainer components;
        private Button btnOk;
        private Button btnCancel;
        private Label label1;
        private ComboBox cbComPort;
        private CheckBox cbWriteBoltwoodFile;
        private Button btnUpdateFirmware;
        private Label label2;
        private ComboBox cbDataSource;
        private Button btnASCOMConfigure;
        private ComboBox cbUnits;
        private Label label3;

        public SetupDialog(Form1 parent)
        {
            InitializeComponent();
            mainForm = parent;
            CenterToParent();

            string[] portNames = SerialPort.GetPortNames();
            foreach (string portName in portNames)
            {
                cbComPort.Items.Add(portName);
            }
            // The placeholder goes in at index 0 after the real ports, so it is the fallback when
            // the saved port is absent.
            cbComPort.Items.Insert(0, "Не выбран");

            bool automaticComPort = false;

            // An empty saved port skips the search and leaves the placeholder selected.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.ComPortSelected))
            {
                for (int i = 0; i < cbComPort.Items.Count; i++)
                {
                    if (cbComPort.Items[i].ToString() == Properties.Settings.Default.ComPortSelected)
                    {
                        cbComPort.SelectedIndex = i;
                        automaticComPort = true;
                        break;
                    }
                }
            }

            if (!automaticComPort)
            {
                cbComPort.SelectedIndex = 0;
            }

            if (Properties.Settings.Default.WriteBoltwoodFile)
            {
                cbWriteBoltwoodFile.Checked = true;
            }

            // The Boltwood source is offered only when the parent reports ASCOM present; otherwise
            // the list keeps its single entry and is disabled.
            cbDataSource.Items.Add("Файл MBox USBRain");
            if (parent.AscomPresent)
            {
                cbDataSource.Items.Add("Файл Boltwood");
            }
            else
            {
                cbDataSource.Enabled = false;
            }

            bool dataSourceFound = false;

            // A saved source must equal an item's text exactly; anything else falls back to the
            // first item.
            for (int i = 0; i < cbDataSource.Items.Count; i++)
            {
                if (cbDataSource.Items[i].ToString() == Properties.Settings.Default.DataSource)
                {
                    cbDataSource.SelectedIndex = i;
                    dataSourceFound = true;
                    break;
                }
            }

            if (!dataSourceFound)
            {
                cbDataSource.SelectedIndex = 0;
            }

            // Called directly so control enablement matches the restored selection even if no
            // change event fired; sender and args are unused.
            cbDataSourceChanged(null, null);

            // A negative saved index becomes 0, e.g. -1 gives Max(Min(2, -1), 0) = 0.
            cbUnits.SelectedIndex = Math.Max(Math.Min(cbUnits.Items.Count, Properties.Settings.Default.UnitsIndex), 0);
        }

        private void btnASCOMConfigure_Click(object sender, EventArgs e)
        {
            // Late-bound COM call: the type is resolved from its ProgID, instantiated, and its
            // "SetupDialog" member is invoked through reflection with no arguments.
            Type oType = Type.GetTypeFromProgID(AppProperties.AscomDriverID);
            object oObject = Activator.CreateInstance(oType);
            oType.InvokeMember(
                "SetupDialog",
                System.Reflection.BindingFlags.GetProperty,
                null,
                oObject,
                new object[0],
                CultureInfo.InvariantCulture);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Port and source are stored as displayed text, which the constructor matches by text;
            // units are stored as an index.
            Properties.Settings.Default.ComPortSelected = cbComPort.Text;
            Properties.Settings.Default.WriteBoltwoodFile = cbWriteBoltwoodFile.Checked;
            Properties.Settings.Default.DataSource = cbDataSource.Text;
            Properties.Settings.Default.UnitsIndex = (short)cbUnits.SelectedIndex;
            Properties.Settings.Default.Save();

            // Runs after Save, so the settings are already stored when the main form invalidates
            // its data and reinitialises its source.
            mainForm.DataSourceInvalidateData();
            mainForm.DataSourceReInitDataSource();

            Close();
        }

        private void btnUpdateFirmware_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = null;
            if (mainForm == null)
            {
                return;
            }

            openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "MBox Firmware Files (*.hex)|*.hex";
            string firmwareFileName = null;
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            firmwareFileName = openFileDialog.FileName;

            // The port comes from the main form's current data source, not from the combo box;
            // null stops here with a warning.
            string comPort = mainForm.DataSourceGetConnectionPort();
            if (comPort == null)
            {
                MessageBox.Show("Необходимо выбрать COM-порт.", "Внимание!",
                                MessageBoxButtons.OK);
                return;
            }

            // Files are written under fixed names in the temp folder, replacing any files already
            // there with those names.
            string tmpDirectory = Path.GetTempPath();
            string avrdudePath = Path.Combine(tmpDirectory, "avrdude.exe");
            string avrdudeConfPath = Path.Combine(tmpDirectory, "avrdude.conf");
            string libusbPath = Path.Combine(tmpDirectory, "libusb0.dll");

            File.WriteAllBytes(avrdudePath, Properties.Resources.avrdudeexe);
            File.WriteAllBytes(avrdudeConfPath, Properties.Resources.avrdudeconf);
            File.WriteAllBytes(libusbPath, Properties.Resources.libusb);

            System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo()
            {
                FileName = avrdudePath,
            };

            // The connection is closed and the timer stopped before launching the tool, which is
            // given the same port.
            mainForm.DataSourceCloseConnection();
            mainForm.StopTimer();

            // E.g. port COM3 and file C:\fw.hex give: -C "<temp>\avrdude.conf" -v -c usbtiny -p
            // attiny2313 -P COM3 -U flash:w:"C:\fw.hex":a
            processStartInfo.Arguments = string.Format("-C \"{0}\"{1}{2}{3}{4}{5}", avrdudeConfPath,
                                                       " -v -c usbtiny -p attiny2313 -P ", comPort,
                                                       " -U flash:w:\"", firmwareFileName, "\":a");

            System.Diagnostics.Process process = System.Diagnostics.Process.Start(processStartInfo);
            process.WaitForExit();

            // After WaitForExit it also polls once a second until no process named avrdude exists,
            // including instances not started here.
            bool avrdudeRunning = true;

            while (avrdudeRunning)
            {
                if (System.Diagnostics.Process.GetProcessesByName("avrdude").Length != 0)
                {
                    Console.WriteLine("Running");
                    System.Threading.Thread.Sleep(1000);
                }
                else
                {
                    Console.WriteLine("Not running");
                    avrdudeRunning = false;
                }
            }

            // Only a zero exit code counts as success; any other code shows the
            // driver-installation message.
            if (process.ExitCode != 0)
            {
                MessageBox.Show("Не получается найти утилиту обновления встроенного ПО. " + 
                                "Проверьте, корректно ли установлены драйверы AVR USBTiny. " +
                                "Для установки требуется права администратора. " +
                                "Примерный путь к установочному файлу драйверов USBTiny: " +
                                @"C:\Program Files (x86)\Atmel\AVR Tools\USBTinyCDC\x64\InstallDriver.exe",
                                "Внимание!", MessageBoxButtons.OK);
            }
            else
            {
                MessageBox.Show("Встроенное ПО успешно обновлено.", "Готово", MessageBoxButtons.OK);
            }
            System.Threading.Thread.Sleep(1000);

            // The timer restarts after the result message and a one-second pause; the extracted
            // files are then deleted.
            mainForm.StartTimer();

            File.Delete(avrdudePath);
            File.Delete(avrdudeConfPath);
            File.Delete(libusbPath);
        }

        private void cbDataSourceChanged(object sender, EventArgs e)
        {
            // Chosen by displayed text: only the Boltwood entry enables ASCOM setup and disables
            // the port and firmware controls.
            if (cbDataSource.SelectedItem.ToString() == "Файл Boltwood")
            {
                btnASCOMConfigure.Enabled = true;
                cbComPort.Enabled = false;
                btnUpdateFirmware.Enabled = false;
            }
            else
            {
                btnASCOMConfigure.Enabled = false;
                cbComPort.Enabled = true;
                btnUpdateFirmware.Enabled = true;
            }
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
        /// The cancel button is the form's CancelButton with DialogResult.Cancel, so Escape closes
        /// the dialog. The units items are added in the fixed order °C, °F, which the saved index
        /// relies on.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SetupDialog));
            btnOk = new Button();
            btnCancel = new Button();
            label1 = new Label();
            cbComPort = new ComboBox();
            cbWriteBoltwoodFile = new CheckBox();
            btnUpdateFirmware = new Button();
            label2 = new Label();
            cbDataSource = new ComboBox();
            btnASCOMConfigure = new Button();
            cbUnits = new ComboBox();
            label3 = new Label();
            SuspendLayout();
            // 
            // btnOk
            // 
            btnOk.Location = new Point(12, 200);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(75, 23);
            btnOk.TabIndex = 0;
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += new EventHandler(btnOk_Click);
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(148, 200);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Отмена";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new EventHandler(btnCancel_Click);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.ForeColor = SystemColors.ControlLight;
            label1.Location = new Point(19, 74);
            label1.Name = "label1";
            label1.Size = new Size(53, 13);
            label1.TabIndex = 0;
            label1.Text = "COM-порт:";
            // 
            // cbComPort
            // 
            cbComPort.BackColor = SystemColors.Control;
            cbComPort.FormattingEnabled = true;
            cbComPort.Location = new Point(90, 71);
            cbComPort.Name = "cbComPort";
            cbComPort.Size = new Size(121, 21);
            cbComPort.TabIndex = 2;
            // 
            // cbWriteBoltwoodFile
            // 
            cbWriteBoltwoodFile.AutoSize = true;
            cbWriteBoltwoodFile.ForeColor = SystemColors.ControlLight;
            cbWriteBoltwoodFile.Location = new Point(60, 130);
            cbWriteBoltwoodFile.Name = "cbWriteBoltwoodFile";
            cbWriteBoltwoodFile.Size = new Size(114, 17);
            cbWriteBoltwoodFile.TabIndex = 3;
            cbWriteBoltwoodFile.Text = "Писать Boltwood";
            cbWriteBoltwoodFile.UseVisualStyleBackColor = true;
            // 
            // btnUpdateFirmware
            // 
            btnUpdateFirmware.Location = new Point(63, 160);
            btnUpdateFirmware.Name = "btnUpdateFirmware";
            btnUpdateFirmware.Size = new Size(108, 23);
            btnUpdateFirmware.TabIndex = 4;
            btnUpdateFirmware.Text = "Обновить ПО";
            btnUpdateFirmware.UseVisualStyleBackColor = true;
            btnUpdateFirmware.Click += new EventHandler(btnUpdateFirmware_Click);
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.ForeColor = SystemColors.ControlLight;
            label2.Location = new Point(19, 18);
            label2.Name = "label2";
            label2.Size = new Size(70, 13);
            label2.TabIndex = 5;
            label2.Text = "Источник:";
            // 
            // cbDataSource
            // 
            cbDataSource.BackColor = SystemColors.Control;
            cbDataSource.FormattingEnabled = true;
            cbDataSource.Location = new Point(90, 15);
            cbDataSource.Name = "cbDataSource";
            cbDataSource.Size = new Size(121, 21);
            cbDataSource.TabIndex = 6;
            cbDataSource.SelectedIndexChanged += new EventHandler(cbDataSourceChanged);
            // 
            // btnASCOMConfigure
            // 
            btnASCOMConfigure.Enabled = false;
            btnASCOMConfigure.Location = new Point(91, 42);
            btnASCOMConfigure.Name = "btnASCOMConfigure";
            btnASCOMConfigure.Size = new Size(120, 23);
            btnASCOMConfigure.TabIndex = 7;
            btnASCOMConfigure.Text = "Настройка ASCOM";
            btnASCOMConfigure.UseVisualStyleBackColor = true;
            btnASCOMConfigure.Click += new EventHandler(btnASCOMConfigure_Click);
            // 
            // cbUnits
            // 
            cbUnits.BackColor = SystemColors.Control;
            cbUnits.FormattingEnabled = true;
            cbUnits.Items.AddRange(new object[] {
                "°C",
                "°F"});
            cbUnits.Location = new Point(90, 98);
            cbUnits.Name = "cbUnits";
            cbUnits.Size = new Size(121, 21);
            cbUnits.TabIndex = 16;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.ForeColor = SystemColors.ControlLight;
            label3.Location = new Point(19, 101);
            label3.Name = "label3";
            label3.Size = new Size(34, 13);
            label3.TabIndex = 15;
            label3.Text = "Ед.:";
            // 
            // SetupDialog
            // 
            AcceptButton = btnOk;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ControlDarkDark;
            CancelButton = btnCancel;
            ClientSize = new Size(235, 232);
            Controls.Add(cbUnits);
            Controls.Add(label3);
            Controls.Add(btnASCOMConfigure);
            Controls.Add(label2);
            Controls.Add(cbDataSource);
            Controls.Add(btnUpdateFirmware);
            Controls.Add(cbWriteBoltwoodFile);
            Controls.Add(label1);
            Controls.Add(cbComPort);
            Controls.Add(btnCancel);
            Controls.Add(btnOk);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SetupDialog";
            ShowIcon = false;
            Text = "SetupDialog";
            ResumeLayout(false);
            PerformLayout();
        }
    }

}
