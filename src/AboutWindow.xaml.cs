/*
 * Fills the About window from the application's main window, which must be a MainWindow. The
 * constructor sizes the window in proportion to that main window. UpdateFormValues copies the
 * device's revisions, wireless name and product name from its active repository, and adds this
 * program's own version. The fields stay empty until UpdateFormValues is called. The banner moves
 * the borderless window, and the link opens in the default browser.
 */
using System.Windows;
using System;

namespace Bluetooth_Control_Software
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();

            // Keeps the 800 by 600 layout in proportion to an 840 by 768 main window; a 1050-wide
            // main window gives 1050 * 800 / 840 = 1000.
            this.Width = ((MainWindow)Application.Current.MainWindow).Width * 800 / 840;
            this.Height = ((MainWindow)Application.Current.MainWindow).Height * 600 / 768;
        }

        public void UpdateFormValues()
        {
            // ActiveRepo is read on every call, so the values reflect the device at call time, not
            // at construction.
            textBlock_MicroPcbRev.Text = ((MainWindow)Application.Current.MainWindow).ActiveRepo.device_version.pcbrev;
            textBlock_BluetoothName.Text = ((MainWindow)Application.Current.MainWindow).ActiveRepo.bluetooth_config.BT_NAME;
            textBlock_ProductName.Text = ((MainWindow)Application.Current.MainWindow).MainWindow_GetDeviceTypeString();
            textBlock_Bootloader.Text = ((MainWindow)Application.Current.MainWindow).ActiveRepo.device_version.boot;
            textBlock_FirmwareRevision.Text = ((MainWindow)Application.Current.MainWindow).ActiveRepo.device_version.app;
            textBlock_PCApplicationRevision.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void Redraw_DeviceSummary()
        {
            switch (((MainWindow)Application.Current.MainWindow).DEVICETYPE)
            {
                case MainWindow.DeviceTypeEnum.Unknown:
                    break;
                case MainWindow.DeviceTypeEnum.HS_Mixer:
                case MainWindow.DeviceTypeEnum.Trueblu:
                case MainWindow.DeviceTypeEnum.BluetoothWallpanel:
                default:
                    break;
            }
        }

        /// <summary>
        /// The window has no title bar, so dragging the banner is the only way to move it.
        /// </summary>
        private void TopBanner_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) { DragMove(); }
        private void Button_Exit_Click(object sender, RoutedEventArgs e) { Close(); }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // The shell opens the URI in the default browser, and Handled stops WPF from
            // navigating as well.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
