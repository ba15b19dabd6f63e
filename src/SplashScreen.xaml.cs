using System.Windows;

namespace Bluetooth_Control_Software
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml. MainWindow shows it on its own thread while it
    /// starts up and closes it after three seconds.
    /// </summary>
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
        }
    }
}
