/*
 * Connects the application to an environmental sensor, either over a serial port or through an
 * AscomDriver device, keeps the latest readings and calibration offsets in the shared SensorData
 * static fields, and sends offset commands back. Init or Connect picks the source; for serial, a
 * one-second timer hands each port to a background worker that sends a probe line and, on a
 * recognised reply, calls Connect with that port. The same timer then polls the open port, passes
 * each received line to ProcessTicket for checksum checking and field parsing, and sends at most
 * one queued command per tick. For the AscomDriver source the timer reads values and offsets
 * straight from the driver and recreates it when it is not connected. Offset setters only enqueue
 * serial commands; the timer performs the actual writes.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Norvetor.MBox.UtilitySpace;
using static SensorData;
using Timer = System.Timers.Timer;

namespace Norvetor.MBox.MBox_SensorSpace
{
    public partial class MBox_Sensor
    {
        /// <summary>
        /// Search flag read by TimerEvent and FindMBoxOnPort; set by Init, Connect, the setter
        /// below and TimerEvent when auto-search is armed, and cleared by the worker that finds the
        /// device so the remaining workers return at their first check.
        /// </summary>
        private bool searching_MBox;
        public bool SearchMBox { set => searching_MBox = value; }

        private Form1 mainForm;

        /// <summary>
        /// Static gate for DataReceivedHandler: lines are read only while this is true, so
        /// CloseConnection clears it before closing the port.
        /// </summary>
        private static bool receivedata = false;

        /// <summary>
        /// Outbound command queue shared by the callers of Write and by TimerEvent, which dequeues
        /// one entry per tick; a concurrent queue because the timer runs on a thread-pool thread.
        /// </summary>
        private static ConcurrentQueue<string> SerialWrites;

        /// <summary>
        /// Compared against the AlpycaIndex entry of ComboBoxData to choose between the AscomDriver
        /// branch and the serial branch in most methods.
        /// </summary>
        private string UseDataSource;
        private AscomDriver AscomDriver;

        private SerialPort mySerialPort;

        private Timer writeTimer;

        /// <summary>
        /// Either the AutoIndex entry of ComboBoxData, meaning every port is probed, or one port
        /// name, meaning only that port is probed.
        /// </summary>
        private string AutoConnectToPort;
        /// <summary>
        /// Once set, every timer tick that finds no open port turns searching back on, so a lost
        /// device is searched for again.
        /// </summary>
        private bool DoAutoSearch;
        /// <summary>
        /// One worker per port index; TimerEvent uses the position in SerialPort.GetPortNames as
        /// the index, so a given port keeps reusing the same worker.
        /// </summary>
        private BackgroundWorker[] findMBoxThreads;
        private int max_workers;

        /// <summary>
        /// Constructor for MBox_Sensor class
        /// </summary>
        public MBox_Sensor(Form1 parent)
        {
            AutoConnectToPort = "";
            // 256 workers are created up front so the search can run one probe per port index.
            max_workers = 256;             // init threads to possible number of serial ports
            UseDataSource = "";

            InitializeInstance(this);

            mainForm = parent;

            SerialWrites = new ConcurrentQueue<string>();

            // The timer starts here, before Init chooses a data source, and fires every second on
            // a thread-pool thread.
            writeTimer = new Timer();
            writeTimer.Interval = 1000;
            writeTimer.Elapsed += TimerEvent;
            writeTimer.Start();

            findMBoxThreads = new BackgroundWorker[max_workers];

            for (int i = 0; i < max_workers; i++)
            {
                findMBoxThreads[i] = new BackgroundWorker();
                // Each worker runs FindMBoxOnPort with the port name passed as its argument.
                findMBoxThreads[i].DoWork += FindMBoxOnPort;
            }
        }

        /// <summary>
        /// Performs a checksum calculation and returns the string representation
        /// </summary>
        public static string GetChecksum(string sentence)
        {
            // XORs every character strictly between the first '$' and the first '*'; for "$AB*"
            // that is 0x41 ^ 0x42 = 0x03, returned as "0003".
            int sum, pntr = 1;

            // With no '$', IndexOf gives -1, so the sum starts at the first character of the
            // sentence instead.
            sum = Convert.ToByte(sentence[sentence.IndexOf('$') + 1]);
            pntr = sentence.IndexOf('$') + 2;
            // With no '*', IndexOf gives -1 and the loop does not run, leaving only the first
            // character in the sum.
            while (pntr < sentence.IndexOf('*'))
            {
                sum ^= Convert.ToByte(sentence[pntr]);
                pntr++;
            }

            // X4 pads to four uppercase hex digits, which is the form IsValid expects after the
            // '*'.
            return sum.ToString("X4");
        }

        /// <summary>
        /// Sets every shared reading and offset to its sentinel so consumers can tell that no
        /// trustworthy data is present.
        /// </summary>
        public static void InvalidateTicket()
        {
            SensorTemp = invalid_temperature;
            SensorPress = invalid_pressure;
            SensorHumidity = invalid_humidity;
            SensorDewpoint = invalid_dewpoint;
            SensorFirmware = invalid_firmware;
            SensorTempOffset = invalid_value;
            SensorHumOffset = invalid_value;
            SensorPressOffset = invalid_value;
        }

        /// <summary>
        /// Validate ticket data
        /// </summary>
        /// <returns>true (good) | false (crc error)</returns>
        public static bool IsValid(string sentence)
        {
            // The expected checksum is the text after '*' up to but excluding the final character;
            // for "$AB*0003x", data_start is 4 and the compared text is "0003".
            var data_start = sentence.IndexOf('*') + 1;
            int data_len = sentence.Length - 1;
            return sentence.Substring(data_start, data_len - data_start) == GetChecksum(sentence);
        }

        /// <summary>
        /// Process ticket data
        /// </summary>
        /// <returns>true (new ticket or weird ticket) | false (crc error)</returns>
        public static bool ProcessTicket(string ticket)
        {
            // Identification replies and replies marked as ignored carry no data and are accepted
            // before the checksum test.
            if (ticket.Contains("AAG CloudWatcher Solo"))
                return true;

            if (ticket.Contains("IGNORED_REPLY"))
                return true;

            // A checksum failure wipes all shared values rather than keeping the previous ones.
            if (!IsValid(ticket))
            {
                Console.WriteLine("Ticket missmatch: Checksum");
                Console.WriteLine(ticket);
                InvalidateTicket();
                return false;
            }

            // Counts commas seen so far; the value of field N is the text between the Nth comma
            // and the next comma (or '*' for the last field).
            int field = 0;

            // A ticket that passes the checksum but matches neither identifier is left unparsed
            // and still returns true.
            if (ticket.IndexOf("MBox Series Origin Easy used Northfield Optics") > -1)
            {
                // Sensor data
                LastSensorUpdate = DateTime.Now;

                for (int pntr = 0; pntr < ticket.Length; pntr++)
                {
                    if (ticket[pntr] != ',')
                        continue;

                    field++;

                    switch (field)
                    {
                        case 2:
                            // Spaces are replaced by the current culture's decimal separator
                            // before parsing; the raw value is divided by 100, so "101325" becomes
                            // 1013.25. A failed parse stores the pressure sentinel.
                            if (!double.TryParse(ticket.Substring(pntr + 1, ticket.IndexOf(',', pntr + 1) - pntr - 1).
                                                                        Replace(" ", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator),
                                                                        out SensorPress))
                                SensorPress = invalid_pressure;
                            else
                                SensorPress /= 100;
                            break;
                        case 6:
                            if (!double.TryParse(ticket.Substring(pntr + 1, ticket.IndexOf(',', pntr + 1) - pntr - 1).
                                                                        Replace(" ", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator),
                                                                        out SensorTemp))
                                SensorTemp = invalid_temperature;
                            break;
                        case 10:
                            if (!double.TryParse(ticket.Substring(pntr + 1, ticket.IndexOf(',', pntr + 1) - pntr - 1).
                                                                        Replace(" ", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator),
                                                                        out SensorHumidity))
                                SensorHumidity = invalid_humidity;
                            break;
                        case 14:
                            if (!double.TryParse(ticket.Substring(pntr + 1, ticket.IndexOf(',', pntr + 1) - pntr - 1).
                                                                        Replace(" ", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator),
                                                                        out SensorDewpoint))
                                SensorDewpoint = invalid_dewpoint;
                            break;
                        case 17:
                            // The firmware field is the last one, so it ends at the '*' that
                            // starts the checksum rather than at a comma.
                            if (!double.TryParse(ticket.Substring(pntr + 1, ticket.IndexOf('*', pntr + 1) - pntr - 1).
                                                                        Replace(" ", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator),
                                                                        out SensorFirmware))
                                SensorFirmware = invalid_firmware;
                            break;
                        default:
                            break;
                    }
                }
            }
            else if (ticket.IndexOf("AAG CloudWatcher Origin Easy") > -1)
            {
                // Calibration data
                LastCalibrationUpdate = DateTime.Now;

                // Offset fields 2, 4 and 6 are each divided by 10, so "25" becomes 2.5; on a
                // failed parse TryParse has already written 0 to the offset.
                for (int pntr = 0; pntr < ticket.Length; pntr++)
                {
                    if (ticket[pntr] != ',')
                        continue;

                    field++;

                    switch (field)
                    {
                        case 2:
                            if (double.TryParse(ticket.Substring(pntr + 1, ticket.IndexOf(',', pntr + 1) - pntr - 1).
                                                                        Replace(" ", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator),
                                                                        out SensorPressOffset))
                                SensorPressOffset /= 10;
                            break;
                        case 4:
                            if (double.TryParse(ticket.Substring(pntr + 1, ticket.IndexOf(',', pntr + 1) - pntr - 1).
                                                                        Replace(" ", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator),
                                                                        out SensorTempOffset))
                                SensorTempOffset /= 10;
                            break;
                        case 6:
                            // Field 6 reads up to the first '*' in the ticket, which marks the
                            // start of the checksum.
                            if (double.TryParse(ticket.Substring(pntr + 1, ticket.IndexOf('*') - pntr - 1).
                                                                        Replace(" ", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator),
                                                                        out SensorHumOffset))
                                SensorHumOffset /= 10;
                            break;
                        default:
                            break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Clean up threads and serial port afterwards
        /// </summary>
        public void Cleanup()
        {
            // The port is closed before its handler is detached and disposed, so no event arrives
            // on a disposed object.
            if (mySerialPort != null)
            {
                mySerialPort.Close();
                mySerialPort.DataReceived -= new SerialDataReceivedEventHandler(DataReceivedHandler);
                mySerialPort.Dispose();
                mySerialPort = null;
            }

            if (AscomDriver != null)
            {
                if (AscomDriver.Connected)
                {
                    AscomDriver.Connected = false;
                }

                AscomDriver = null;
            }

            if (SerialWrites != null)
                SerialWrites = null;

            // Stopping the timer ends polling, searching and command sending for this instance.
            writeTimer.Stop();
            writeTimer.Dispose();

            for (int i = 0; i < max_workers; i++)
            {
                findMBoxThreads[i] = null;
            }

            GC.Collect();
        }

        /// <summary>
        /// Resets the queue of outbound commands
        /// </summary>
        public void ClearWriteQueue()
        {
            // TryDequeue is repeated until the count reaches zero, which also removes entries
            // enqueued while draining.
            while (SerialWrites.Count > 0)
            {
                SerialWrites.TryDequeue(out var trash);     // Spinning until all the outbound commands are evacuated...
            }
        }

        /// <summary>
        /// Closes the serial connection or disconnects the Alpaca device
        /// </summary>
        public void CloseConnection()
        {
            // Only the resource of the current source is released; the other stays as it is.
            if (UseDataSource == Properties.Settings.Default.ComboBoxData[Properties.Settings.Default.AlpycaIndex])
            {
                if (AscomDriver != null)
                {
                    AscomDriver.Connected = false;
                    AscomDriver = null;
                }
            }
            else
            { 
                if (mySerialPort != null)
                {
                    if (mySerialPort.IsOpen)
                    {
                        // Cleared before Close so a pending DataReceived call returns at the gate
                        // instead of reading a closing port.
                        receivedata = false;
                        mySerialPort.Close();              // close serial session
                    }
                }
            }
        }

        /// <summary>
        /// Attempts to open a serial connection with the device
        /// </summary>
        public bool Connect(string port)
        {
            // The Auto entry only arms the search; the worker that finds the device later calls
            // Connect again with the real port name.
            if (port == Properties.Settings.Default.ComboBoxData[Properties.Settings.Default.AutoIndex])
            {
                DoAutoSearch = true;
                searching_MBox = true;
            }
            else if (!port.StartsWith(Properties.Settings.Default.AlpycaDeviceMenuText))
            {
                // The same SerialPort object is reused across reconnects, so its settings are
                // reassigned each time.
                if (mySerialPort == null)
                    mySerialPort = new SerialPort();

                // 38400 baud, 8 data bits, no parity, one stop bit and no handshake, the same
                // settings the search probe uses.
                mySerialPort.BaudRate = 38400;
                mySerialPort.Parity = Parity.None;
                mySerialPort.StopBits = StopBits.One;
                mySerialPort.DataBits = 8;
                mySerialPort.Handshake = Handshake.None;
                mySerialPort.PortName = port;
                mySerialPort.ReadTimeout = 500;
                // Removing before adding keeps exactly one handler attached when Connect runs more
                // than once on the same object.
                mySerialPort.DataReceived -= new SerialDataReceivedEventHandler(DataReceivedHandler);
                mySerialPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);

                try
                {
                    // DTR is held low while the port opens and raised right after.
                    mySerialPort.DtrEnable = false;
                    mySerialPort.Open();
                    mySerialPort.DtrEnable = true;
                    // Only enqueues the calibration request; it goes out on a later timer tick.
                    GetCalibrationData();
                }
                catch (TimeoutException)
                {
                }
                catch (Exception er)
                {
                    Console.WriteLine("Unable to open port " + port);
                    MessageBox.Show($"Unhandled Exception: {er.Message}", "Software Error", MessageBoxButtons.OK);
                    mySerialPort.Close();
                    receivedata = false;
                    return false;
                }

                Console.WriteLine("Connected to " + port);

                // Reached also after a TimeoutException, so the port is treated as connected in
                // that case.
                receivedata = true;

                ClearWriteQueue();

                writeTimer.Start();
            }

            return false;
        }

        /// <summary>
        /// Requests the calibration data from the device
        /// </summary>
        public void GetCalibrationData()
        {
            Console.WriteLine("Getting Calibration Data");
            Write("C!\r\n");
        }

        /// <summary>
        /// Returns a string denoting the active COM port
        /// </summary>
        public string GetComPortName()
        {
            // Returns an empty string when not connected, whereas GetConnectionPort returns null.
            if (mySerialPort != null && mySerialPort.IsOpen)
                return mySerialPort.PortName;
            else
                return "";
        }

        /// <summary>
        /// Returns the connection port
        /// </summary>
        /// <returns>COM Port or null</returns>
        public string GetConnectionPort()
        {
            // For the AscomDriver source the settings entry text itself is returned as the
            // connection name, but only while the driver is connected.
            if (UseDataSource == Properties.Settings.Default.ComboBoxData[Properties.Settings.Default.AlpycaIndex])
            {
                if (AscomDriver != null)
                {
                    if (AscomDriver.Connected)
                    {
                        return Properties.Settings.Default.ComboBoxData[Properties.Settings.Default.AlpycaIndex];
                    }
                }

                return null;
            }

            if (mySerialPort != null)
            {
                if (mySerialPort.IsOpen)
                {
                    return mySerialPort.PortName;
                }
            }
            
            return null;
        }

        public bool GetSearchingMBox() { return searching_MBox; }

        /// <summary>
        /// Initialize
        /// </summary>
        public void Init(string DataSource, string port)
        {
            // Switching away from the AscomDriver source disconnects and drops the old driver
            // before the new source is stored.
            if (UseDataSource == Properties.Settings.Default.ComboBoxData[Properties.Settings.Default.AlpycaIndex])
            {
                if (DataSource != Properties.Settings.Default.ComboBoxData[Properties.Settings.Default.AlpycaIndex])
                {
                    if (AscomDriver != null)
                    {
                        AscomDriver.Connected = false;
                        AscomDriver = null;
                    }
                }
            }

            UseDataSource = DataSource;

            if (DataSource == Properties.Settings.Default.ComboBoxData[Properties.Settings.Default.AlpycaIndex])
            {
                try
                {
                    // If the constructor succeeds but connecting throws, the unconnected driver
                    // stays assigned and TimerEvent keeps retrying on each tick.
                    AscomDriver = new AscomDriver(Properties.Settings.Default.AlpycaDevice);
                    AscomDriver.Connected = true;
                }
                catch (Exception)
                {
                    MessageBox.Show("Alpaca device not available", "Software Error", MessageBoxButtons.OK);
                }
            }
            else
            {
                // For serial, nothing is opened here; the stored port and both flags let the next
                // timer tick start the probe workers.
                AutoConnectToPort = port;
                DoAutoSearch = true;

                searching_MBox = true;
            }
        }

        /// <summary>
        /// Checks if the data source is currently connected
        /// </summary>
        public bool IsConnected()
        {
            if (UseDataSource ==  Properties.Settings.Default.ComboBoxData[Properties.Settings.Default.AlpycaIndex])
            {
                // For the AscomDriver source the serial port state is ignored.
                if (AscomDriver == null) { return false; } else { return AscomDriver.Connected; }
            }

            if (mySerialPort == null) { return false; }

            return mySerialPort.IsOpen;
        }

        /// <summary>
        /// Sends the humidity offset to the device
        /// </summary>
        public void SetHumidityOffset(double val)
        {
            Console.WriteLine("Setting offset");

            // Offsets go to the device as tenths truncated toward zero: 2.57 becomes
            // "<Humidity25>" and -1.25 becomes "<Humidity-12>".
            string command = string.Format("<Humidity{0}>", (int)(val * 10));

            if (UseDataSource == Properties.Settings.Default.ComboBoxData[Properties.Settings.Default.AlpycaIndex])
            {
                if (AscomDriver != null && AscomDriver.Connected)
                {
                    // When the driver is missing or disconnected the command is dropped; on serial
                    // it is queued even if no port is open, and the next tick with a closed port
                    // clears the queue.
                    AscomDriver.CommandBlind(command, true);
                }
            }
            else
            {
                Write(command);
            }
        }

        /// <summary>
        /// Sends the pressure offset to the device
        /// </summary>
        public void SetPressOffset(double val)
        {
            Console.WriteLine("Setting offset");

            // Same tenths encoding as the humidity offset: 1.5 becomes "<Press15>".
            string command = string.Format("<Press{0}>", (int)(val * 10));
            if (UseDataSource == Properties.Settings.Default.ComboBoxData[Properties.Settings.Default.AlpycaIndex])
            {
                if (AscomDriver != null && AscomDriver.Connected)
                {
                    AscomDriver.CommandBlind(command, true);
                }
            }
            else
            {
                Write(command);
            }
        }

        /// <summary>
        /// Sends the temperature offset to the device, converted to Celsius when needed
        /// </summary>
        public void SetTempOffset(double val)
        {
            // When UnitsIndex is 1 the offset is treated as Fahrenheit, shifted by 32 and passed
            // through Utility.ConvertFahrenheitToCelsius before encoding.
            if (Properties.Settings.Default.UnitsIndex == 1)
                val = Utility.ConvertFahrenheitToCelsius(val + 32);

            Console.WriteLine("Setting offset");

            // Encoded in tenths like the other offsets: 0.8 becomes "<AmbTemp8>".
            string command = string.Format("<AmbTemp{0}>", (int)(val * 10));
            if (UseDataSource == Properties.Settings.Default.ComboBoxData[Properties.Settings.Default.AlpycaIndex])
            {
                if (AscomDriver != null && AscomDriver.Connected)
                {
                    AscomDriver.CommandBlind(command, true);
                }
            }
            else
            {
                Write(command);
            }                   
        }

        /// <summary>
        /// Called on every timer tick. Reads the Alpaca device, or searches the
        /// serial ports for the device and sends the queued commands.
        /// </summary>
        public void TimerEvent(Object sender, ElapsedEventArgs e)
        {
            // Each tick serves only one source; the AscomDriver branch always returns before any
            // serial work.
            if (UseDataSource == Properties.Settings.Default.ComboBoxData[Properties.Settings.Default.AlpycaIndex])
            {
                if (AscomDriver == null)
                    return;

                if (AscomDriver.Connected)
                {
                    try
                    {
                        // Any exception in this block is swallowed, so values read before the
                        // failure keep their new values while later ones keep the old ones.
                        SensorDewpoint = AscomDriver.DewPoint;
                        SensorTemp = AscomDriver.Temperature;
                        SensorPress = AscomDriver.Pressure;
                        SensorHumidity = AscomDriver.Humidity;

                        System.DateTime Updated = DateTime.Now;
                        // The update time is backdated by the driver's reported age; a reading 3
                        // seconds old gives now minus 3 seconds.
                        LastSensorUpdate = Updated.AddSeconds(-(AscomDriver.TimeSinceLastUpdate("Temperature")));

                        // offsets from device
                        SensorTempOffset = Convert.ToDouble(AscomDriver.CommandString("<AmbTemp>", false));
                        // The driver answers offset queries as strings that are converted to
                        // doubles here.
                        SensorPressOffset = Convert.ToDouble(AscomDriver.CommandString("<Press>", false));
                        SensorHumOffset = Convert.ToDouble(AscomDriver.CommandString("<Humidity>", false));

                        SensorFirmware = Convert.ToDouble(AscomDriver.CommandString("<Firm>", false));
                    }
                    catch { }
                }
                else
                {
                    // A disconnected driver is replaced with a new instance on every tick until
                    // connecting succeeds.
                    try
                    {
                        AscomDriver = new AscomDriver(Properties.Settings.Default.AlpycaDevice);
                        AscomDriver.Connected = true;
                    }
                    catch (Exception) { }
                }

                return;
            }

            // Probing repeats every tick while searching is on, but SpawnBackgroundWorker skips
            // any port whose worker is still running.
            if (searching_MBox)
            {
                string[] all = SerialPort.GetPortNames();

                for (int i = 0; i < all.Length; i++)
                {
                    // With the Auto entry every port is probed; otherwise only the port whose name
                    // matches the stored one.
                    if (AutoConnectToPort == Properties.Settings.Default.ComboBoxData[Properties.Settings.Default.AutoIndex])
                    {
                        SpawnBackgroundWorker(i, all[i]);
                    }
                    else if (all[i] == AutoConnectToPort)
                    {
                        SpawnBackgroundWorker(i, all[i]);
                    }
                }
            }

            if (mySerialPort != null && mySerialPort.IsOpen)
            {
                try
                {
                    // Incoming data is also polled here besides the DataReceived event; both paths
                    // go through the same handler, which locks the port during reads.
                    if (mySerialPort.BytesToRead > 0) DataReceivedHandler(mySerialPort, EventArgs.Empty);
                    // At most one queued command is written per tick, so several commands go out
                    // one second apart.
                    if (SerialWrites.TryDequeue(out string str))
                    {
                        Console.WriteLine("Writing out:" + str);
                        mySerialPort.Write(str);
                        mySerialPort.BaseStream.Flush();
                    }
                }
                catch (Exception er)
                {
                    Console.WriteLine("Error writing to BaseStream");
                    MessageBox.Show($"Unhandled Exception: {er.Message}", "Software Error", MessageBoxButtons.OK);
                }
            }
            else
            {
                // With no open port, queued commands are discarded and the readings are marked
                // invalid so stale values are not shown.
                ClearWriteQueue();
                InvalidateTicket();

                // Re-arms the search after a lost connection when an auto-search was requested
                // earlier.
                if (DoAutoSearch)
                    searching_MBox = true;
            }
        }

        /// <summary>
        /// Writes data to the serial port
        /// </summary>
        public void Write(string str)
        {
            // Only enqueues; TimerEvent performs the write once a port is open.
            SerialWrites.Enqueue(str);
        }

        /// <summary>
        /// Called whenever data arrives at the serial port
        /// </summary>
        private static void DataReceivedHandler(object sender, EventArgs e)
        {
            // The sender is always a SerialPort, whether raised by the port's event or called from
            // TimerEvent.
            SerialPort sp = (SerialPort)sender;

            if (receivedata == false || sp.IsOpen == false)
            {
                return;
            }

            try
            {
                string outdata;
                // Locking on the port keeps the event thread and the timer thread from reading the
                // same line concurrently; ReadLine waits up to the port's ReadTimeout for a full
                // line.
                lock (sp) outdata = sp.ReadLine();
                Console.WriteLine("Received " + outdata);
                // The return value is not used; a checksum failure has already invalidated the
                // shared values inside ProcessTicket.
                ProcessTicket(outdata);
            }
            catch (System.IO.IOException)
            {
                // We don't care about random disconnects...
            }
            catch (TimeoutException)
            {
                // No whole line arrived in time
            }
            catch (Exception except)
            {
                MessageBox.Show($"Unhandled Exception: {except.Message}", "Software Error", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Look for the device on the given port, the reply will contain a hardware identifier denoting
        /// what hardware controls the port
        /// </summary>
        private void FindMBoxOnPort(object sender, DoWorkEventArgs e)
        {
            // Workers that start after the device was found return at once.
            if (!searching_MBox)
                return;

            BackgroundWorker b = sender as BackgroundWorker;
            
            // Each probe uses its own SerialPort, separate from the connection port, with the same
            // line settings.
            SerialPort sp = new SerialPort();
            sp.BaudRate = 38400;
            sp.Parity = Parity.None;
            sp.StopBits = StopBits.One;
            sp.DataBits = 8;
            sp.Handshake = Handshake.None;
            sp.PortName = (string)e.Argument;

            Console.WriteLine("Attempting connect to port: " + sp.PortName);

            try
            {
                // If Open throws (for example the port is in use), the general catch closes and
                // disposes the probe port.
                sp.Open();
                if (!sp.IsOpen)
                {
                    Console.WriteLine("Unable to open port.");
                    sp.Close();
                    Thread.Sleep(1000);
                    sp.Open();
                }
                // The probe waits up to 1.5 seconds for a reply line before the TimeoutException
                // path discards the port.
                sp.ReadTimeout = 1500;

                Console.WriteLine("Attempted to open port.");
                // Probe line sent to the device; a recognised reply line must contain one of the
                // three identifier strings checked below.
                sp.Write("HelloCloudWatcherV3\r\n");
                string str = sp.ReadLine();

                Console.WriteLine("Read back: [" + str + "] from port: " + sp.PortName);

                if (str.Contains("AAG CloudWatcher Solo") ||
                    str.Contains("MBox Series Origin Easy used Northfield Optics") ||
                    str.Contains("AAG CloudWatcher Origin Easy"))      
                {
                    Console.WriteLine("Found the MBoxSensor port at: " + sp.PortName);
                    // The probe port is closed before Connect reopens the same port name, since a
                    // serial port can be opened by only one handle at a time.
                    sp.Close();                 // close serial session
                    Connect(sp.PortName);       // Restart connection by passing the port found instead of "Auto"
                    // Cleared only after Connect returns, so other workers can still pass their
                    // first check while Connect runs.
                    searching_MBox = false;     // found device, gracefully allow other threads to terminate

                    // Only sets the cancellation request on this worker; the method returns right
                    // after disposing the port.
                    b.CancelAsync();            // Also cancel this one
                    sp.Dispose();
                }
                else
                {
                    sp.Close();
                    sp.Dispose();
                }
            }
            catch (TimeoutException)
            {
                // No reply within the timeout means this port is not the device; the port is
                // released so it can be probed again later.
                sp.Close();
                sp.Dispose();
            }
            catch (ThreadAbortException)
            {   }
            catch (Exception)
            {
                sp.Close();
                sp.Dispose();
            }
        }

        /// <summary>
        /// Starts the search worker for the given port unless it is already busy.
        /// </summary>
        /// <param name="i">The worker index.</param>
        /// <param name="port">The port name to pass to the worker. </param>
        private void SpawnBackgroundWorker(int i, string port)
        {
            // RunWorkerAsync throws on a worker that is already running, so a port still being
            // probed from an earlier tick is skipped.
            if (!findMBoxThreads[i].IsBusy)
            {
                Console.WriteLine("Looking for MBox on port: " + port);
                findMBoxThreads[i].WorkerSupportsCancellation = true;
                // The port name becomes DoWorkEventArgs.Argument inside FindMBoxOnPort.
                findMBoxThreads[i].RunWorkerAsync(port);
            }
        }
    }
}
