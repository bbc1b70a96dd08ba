using PLCSim.ViewModels;
using System;
using System.Windows;

namespace PLCSim
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Startup work is done in AppStartup, wired from App.xaml, so this override only forwards
        /// to the base class.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }

        private void AppStartup(object sender, StartupEventArgs e)
        {

            #nullable enable
            // Starts as an empty string rather than null, so the view model always gets a string
            // when no argument is given.
            string? fileName = "";
            if(e.Args.Length > 0)
            {
                fileName = e.Args[0];
            }

            #nullable disable
            // The handler is attached before the view model is built, so exceptions thrown while
            // it is constructed are reported too.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(handleUncaughtException);

            // No main window is created here; it is left to whatever the view model does with this
            // instance.
            MainViewModel mainViewModel = new(fileName);
        }

        /// <summary>
        /// This event handler is only called for uncaught system exceptions stack trace canot be tracked with the debugger.
        /// This event handler allows for the display of the full stack trace with a message box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void handleUncaughtException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            // The Yes and No buttons both lead to the same shutdown, since the result is not read.
            MessageBox.Show($"{e.Message}\n{e.StackTrace}", "Exception", MessageBoxButton.YesNo);
            Current.Shutdown();
        }
    }
}
