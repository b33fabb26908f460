/*
 * Application class; the StartupUri in App.xaml opens MainWindow.xaml at start-up.
 */
using System.Windows;

namespace Virtual_Piano
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
        }
    }
}
