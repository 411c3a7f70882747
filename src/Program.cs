/*
 * Starts the Windows Forms app: it sets up rendering, runs the bootstrapper, hooks two global
 * exception handlers that show the error text in a message box, then runs Form1's message loop.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Norvetor.MBox
{
    static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            App.Startup.Bootstrapper.Initialize();

            // These handlers are attached after Initialize, so an exception thrown during
            // bootstrap reaches neither of them.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            Application.Run(new Form1());
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // The caption is a resource string looked up by numeric id.
            MessageBox.Show(e.Exception.Message, ResourceLookup.ResourceStrings.GetString(2980));
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; the 'as' cast then yields null, and the
            // box shows no message.
            MessageBox.Show((e.ExceptionObject as Exception)?.Message, ResourceLookup.ResourceStrings.GetString(3036));
        }
    }
}
