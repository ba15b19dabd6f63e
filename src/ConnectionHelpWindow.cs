using System.Windows;

namespace Bluetooth_Control_Software
{
    /// <summary>
    /// MainWindow only closes open instances of this window.
    /// </summary>
    public class ConnectionHelpWindow : Window
    {
    }
}
