using System.Windows;
using System.Windows.Input;

namespace Bluetooth_Control_Software
{
    /// <summary>
    /// Interaction logic for DeveloperWindow.xaml. MainWindow writes every command and reply here
    /// while the window is open.
    /// </summary>
    public partial class DeveloperWindow : Window
    {
        public DeveloperWindow()
        {
            InitializeComponent();
        }

        public void DeveloperWindow_PrintMessage(string message)
        {
            textBox_Log.AppendText(message + "\n");
            textBox_Log.ScrollToEnd();
        }

        private void TopBanner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Button_Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
