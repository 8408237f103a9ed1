/*
 * WPF application class; its Startup handler runs no code.
 */
using System.Windows;

namespace PostInstaller
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
        }
    }
}
