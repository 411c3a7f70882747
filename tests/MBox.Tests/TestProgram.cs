using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Norvetor.MBox.AutoUpdaterSpace;
using Norvetor.MBox.MBox_SensorSpace;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Norvetor.MBox.Tests
{
    /// <summary>
    /// Starts the main window as Program.Main does, and reaches the parts the program joins
    /// </summary>
    internal static class TestProgram
    {
        /// <summary>
        /// Static is included so that SerialWrites, a static field, is reached the same way as the
        /// instance fields.
        /// </summary>
        private const BindingFlags Members = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// Form1 with an update source that can't be reached and its timers stopped: the tests drive the ticks.
        /// Waits for the form's update check, so that no later change of the source reaches it.
        /// </summary>
        public static Form1 StartForm()
        {
            App.Startup.Bootstrapper.Initialize();
            // Set before the form is built, because the form starts its update check at
            // construction; nothing is expected to answer on this port.
            UpdaterProperties.UpdateSourceHTTPS = "http://127.0.0.1:9/version.txt";
            var form = new Form1();
            form.StopTimer();
            StopTimer(form.GetDataSource());
            // DoEvents pumps messages so the worker's completion, posted to this thread, can run.
            var check = (System.ComponentModel.BackgroundWorker)Field(Field(form, "theUpdater"), "UpdateThread");
            while (check.IsBusy) Application.DoEvents();
            return form;
        }

        public static void StopTimer(MBox_Sensor sensor)
        {
            ((System.Timers.Timer)Field(sensor, "writeTimer")).Stop();
        }

        public static object Field(object owner, string name)
        {
            // GetField returns null for a name that isn't there, and GetValue then throws
            // NullReferenceException.
            return owner.GetType().GetField(name, Members).GetValue(owner);
        }

        public static object Call(object owner, string name, params object[] arguments)
        {
            return owner.GetType().GetMethod(name, Members).Invoke(owner, arguments);
        }

        /// <summary>
        /// The commands MBox_Sensor has queued for the serial port
        /// </summary>
        public static string[] QueuedCommands()
        {
            var queue = (ConcurrentQueue<string>)typeof(MBox_Sensor).GetField("SerialWrites", Members).GetValue(null);
            var commands = queue.ToArray();
            // Empties the queue so the next test starts with no commands.
            while (queue.TryDequeue(out _)) { }
            return commands;
        }

        /// <summary>
        /// Double-clicks an offset label's handler and answers the offset dialog with the given entry
        /// </summary>
        public static void EnterOffset(Form1 form, string handler, string entry)
        {
            // The handler gets null for both sender and EventArgs.
            AnswerDialog(() => Call(form, handler, null, null), dialog =>
            {
                dialog.Controls.OfType<TextBox>().Single().Text = entry;
                dialog.DialogResult = DialogResult.OK;
            });
        }

        /// <summary>
        /// Runs the action and waits, pumping messages, for the modal dialog (or message box) it leads to, and answers it
        /// </summary>
        public static void AnswerDialog(Action action, Action<Form> answer)
        {
            var answered = false;
            // A Windows Forms timer ticks on this thread even inside the modal loop that action
            // starts, so it can find and answer the dialog while action is still blocked.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Modal);
                if (dialog == null) return;
                timer.Stop();
                answer(dialog);
                answered = true;
            };
            timer.Start();
            action();
            // If no modal form appears within ten seconds this returns without error; the caller's
            // asserts must catch it.
            var deadline = DateTime.Now.AddSeconds(10);
            while (!answered && DateTime.Now < deadline) Application.DoEvents();
            timer.Dispose();
        }

        public static void SetReadings(double temperature, double pressure, double humidity, double dewpoint)
        {
            SensorData.SensorTemp = temperature;
            SensorData.SensorPress = pressure;
            SensorData.SensorHumidity = humidity;
            SensorData.SensorDewpoint = dewpoint;
        }
    }
}
