/*
 * Provides a settings dialog for RS-232 serial parameters. The constructor binds four combo boxes
 * to fixed value arrays and selects the first entry of each, which gives 1200 baud, 8 data bits, 1
 * stop bit and parity "None". It also sizes the dialog in proportion to the main window.
 * `UpdateFormValues` detaches the combo boxes' selection handlers, and a spin on a `DecimalUpDown`
 * schedules a focus reset on the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;

namespace Bluetooth_Control_Software
{
    /// <summary>
    /// Interaction logic for SerialConnectionWindow.xaml
    /// </summary>
    public partial class SerialConnectionWindow : Window
    {
        public int outputIndex { get; set; }
        public int crossover_lp_filter_index = 3;
        public int crossover_hp_filter_index = 4;
        /// <summary>
        /// Each combo box's `SelectedIndex` is a position in its array. For example, index 6 of
        /// `baudrate_array` is 115200.
        /// </summary>
        int[] baudrate_array = new int[] { 1200,2400,4800,9600,19200,38400,115200 };
        int[] databits_array = new int[] { 8,9 };
        int[] stopbits_array = new int[] { 1,2 };
        /// <summary>
        /// Parity is chosen by its position in this list: 0 is "None", 1 is "Even" and 2 is "Odd".
        /// </summary>
        string[] parity_array = new string[] { "None", "Even", "Odd" };//System.IO.Ports.Parity

        public SerialConnectionWindow()
        {
            InitializeComponent();

            comboBox_rs232_baudrate.ItemsSource = baudrate_array;
            comboBox_rs232_baudrate.SelectedIndex = 0;

            comboBox_rs232_databits.ItemsSource = databits_array;
            comboBox_rs232_databits.SelectedIndex = 0;

            comboBox_rs232_stopbits.ItemsSource = stopbits_array;
            comboBox_rs232_stopbits.SelectedIndex = 0;

            comboBox_rs232_parity.ItemsSource = parity_array;
            comboBox_rs232_parity.SelectedIndex = 0;

            // The dialog scales with the main window's current size. A main window of 840 by 768
            // gives a 300 by 300 dialog, and one of 1680 by 1536 gives 600 by 600.
            this.Width = ((MainWindow)Application.Current.MainWindow).Width * 300d / 840d;
            this.Height = ((MainWindow)Application.Current.MainWindow).Height * 300d / 768d;
        }
        #region INTERNAL DATA UPDATING
        public void UpdateFormValues()
        {
            #region Eventhandler Exclusions
            // Removing a handler that is not attached does nothing, so repeated calls are
            // harmless. Nothing in this class adds the handlers back, so afterwards selection
            // changes in these four boxes no longer reach their handlers.
            comboBox_rs232_baudrate.SelectionChanged -= ComboBox_rs232_baudrate_SelectionChanged;
            comboBox_rs232_databits.SelectionChanged -= ComboBox_rs232_databits_SelectionChanged;
            comboBox_rs232_stopbits.SelectionChanged -= ComboBox_rs232_stopbits_SelectionChanged;
            comboBox_rs232_parity.SelectionChanged -= ComboBox_rs232_parity_SelectionChanged;            
            #endregion
        }
        #endregion
        #region Control Events
        private void TopBanner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void Button_Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void DecimalUpDown_Spinned(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            // The work is queued at `Background` priority so it runs after the spin's own input
            // handling has finished.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // Clearing keyboard focus and then focusing the spinner again makes it lose and
                // regain focus after each spin.
                System.Windows.Input.Keyboard.ClearFocus();
                (sender as Xceed.Wpf.Toolkit.DecimalUpDown).Focus();
            }));           
        }
        #region rs232 COM
        private void ComboBox_rs232_baudrate_SelectionChanged(object sender, RoutedEventArgs e)
        {
        }
        private void ComboBox_rs232_databits_SelectionChanged(object sender, RoutedEventArgs e)
        {
        }
        private void ComboBox_rs232_stopbits_SelectionChanged(object sender, RoutedEventArgs e)
        {
        }
        private void ComboBox_rs232_parity_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // `SelectedIndex` is -1 when nothing is selected. That value, or any index outside 0
            // to 2, falls through to the default branch and is written to the console.
            int setIndex = comboBox_rs232_parity.SelectedIndex;
            switch (setIndex)
            {
                case 0:
                    break;
                case 1:
                    break;
                case 2:
                    break;
                default:
                    Console.WriteLine("ComboBox_rs232_parity_SelectionChanged switch param not found. Param was :" + comboBox_rs232_parity.SelectedIndex.ToString());
                    break;
            }
        }
        #endregion
        #endregion
    }
}
