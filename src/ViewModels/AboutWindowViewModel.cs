/*
 * Supplies the About window's bindings and opens that window, bound to itself, as soon as it is
 * constructed.
 */
using PLCSim.View;
using PLCSim.Model;
using System.Reflection;

namespace PLCSim.ViewModels
{
    internal class AboutWindowViewModel : BaseViewModel
    {
        private const string fileUri = "pack://application:,,,/Docs/HelpText.txt";

        public string HelpText { get; set; }
        public string Version
        {
            get
            {
                // Reports only the major and minor parts of the executing assembly's version, so
                // version 2.5.x.x gives "2.5".
                return Assembly.GetExecutingAssembly().GetName().Version.Major + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor;
            }
        }
        public int PlcVersion
        {
            get
            {
                // Queried from the PLC engine on each read.
                return PlcEngine.plcGetBuildNumber();
            }
        }

        public AboutWindowViewModel()
        {
            AboutWindow aw = new AboutWindow
            {
                DataContext = this
            };
            aw.Show();
        }
    }
}
