/*
 * Lets the user pick one of four device kinds and hands the choice to the application's main
 * window. Each chooser button writes a `MainWindow.DeviceTypeEnum` value into that window's
 * `DEVICETYPE`, then goes through `DeviceTypeSelectorWindow_OpenMainWindow`, which hides this
 * chooser and calls `MainWindow_Opening`. Every handler casts `Application.Current.MainWindow` to
 * `MainWindow`, so the application's main window must be that type or the cast throws
 * `InvalidCastException`.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bluetooth_Control_Software
{
    /// <summary>
    /// Interaction logic for DeviceTypeSelectorWindow.xaml
    /// </summary>
    public partial class DeviceTypeSelectorWindow : Window
    {
        public DeviceTypeSelectorWindow()
        {
            InitializeComponent();
        }
        public System.Action Button_Clicked_Action { get; internal set; }//Backing property
        public string TitleText = "";//public because this is a dialog box
        public string PromptText = "";
        public string LeftText = "";
        public string RightText = "";

        public void UpdateFormValues()
        {
        }
        #region Control Events
        private void TopBanner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // `DragMove` lets the window be dragged by its banner and works only while the left
            // mouse button is held down.
            this.DragMove();
        }
        private void Button_Exit_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).Close();

            // The main window is closed before this chooser, so leaving from here ends both
            // windows, not just the chooser.
            this.Close();
        }
        #region Device Type Chooser Methods
        /// <summary>
        /// The four chooser handlers differ only in the enum value they store. Setting `DEVICETYPE`
        /// before opening means the main window already holds the choice when `MainWindow_Opening`
        /// runs.
        /// </summary>
        private void Button_PicoBlu_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).DEVICETYPE = MainWindow.DeviceTypeEnum.PicoBlu;
            DeviceTypeSelectorWindow_OpenMainWindow();
        }

        private void Button_HSMixer_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).DEVICETYPE = MainWindow.DeviceTypeEnum.HS_Mixer;
            DeviceTypeSelectorWindow_OpenMainWindow();
        }

        private void Button_TrueBlu_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).DEVICETYPE = MainWindow.DeviceTypeEnum.Trueblu;
            DeviceTypeSelectorWindow_OpenMainWindow();
        }

        private void Button_BtWallpanel_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).DEVICETYPE = MainWindow.DeviceTypeEnum.BluetoothWallpanel;
            DeviceTypeSelectorWindow_OpenMainWindow();
        }

        private void DeviceTypeSelectorWindow_OpenMainWindow()
        {
            // `Hide` keeps this window object alive instead of closing it, so the same chooser
            // instance can be shown again later.
            this.Hide();
            ((MainWindow)Application.Current.MainWindow).MainWindow_Opening();//this is a workaround for main window not openeing the first time
        }
        #endregion
        #endregion
    }
}
