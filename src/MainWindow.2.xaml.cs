using System;
using System.Collections;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Text.RegularExpressions;
using System.Dynamic;
using System.IO.Ports;
using System.Threading;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using ToggleSwitch;
using Bluetooth_Control_Software.DialogBoxes;


namespace Bluetooth_Control_Software
{
    public partial class MainWindow : Window
    {
        public bool tag = true;

        public struct Device_Version
        {
            public string serial { get; set; }
            public string pcbrev { get; set; }
            public string app { get; set; }
            public string boot { get; set; }
            public string dsp { get; set; }
            public string json { get; set; }
        }

        public struct Bluetooth_Config
        {
            public string CONFIG_VERSION { get; set; }
            public bool BT_ENABLED { get; set; }
            public string BT_NAME { get; set; }
            public bool PIN_ENABLED { get; set; }
            public string PIN { get; set; }
            public bool PHONE_ENABLED { get; set; }
            public bool PAIRING_TIMEOUT_ENABLED { get; set; }
            public int TIMEOUT_PERIOD { get; set; }
            public string PAIRING_MODE { get; set; }
            public bool STEREO_ENABLED { get; set; }
            public string SWITCH { get; set; }
        }

        public struct SerialRS232_Config
        {
            public int baudrate { get; set; }
            public int databits { get; set; }
            public int stopbits { get; set; }
            public int parity { get; set; }
        }

        public class ActiveRepository
        {
            public Device_Version device_version;
            public Bluetooth_Config bluetooth_config;
            public SerialRS232_Config serialrs232_config;
        }

        int[] baudrate_array = { 1200, 2400, 4800, 9600, 19200, 38400, 115200 };
        int[] databits_array = { 8, 9 };
        int[] stopbits_array = { 1, 2 };
        string[] parity_array = { "None", "Even", "Odd" };
        string[] dummyDeviceList_array = { "NSNU1002311113", "NSNU1002231113", "NSNU1002565413", "NSNU2006541113", "NSNU2002312153", "NSNU2002312883" };

        private struct CommandHandler
        {
            public string operation;            // Used for "set" "Get"
            public string section;
            public string group;
            public string param;
            public string sub;                  // Used for EQ presets
            public string ssub;                 // Used for display EQ presets
            public string value;                // Used for "set"

            public delegate bool ValueHandler(int sectionX, int groupX, int groupY, int paramX, string value);
            public ValueHandler valueHandler;
        };

        

        private const int MAX_LENGTH_NAME_STRING = 32;
        private const int MAX_NUM_PCBREV = 2;

        public enum PcbRevisionIndex
        {
            PcbRevisionIndex_Micro,
            PcbRevisionIndex_Leds
        }

        public enum DeviceTypeEnum
        {
            PicoBlu,
            HS_Mixer,
            TrueBlu,
            BluetoothWallpanel,
            Unknown
        }

        public DeviceTypeEnum DEVICETYPE = new DeviceTypeEnum();

        public String LastOperationError = "";
        public bool OfflineModeFlag = true;
        public bool MainWindow_DeviceIsConnectedFlag;
        bool PerformVersionCheckFlag;

        private UserDataContext userDataContext;

        Updater statusUpdater;
        public DeveloperWindow DeveloperSubWindow;
        AboutWindow AboutSubWindow;
        DeviceTypeSelectorWindow DeviceTypeSelectorSubWindow;

        public SerialPort CMD_ComPort = new SerialPort();
        bool PrintToDeveloperWindowEnabledFlag = true;

        private AlertPopUpWindow AlertPopUpSubWindow;

        public ActiveRepository ActiveRepo = new ActiveRepository();

        public bool deviceIsInBootloaderModeFlag;
        public bool deviceIsInBootloaderMode_errorHasBeenDisplayed;
        public int deviceIsInBootloaderMode_counterTodisplayError;
        public int deviceIsInBootloaderMode_displayErrorAtCount = 10;
        private int mainWindowUpdateFailureCounter;
        public int DeviceConnection_Counter;
        public int DeviceConnection_DebounceCount = 5;

        //User Data Binding
        public class UserDataContext
        {
            public PairingModeType pairingModeType
            {
                get;
                set;
            }

            public PairingHistoryType pairingHistoryType
            {
                get;
                set;
            }
        }

        #region SplashScreen and ProgressWindow Start stop operations
        
        //App has started but is not loaded
        //SplashScreen Van be called from anywhere by using mainWindow
        Thread SplashScreenThread;
        SplashScreen Splash;

        public void SplashStart()
        {
            //opens up the Splash screen window
            SplashScreenThread = new Thread(SplashOpen);
            SplashScreenThread.SetApartmentState(ApartmentState.STA);
            SplashScreenThread.IsBackground = false;
            SplashScreenThread.Start();
        }
        public void SplashOpen()
        {
            Splash = new SplashScreen();
            Splash.ShowInTaskbar = false;
            Splash.Show();
            Splash.Closed += (sender2, e2) => Splash.Dispatcher.InvokeShutdown();
            System.Windows.Threading.Dispatcher.Run();
        }
        public void SplashStop()
        {
            try
            {
                //closes down the Splash screen window
                if (Splash.Dispatcher.CheckAccess())
                {
                    Splash.Close();
                }
                else
                {
                    Splash.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(Splash.Close));
                }
            }
            catch (Exception) { }
        }

        ProgressWindow ProgressBarWindow;

        public void ProgressStart(string title)
        {
            try
            {
                // opens up the the ProgressBar window
                ProgressStop();
                ProgressBarWindow = new ProgressWindow();
                ProgressBarWindow.Owner = System.Windows.Application.Current.MainWindow; 
                ProgressBarWindow.ProgressWindow_SetTitle(title);
                ProgressBarWindow.ShowInTaskbar = false;
                ProgressBarWindow.Show();
                ProgressBarWindow.Activate();
            }
            catch (Exception) { }
        }
        public void ProgressUpdate(int progress)
        {
            try
            {
                //update the ProgressBar Window
                if (ProgressBarWindow != null)
                {
                    ProgressBarWindow.ProgressWindow_UpdateProgress(progress);
                }
            }
            catch (Exception) { }
        }
        public void ProgressStop()
        {
            try
            {
                //closes the ProgressBarwWindow
                if (ProgressBarWindow != null)
                {
                    ProgressBarWindow.Close();
                    ProgressBarWindow = null;
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region Operations
        public MainWindow()                         //constructor
        {
            SplashStart();              // call splsah screen to load at window open.

            // Initialize MainWindow Components
            InitializeComponent();
            ShowInTaskbar = true;
            button_Restore.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            DefaultRepo("a");
            Loaded += MainWindow_Loaded;
            SizeChanged += MainWindow_Resize;
            StateChanged += MainWindow_StateChanged;

            userDataContext = new UserDataContext();
            userDataContext.pairingModeType = new PairingModeType();
            userDataContext.pairingModeType.pairingModeEnum = PairingModeEnum.PairingMode_Timeout;
            userDataContext.pairingHistoryType = new PairingHistoryType();
            userDataContext.pairingHistoryType.pairingHistoryEnum = PairingHistoryEnum.PairingHistory_ForgetDevice;
            DataContext= userDataContext;

            // Setup the comboBox lists
            
            comboBox_serial_baudrate.ItemsSource = baudrate_array;
            comboBox_serial_baudrate.SelectedIndex = 0;
            comboBox_serial_databits.ItemsSource = databits_array;
            comboBox_serial_databits.SelectedIndex = 0;
            comboBox_serial_stopbits.ItemsSource = stopbits_array;
            comboBox_serial_stopbits.SelectedIndex = 0;
            comboBox_serial_parity.ItemsSource = parity_array;
            comboBox_serial_parity.SelectedIndex = 0;

            MainWindow_DeviceIsConnectedFlag = false;

            label_connectedDeviceserialNumber.Content = "None";

            button_Connect_Serial.IsEnabled = true;
            button_Disconnect_Serial.IsEnabled = false;
            button_SendConfiguration.IsEnabled = false;
            button_RetrieveConfiguration.IsEnabled = false;
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindowAddEventHandlers();

            // Close main window for the splash screen showing
            System.Windows.Application.Current.MainWindow.Hide();

            Thread.Sleep(3000);
            
            //close the splash screen 
            SplashStop();

            //now display the device selection window
            DeviceTypeSelectorSubWindow = new DeviceTypeSelectorWindow();
            DeviceTypeSelectorSubWindow.Owner = System.Windows.Application.Current.MainWindow;
            DeviceTypeSelectorSubWindow.ShowInTaskbar = true;
            DeviceTypeSelectorSubWindow.Topmost = true;
            DeviceTypeSelectorSubWindow.Show();
            DeviceTypeSelectorSubWindow.Activate();
        }
        private void MainWindow_Resize(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Height < e.NewSize.Width)
            {
                this.Width = e.NewSize.Height * 840 / 768;
            }
            else
            {
                this.Height = e.NewSize.Width * 768 / 840;
            }
        }
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
                this.WindowState = System.Windows.WindowState.Normal;
        }


        // This should be called from dialogbox once "Bluetooth Wall Panel" is selected.
        public void MainWindow_Opening()
        {
            PrintToDeveloperWindowEnabledFlag = true;
            DefaultRepo("a");
            MainWindow_DeviceIsConnectedFlag = false;
            MainWindow_HandleDeviceIsConnected();
            MainWindowRedraw();
            Show();
            Activate();
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.1);
            timer.Start();
            timer.Tick += delegate (object sender, EventArgs args)
            {
                timer.Stop();
                MainWindow_Populate_comboBox_comport();
            };
        }
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MainWindow_CloseSubFunctions();
        }

        private void MainWindow_CloseSubFunctions()
        {
            string notifyMessage = "CloseSubFunctions";
            Console.WriteLine(notifyMessage);

            try
            {
                StopUpdater();
                ProgressStop();
                if (DeveloperSubWindow != null)
                {
                    DeveloperSubWindow.Close();
                }
                foreach (AboutWindow window in Application.Current.Windows.OfType<AboutWindow>())
                {
                    window.Close();
                }
                foreach (SerialConnectionWindow window in Application.Current.Windows.OfType<SerialConnectionWindow>())
                {
                    window.Close();
                }
                foreach (NameChangeWindow window in Application.Current.Windows.OfType<NameChangeWindow>())
                {
                    window.Close();
                }
                foreach (ConnectionHelpWindow connectionhelpWindow in Application.Current.Windows.OfType<ConnectionHelpWindow>())
                {
                    connectionhelpWindow.Close();
                }

                if (CMD_ComPort != null)
                {
                    if (CMD_ComPort.IsOpen)
                    {
                        CMD_ComPort.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public string MainWindow_SendCommand(string command)
        {
            int retryCountdown = 3;
            string serial_result = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(command))
                {
                    return serial_result;
                }

                if (CMD_ComPort == null || !CMD_ComPort.IsOpen)
                {
                    MainWindow_ComPortFailHandler();
                    return serial_result;
                }

                for (; retryCountdown-- > 0;)
                {
                    CMD_ComPort.DiscardInBuffer();
                    CMD_ComPort.DiscardOutBuffer();
                    CMD_ComPort.Write(command + '\n');

                    try
                    {
                        serial_result = CMD_ComPort.ReadLine();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }

                    if (serial_result.Length > 5)
                    {
                        if (serial_result.IndexOf("reply") > 0)
                        {
                            serial_result = serial_result.Substring(serial_result.IndexOf("reply"), serial_result.Length - serial_result.IndexOf("reply"));
                        }
                        break;
                    }
                } // End of For
            }
            catch (Exception sendCommandException)
            {
                Console.WriteLine(sendCommandException.Message);
          
            }

            if (String.IsNullOrEmpty(serial_result))
            {
                PrintToDeveloperWindow(command);
                PrintToDeveloperWindow("ERROR: No reply.");
            }

            return serial_result;
        }

        public bool MainWindow_Populate_comboBox_comport()
        {
            string comPortName = string.Empty;
            bool AutoSelectedPortSuccessfulFlag = false;

            comboBox_comport.SelectedItem = -1;
            comboBox_comport.Items.Clear();

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\cimv2", "SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'"))
                {
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        string deviceName = queryObj["Caption"].ToString();
                        string deviceID = queryObj["DeviceID"].ToString();

                        if(deviceName != null && deviceID != null)
                        {
                            comboBox_comport.Items.Add(deviceName);

                            if (deviceID.IndexOf("VID_0483&PID_5740") > -1)
                            {
                                // This is currently a generic VID PID that we need to manage.
                                comboBox_comport.Text = deviceName;
                                AutoSelectedPortSuccessfulFlag = true;
                            }
                        }
                    }

                    if (comboBox_comport.Text == "")
                    {
                        comboBox_comport.SelectedIndex = 0;
                    }
                }
            }
            catch
            {
                    System.Windows.MessageBox.Show("Error encountered while searching for COM ports", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return AutoSelectedPortSuccessfulFlag;
        }

        bool MainWindow_Connect_To_Device()
        {
            string serialCommand = string.Empty;
            string portName = string.Empty;
            bool StatusFlag = false;

            if (string.IsNullOrEmpty(comboBox_comport.Text))
            {
                System.Windows.MessageBox.Show("No COM Port selected.\n\n• Click the \"Discover\" button.\n• Select the COM Port from the drop-down list", "Error",  System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
            else
            {
                //Find the "(COM)" string to find where the "COM" information starts within a string that has multiple informations such as "USB-SERIAL CH340 (COM38)"
                int endIndexOfComPort = comboBox_comport.Text.IndexOf("(COM");

                //The "+1" used ahead of the "endMarker" removes the parenthesis
                //Final string should be "COM38"
                string comPort = comboBox_comport.Text.Substring(endIndexOfComPort + 1, comboBox_comport.Text.Length - endIndexOfComPort - 2);

                string ResultString = ((MainWindow)System.Windows.Application.Current.MainWindow).MainWindow_Connect_To_COM_Port(comPort);

                if (string.IsNullOrEmpty(ResultString))
                {
                    StatusFlag = true;
                }
                else
                {
                    System.Windows.MessageBox.Show(ResultString, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            return StatusFlag;
        }

        public void MainWindow_ConfigUpdateFailHandler(string errorMsg)
        {
            try
            {
                OfflineModeFlag = true;

                MainWindow_CloseSubFunctions();

                System.Windows.MessageBox.Show( "Device communication failure:\n" + errorMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception) { }
        }

        public void MainWindow_ComPortFailHandler()
        {
            if (!OfflineModeFlag)
            {
                OfflineModeFlag = true;

                MainWindow_CloseSubFunctions();

                System.Windows.MessageBox.Show("COM Port failure. Closing Port.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public string MainWindow_Connect_To_COM_Port(String comPortName)
        {
            string result = string.Empty;
            
            try
            {
                try
                {
                    CMD_ComPort.Close();
                }
                catch { }

                CMD_ComPort = new SerialPort();
                CMD_ComPort.Handshake = Handshake.None;
                CMD_ComPort.Parity = Parity.None;
                CMD_ComPort.StopBits = StopBits.One;
                CMD_ComPort.BaudRate = 115200;
                CMD_ComPort.ReadTimeout = 2000;
                CMD_ComPort.PortName = comPortName;
                CMD_ComPort.Open();

                if (CMD_ComPort.IsOpen)
                {
                    if (TestDeviceConnection())
                    {
                        return string.Empty;
                    }
                    else
                    {
                        result = "Could not connect to device.\n\n• Check the COM port selection\n• Check cable connection to device\n• Check the device is switched on\n• Try switching device off & on";
                    }
                }
                else
                {
                    result = "Failed to open COM port.\n\n• Check if another application is using the COM port\n• Check your Device Manager COM port settings\n• Restart Windows";
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("does not exist"))
                {
                    result = "Failed to open COM port.\n\n• Power device off\n• Wait 2 seconds\n• Power device on";
                }
                else
                {
                    result = "Failed to open COM port:\n" + ex.Message + "\n\n• Check if another application is using the COM port\n• Check your Device Manager COM port settings\n• Restart Windows";
                }
            }
            return result;
        }

        public void MainWindow_DisconnectFromDevice()
        {
            try
            {
                if (CMD_ComPort != null)
                {
                    if (CMD_ComPort.IsOpen)
                    {
                        CMD_ComPort.Close();
                    }
                }

                MainWindow_DeviceIsConnectedFlag = false;
            }
            catch { }
        }
        
        public bool TestDeviceConnection()
        {
            int retries = 0;
            bool status = false;
            string serial_result = String.Empty;

            try
            {
                for (; retries <= 2; retries++)
                {
                    CMD_ComPort.DiscardInBuffer();
                    CMD_ComPort.DiscardOutBuffer();
                    CMD_ComPort.Write("ver" + '\n');
                    Thread.Sleep(100);
                    serial_result = CMD_ComPort.ReadExisting();
                    Console.WriteLine("Send: ver(" + retries + "): " + serial_result);

                    if (serial_result.Length > 5)
                    {
                        if (serial_result.Contains("Bootloader Version") || serial_result.Contains("Application Version"))
                        {
                            OfflineModeFlag = false;
                            status = true;
                            if (serial_result.Contains("Application Version"))
                            {
                                deviceIsInBootloaderModeFlag = false;
                                deviceIsInBootloaderMode_counterTodisplayError = 0;
                                break;
                            }
                            else
                            {
                                deviceIsInBootloaderMode_counterTodisplayError += 1;
                                if (deviceIsInBootloaderMode_counterTodisplayError > deviceIsInBootloaderMode_displayErrorAtCount)
                                {
                                    deviceIsInBootloaderModeFlag = true;
                                    if (deviceIsInBootloaderMode_errorHasBeenDisplayed == false)
                                    {
                                        deviceIsInBootloaderMode_errorHasBeenDisplayed = true;
                                        System.Windows.MessageBox.Show("Device is in bootloader mode. Please proceed with updating the firmware.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                        UpdateFirmware(); // Auto select updater
                                    }
                                    deviceIsInBootloaderMode_counterTodisplayError = 3; // Reset counter
                                    break;
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return status;
        }

        public int GetEndIndexOf(string source, string value)
        {
            int indexOfValue = source.IndexOf(value);

            if (indexOfValue >= 0)
            {
                indexOfValue += value.Length; // Set the index to the end of the value
            }
            return indexOfValue;
        }

        private void PrintToDeveloperWindow(string message)
        {
            if (DeveloperSubWindow != null && PrintToDeveloperWindowEnabledFlag)
            {
                DeveloperSubWindow.DeveloperWindow_PrintMessage(message);
            }
        }

        bool PerformFirmwareSizeCheck(int fileSize)
        {
            bool sizeCheckPassedFlag = false;
            int picosize_bytes = 83968;
            int hssize_bytes = 0;
            int btwpsize_bytes = 196608;              // 192kbyte
            int unknownsize_bytes = 196608;           // 192kbyte

            if (DEVICETYPE == DeviceTypeEnum.PicoBlu)
            {
                sizeCheckPassedFlag = (fileSize == picosize_bytes);
            }
            else if (DEVICETYPE == DeviceTypeEnum.HS_Mixer)
            {
                sizeCheckPassedFlag = (fileSize == hssize_bytes);
            }
            else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel)
            {
                sizeCheckPassedFlag = (fileSize == btwpsize_bytes);
            }
            else
            {
                sizeCheckPassedFlag = (fileSize == unknownsize_bytes);
            }
            return sizeCheckPassedFlag;
        }

        public bool UpdateFirmware()
        {
            bool result = false;
            int progress = 0;
            string serial_result = "";
            string ResultString = "";
            string bootloaderDir = "";

            // show the warning popup
            MessageBoxResult firmwareDefaultResult = System.Windows.MessageBox.Show("Updating firmware MAY default device configuration.\n\n\t If you have not done so,\n please save the configuration before continuing.\n\n Do you wish to continue and update the firmware?", "Configuration Check",
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (firmwareDefaultResult != MessageBoxResult.Yes)
            {
                result = true;
                return result;
            }
            
            OpenFileDialog openFileDialog = new OpenFileDialog();
        
            if (DEVICETYPE == DeviceTypeEnum.PicoBlu)
            {
                bootloaderDir = @"Firmware\PICOBLUV2";
            }
            if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel)
            {
                bootloaderDir = @"Firmware\WPBT";
            }

            openFileDialog.Title = "Load firmware application file";
            openFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory + bootloaderDir;
            openFileDialog.Filter = "bin files (*.bin)|*.bin|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    if (File.Exists(openFileDialog.FileName))
                    {
                        int endIndexOfComPort = comboBox_comport.Text.IndexOf("(COM");
                        string comPort = comboBox_comport.Text.Substring(endIndexOfComPort + 1, comboBox_comport.Text.Length - endIndexOfComPort - 2);

                        StopUpdater();
                        
                        ResultString = MainWindow_Connect_To_COM_Port(comPort);

                        if (string.IsNullOrEmpty(ResultString))
                        {
                            byte[] firmwareFile = File.ReadAllBytes(openFileDialog.FileName);
                            bool SizeCheck = PerformFirmwareSizeCheck(firmwareFile.Length);

                            if (SizeCheck)
                            {
                                ProgressStart("Firmware Update");

                                XMODEM_FullDotNET xm = new XMODEM_FullDotNET(CMD_ComPort, XMODEM_FullDotNET.Variants.XModem1K, 26, 4);

                                CMD_ComPort.DiscardInBuffer();
                                CMD_ComPort.DiscardOutBuffer();

                                if (DEVICETYPE == DeviceTypeEnum.PicoBlu)
                                {
                                    CMD_ComPort.Write("xmodem u p" + '\n');
                                }
                                else if (DEVICETYPE == DeviceTypeEnum.HS_Mixer)
                                {
                                    CMD_ComPort.Write("\n");
                                }
                                else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel)
                                {
                                    CMD_ComPort.Write("xmodem u a" + '\n');
                                }
                                else
                                {
                                    CMD_ComPort.Write("xmodem u a" + '\n');
                                }

                                int retryCountdown = 20;

                                for (; retryCountdown-- > 0;)
                                {
                                    Thread.Sleep(200);
                                    serial_result += CMD_ComPort.ReadExisting();
                                    if (serial_result.Contains("Start XMODEM file send now"))
                                    {
                                        break; // break out of for loop and start the file transfer
                                    }
                                    //in case still no hit continue further down the function
                                }

                                if (serial_result.Length > 0 && serial_result.Contains("Start XMODEM file send now"))
                                {
                                    xm.Send(null);

                                    foreach (byte[] dataBlock in firmwareFile.Slices(1024, false))
                                    {
                                        xm.AddToOutboundPacket(dataBlock);
                                        progress = (xm.TotalUserDataBytesSent * 100) / firmwareFile.Length;
                                        ProgressUpdate(progress);
                                    }
                                    xm.EndFile();
                                    ProgressStop();

                                    serial_result = CMD_ComPort.ReadExisting();

                                    // Test results
                                    if (xm.TotalUserDataBytesSent == firmwareFile.Length && !serial_result.Contains("ERROR"))
                                    {
                                        // END test for results

                                        ProgressStart("Resetting Device");
                                        ProgressUpdate(new Random().Next(30, 50));
                                        Thread.Sleep(3500);

                                        retryCountdown = 5;
                                        for (; retryCountdown-- > 0;)
                                        {
                                            Thread.Sleep(200);
                                            if (TestDeviceConnection())
                                            {
                                                break; // break out of for loop and finish with next section
                                            }
                                        }

                                        if (retryCountdown > 0)
                                        {
                                            try
                                            {
                                                Console.WriteLine("Resetting device...");
                                                CMD_ComPort.DiscardInBuffer();
                                                CMD_ComPort.DiscardOutBuffer();
                                                CMD_ComPort.Write("reset" + '\n');

                                                //Temp fix to stop the app from crashing
                                                CMD_ComPort.Close();
                                                OfflineModeFlag = true;
                                            }
                                            catch {} //This will fall through due to app getting rebooted and port closing

                                            for (progress = 1; progress <= 100; progress++)
                                            {
                                                ProgressUpdate(new Random().Next(60, 80));
                                                Thread.Sleep(100);

                                                try
                                                {
                                                    ProgressUpdate(100);
                                                    Thread.Sleep(3000);
                                                    ProgressUpdate(100);
                                                    Thread.Sleep(2000);
                                                    ProgressUpdate(100);
                                                    Thread.Sleep(2000);

                                                    ResultString = MainWindow_Connect_To_COM_Port(CMD_ComPort.PortName);

                                                    if (string.IsNullOrEmpty(ResultString))
                                                    {
                                                        if (TestDeviceConnection())
                                                        {
                                                            Console.WriteLine("Reconnected to device after " + (progress * 100) + "ms");
                                                            ProgressStop();
                                                            System.Windows.MessageBox.Show("Firmware update completed.", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                            result = true;
                                                            break; // Connected, break and exit
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Console.WriteLine("err " + ResultString);
                                                    }
                                                }
                                                catch { }
                                            }

                                            ProgressStop();

                                            if (!string.IsNullOrEmpty(ResultString) || progress >= 100)
                                            {
                                                System.Windows.MessageBox.Show("Firmware update incomplete.\nUnable to reset device.\n\n• Power device off\n• Wait 2 seconds\n• Power device on\n• Wait for device to start up", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                            }
                                        }
                                        else
                                        {
                                            System.Windows.MessageBox.Show("Device connection lost, Firmware update incomplete.\n\n• Power device off\n• Wait 2 seconds\n• Power device on\n• Wait for device to start up", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                        }
                                    }
                                    else
                                    {
                                        System.Windows.MessageBox.Show("Firmware update failed", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                    }
                                }
                                else
                                {
                                    ProgressStop();
                                    System.Windows.MessageBox.Show("Failed to start Firmware update", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                    MainWindow_Disconnect_COMS();
                                }
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("Invalid file", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                                result = true;
                            }
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Could not open file", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        result = true;
                    }
                }
                catch (Exception)
                {
                    ProgressStop();
                    System.Windows.MessageBox.Show("Firmware update failed. Please try again. ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    MainWindow_Disconnect_COMS();                    
                }
            }
            else
            {
                result = true; // Cancelled
            }
            return result;
        }

        public bool MainWindow_ReadBackDeviceConfig()
        {
            if (!ProcessCommand_serial("dev"))
            {
                return false;
            }
            if (!ProcessCommand_serial("app_ver"))
            {
                return false;
            }
            if (!ProcessCommand_serial("pcb_rev"))
            {
                return false;
            }
            if (!ProcessCommand_serial("boot_ver"))
            {
                return false;
            }
            return true;
        }

        public bool MainWindow_ProcessSerialReply(string command, string reply)
        {
            bool MatchFoundFlag = false;
            string tempString = "";

            if (command == "app_ver")
            {
                tempString = reply.Substring(reply.IndexOf(":") + 1, reply.Length - reply.IndexOf(":") - 1);
                ActiveRepo.device_version.app = tempString.Trim().Replace("V", "");
            }
            else if (command == "boot_ver")
            {
                tempString = reply.Substring(reply.IndexOf(":") + 1, reply.Length - reply.IndexOf(":") - 1);
                ActiveRepo.device_version.boot = tempString.Trim().Replace("V", "");
            }
            else if (command == "pcb_rev")
            {
                tempString = reply.Substring(reply.IndexOf(":") + 1, reply.Length - reply.IndexOf(":") - 1);
                ActiveRepo.device_version.pcbrev = tempString.Trim();
            }
            else if (command == "dev")
            {
                tempString = reply.Substring(reply.IndexOf("=") + 1, reply.Length - reply.IndexOf("=") - 1);
                switch (tempString.Trim().ToUpper())
                {
                    case "PICOBLU":                     //picoblu mixer
                        DEVICETYPE = DeviceTypeEnum.PicoBlu;
                        break;
                    case "HS MIXER":                    //hurrican series
                        DEVICETYPE = DeviceTypeEnum.HS_Mixer;
                        break;
                    case "TRUEBLU":                     //trueblu
                        DEVICETYPE = DeviceTypeEnum.TrueBlu;
                        break;
                    case "WPBT":
                        DEVICETYPE = DeviceTypeEnum.BluetoothWallpanel;
                        break;
                    default:
                        DEVICETYPE = DeviceTypeEnum.Unknown;
                        break;
                }
            }

            return MatchFoundFlag;
        }

        public bool MainWindow_ReadBackBluetoothConfig()
        {
            string serial_result = string.Empty;
            string[] splitStrings;

            int retryCountdown = 0;

            try
            {
                LastOperationError = "";

                if (CMD_ComPort == null || !CMD_ComPort.IsOpen)
                {
                    MainWindow_ComPortFailHandler();
                    return false;
                }

                for (; retryCountdown <= 50; retryCountdown++)
                {
                    CMD_ComPort.DiscardInBuffer();
                    CMD_ComPort.DiscardOutBuffer();
                    CMD_ComPort.Write("bt config get" + '\n');
                    Thread.Sleep(100);
                    serial_result = CMD_ComPort.ReadExisting();

                    if (serial_result.Length > 0)
                    {
                        break;
                    }
                }

                if (serial_result.Length > 0)
                {
                    if (serial_result.Contains("No valid bluetooth config file present"))
                    {
                        System.Windows.MessageBox.Show("Device is running in the default configuration.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        splitStrings = serial_result.Split('\n');

                        MainWindow_WriteBluetoothConfigToRepository(splitStrings);
                    }
                    return true;
                }
            }
            catch (Exception sendCommandException)
            {
                Console.WriteLine(sendCommandException.Message);
            }

            return false;
        }

        public bool MainWindow_WriteUIValueToRepository()
        {
            // Check bluetooth name 
            if (textbox_bluetoothName.Text == "")
            {
                System.Windows.MessageBox.Show("Bluetooth name cannot be empty", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            if (textbox_bluetoothPIN.Text.Length < 4)
            {
                System.Windows.MessageBox.Show("Bluetooth PIN cannot be less than 4 digits", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // Bluetooth Settings
            ActiveRepo.bluetooth_config.BT_ENABLED = toggle_enableBluetooth.IsChecked;
            ActiveRepo.bluetooth_config.BT_NAME = textbox_bluetoothName.Text; 
            ActiveRepo.bluetooth_config.PIN_ENABLED = toggle_requirePIN.IsChecked;
            ActiveRepo.bluetooth_config.PIN = textbox_bluetoothPIN.Text;
            ActiveRepo.bluetooth_config.PHONE_ENABLED = toggle_phoneCalling.IsChecked;
            ActiveRepo.bluetooth_config.STEREO_ENABLED = toggle_audioOutputMode.IsChecked;


            // Pairing Mode
            ActiveRepo.bluetooth_config.PAIRING_TIMEOUT_ENABLED = toggle_pairingMode.IsChecked;
            ActiveRepo.bluetooth_config.TIMEOUT_PERIOD = (int)upDown_pairingTimeout.Value;

            // Pairing History
            if (radioButton_history_alwaysforget.IsChecked == true)
                ActiveRepo.bluetooth_config.PAIRING_MODE = "f";
            else if (radioButton_history_rememberdevices.IsChecked == true)
                ActiveRepo.bluetooth_config.PAIRING_MODE = "7";

            return true;
        }

        public bool MainWindow_WriteBluetoothConfigToRepository(string[] configArray)
        {
            string tempString = "";
            bool returnStatus = false;

            if (configArray == null)
            {
                return false;
            }

            try
            {
                for (int i = 0; i < configArray.Length; i++)
                {
                    configArray[i] = configArray[i].Trim();

                    if (configArray[i].Contains("CONFIG_VERSION="))
                    {
                        tempString = configArray[i].Substring(configArray[i].IndexOf("=") + 1, configArray[i].Length - (configArray[i].IndexOf("=") + 1));
                        ActiveRepo.bluetooth_config.CONFIG_VERSION = tempString;
                    }
                    else if (configArray[i].Contains("BT_NAME="))
                    {
                        tempString = configArray[i].Substring(configArray[i].IndexOf("\"") + 1, configArray[i].Length - (configArray[i].IndexOf("\"") + 2));
                        ActiveRepo.bluetooth_config.BT_NAME = tempString;
                    }
                    else if (configArray[i].Contains("BT_ENABLED="))
                    {
                        tempString = configArray[i].Substring(configArray[i].IndexOf("=") + 1, configArray[i].Length - (configArray[i].IndexOf("=") + 1));

                        if (tempString.ToUpper() == "TRUE")
                        {
                            ActiveRepo.bluetooth_config.BT_ENABLED = true;
                        }
                        else
                        {
                            ActiveRepo.bluetooth_config.BT_ENABLED = false;
                        }
                    }
                    else if (configArray[i].Contains("PIN_ENABLED="))
                    {
                        tempString = configArray[i].Substring(configArray[i].IndexOf("=") + 1, configArray[i].Length - (configArray[i].IndexOf("=") + 1));
                        if (tempString.ToUpper() == "TRUE")
                        {
                            ActiveRepo.bluetooth_config.PIN_ENABLED = true;
                        }
                        else
                        {
                            ActiveRepo.bluetooth_config.PIN_ENABLED = false;
                        }
                    }
                    else if (configArray[i].Contains("PIN="))
                    {
                        tempString = configArray[i].Substring(configArray[i].IndexOf("=") + 1, configArray[i].Length - (configArray[i].IndexOf("=") + 1));
                        ActiveRepo.bluetooth_config.PIN = tempString.ToString();
                    }
                    else if (configArray[i].Contains("PHONE_ENABLED="))
                    {
                        tempString = configArray[i].Substring(configArray[i].IndexOf("=") + 1, configArray[i].Length - (configArray[i].IndexOf("=") + 1));
                        if (tempString.ToUpper() == "TRUE")
                        {
                            ActiveRepo.bluetooth_config.PHONE_ENABLED = true;
                        }
                        else
                        {
                            ActiveRepo.bluetooth_config.PHONE_ENABLED = false;
                        }
                    }
                    else if (configArray[i].Contains("PAIRING_TIMEOUT_ENABLED="))
                    {
                        tempString = configArray[i].Substring(configArray[i].IndexOf("=") + 1, configArray[i].Length - (configArray[i].IndexOf("=") + 1));
                        if (tempString.ToUpper() == "TRUE")
                        {
                            ActiveRepo.bluetooth_config.PAIRING_TIMEOUT_ENABLED = true;
                        }
                        else
                        {
                            ActiveRepo.bluetooth_config.PAIRING_TIMEOUT_ENABLED = false;
                        }
                    }
                    else if (configArray[i].Contains("TIMEOUT_PERIOD="))
                    {
                        tempString = configArray[i].Substring(configArray[i].IndexOf("=") + 1, configArray[i].Length - (configArray[i].IndexOf("=") + 1));

                        int valueRead = 0;
                        if (int.TryParse(tempString, out valueRead))
                        {
                            ActiveRepo.bluetooth_config.TIMEOUT_PERIOD = valueRead;
                        }
                    }
                    else if (configArray[i].Contains("PAIRING_MODE="))
                    {
                        tempString = configArray[i].Substring(configArray[i].IndexOf("=") + 1, configArray[i].Length - (configArray[i].IndexOf("=") + 1));
                        ActiveRepo.bluetooth_config.PAIRING_MODE = tempString.ToString();
                    }
                    else if (configArray[i].Contains("STEREO_ENABLED="))
                    {
                        tempString = configArray[i].Substring(configArray[i].IndexOf("=") + 1, configArray[i].Length - (configArray[i].IndexOf("=") + 1));
                        if (tempString.ToUpper() == "TRUE")
                        {
                            ActiveRepo.bluetooth_config.STEREO_ENABLED = true;
                        }
                        else
                        {
                            ActiveRepo.bluetooth_config.STEREO_ENABLED = false;
                        }
                    }
                    else
                    {
                        Console.WriteLine("Unknown command, command is: " + configArray[i]);
                        continue;
                    }
                }
                returnStatus = true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Failed writing bluetooth configuration, error is:" + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                MainWindow_Disconnect_COMS();
            }
            return returnStatus;
        }

        public bool MainWindow_LoadConfigFile(string filename)
        {
            String line;
            StreamReader configFile = null;
            ArrayList configArrayList = new ArrayList();

            if (File.Exists(filename))
            {
                try
                {
                    configFile = new StreamReader(filename);

                    // Validate the config file
                    line = configFile.ReadLine();
                    if (string.Compare(line, "# This is a configuration file for an GardaTra product") != 0)
                    {
                        System.Windows.MessageBox.Show("Invalid configuration file format. Aborting operation.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        configFile.Close();
                        return false;
                    }

                    // Load the file into a arraylist
                    while ((line = configFile.ReadLine()) != null)
                    {
                        configArrayList.Add(line);
                    }

                    // Write the bluetooth config to the repository
                    MainWindow_WriteBluetoothConfigToRepository((string[])configArrayList.ToArray(typeof(string)));

                    // Close config file
                    configFile.Close();
                }
                catch (Exception e)
                {
                    if (configFile != null)
                    {
                        configFile.Close();
                    }
                    System.Windows.MessageBox.Show("Could not read file. Original error: " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

            }
            else
            {
                System.Windows.MessageBox.Show("File does not exist. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }

        // Return String of path or string.empty if an error has occured.
        public string MainWindow_GenerateConfigFile(string filename)
        {
            // Write UI values to repository
            if (MainWindow_WriteUIValueToRepository() == false)
            {
                return "";
            }

            // Save file .cfg
            try
            {
                using (StreamWriter configFile = new StreamWriter(filename))
                {

                    // Write File Header
                    configFile.WriteLine("# This is a configuration file for an GardaTra product");
                    configFile.WriteLine("# Device: " + MainWindow_GetDeviceTypeString());
                    configFile.WriteLine("# Date:   " + DateTime.Now.ToLongDateString());
                    configFile.WriteLine("# Time:   " + DateTime.Now.ToLongTimeString());
                    configFile.WriteLine("#----------------------------------------------------------------------------------------");
                    configFile.WriteLine("# WARNING: Modifying this configuration incorrectly could prevent the device working");

                    // Write Contents
                    configFile.WriteLine("CONFIG_VERSION=" + ActiveRepo.bluetooth_config.CONFIG_VERSION.ToString().ToUpper());
                    configFile.WriteLine("BT_NAME=\"" + ActiveRepo.bluetooth_config.BT_NAME.ToString() + "\"");
                    configFile.WriteLine("BT_ENABLED=" + ActiveRepo.bluetooth_config.BT_ENABLED.ToString().ToUpper());
                    configFile.WriteLine("PIN_ENABLED=" + ActiveRepo.bluetooth_config.PIN_ENABLED.ToString().ToUpper());
                    configFile.WriteLine("PIN=" + ActiveRepo.bluetooth_config.PIN.ToString());
                    configFile.WriteLine("PHONE_ENABLED=" + ActiveRepo.bluetooth_config.PHONE_ENABLED.ToString().ToUpper());
                    configFile.WriteLine("PAIRING_TIMEOUT_ENABLED=" + ActiveRepo.bluetooth_config.PAIRING_TIMEOUT_ENABLED.ToString().ToUpper());
                    configFile.WriteLine("TIMEOUT_PERIOD=" + ActiveRepo.bluetooth_config.TIMEOUT_PERIOD.ToString().ToUpper());
                    configFile.WriteLine("PAIRING_MODE=" + ActiveRepo.bluetooth_config.PAIRING_MODE);
                    configFile.WriteLine("STEREO_ENABLED=" + ActiveRepo.bluetooth_config.STEREO_ENABLED.ToString().ToUpper());
                    configFile.WriteLine('\0');
                    return filename;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Could not write file. Original error: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return "";
        }

        public bool SendConfigToDevice()
        {
            bool result = false;
            int progress = 0;
            
            string serial_result = "";
            string ResultString = "";
            string parentDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GardaTra\\Bluetooth Control Software");
            Directory.CreateDirectory(parentDir);

            string BlueToothFileName = MainWindow_GenerateConfigFile(parentDir + "\\bt.cfg");

            if (BlueToothFileName == "")
            {
                return result;
            }

            // show the warning popup
            MessageBoxResult bluetoothDefaultResult = System.Windows.MessageBox.Show("This will overwrite the current bluetooth setting of the device\n Do you wish to continue?", "Configuration Check",
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (bluetoothDefaultResult != MessageBoxResult.Yes)
            { 
                result = true;
                return result;
            }

            try
            {
                if (File.Exists(BlueToothFileName))
                {
                    if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel) {
                        //Get file size
                        FileInfo fi = new FileInfo(BlueToothFileName);
                        Console.WriteLine("BtConfig FileSize is: " + fi.Length);

                        //set the name
                        if (ProcessCommand_serial("xmodem set filename bt.cfg") == false)
                        {
                            System.Windows.MessageBox.Show("There was an issue when initiating transmission to device. Please try again.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                            return false;
                        }

                        //set the size
                        if (ProcessCommand_serial("xmodem set filesize " + fi.Length) == false)
                        {
                            System.Windows.MessageBox.Show("There was an issue when initiating transmission to device. Please try again.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                            return false;
                        }
                    }

                    int endIndexOfComPort = comboBox_comport.Text.IndexOf("(COM");
                    string comPort = comboBox_comport.Text.Substring(endIndexOfComPort + 1, comboBox_comport.Text.Length - endIndexOfComPort - 2);
                    StopUpdater();
                    ResultString = MainWindow_Connect_To_COM_Port(comPort);

                    if (string.IsNullOrEmpty(ResultString))
                    {
                        byte[] configFile = File.ReadAllBytes(BlueToothFileName);
                        if (configFile.Length < 5 * 1024)
                        {
                            ProgressStart("Bluetooth configuration update");
                            XMODEM_FullDotNET xm = new XMODEM_FullDotNET(CMD_ComPort, XMODEM_FullDotNET.Variants.XModem1K, 26, 4);

                            ProgressUpdate(new Random().Next(40, 70));

                            CMD_ComPort.DiscardInBuffer();
                            CMD_ComPort.DiscardOutBuffer();
                            if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel) {
                                CMD_ComPort.Write("xmodem u f" + '\n');
                            }
                            else if (DEVICETYPE == DeviceTypeEnum.PicoBlu)
                            {
                                CMD_ComPort.Write("xmodem u c" + '\n');
                            }

                            int retryCountdown = 5;
                            for (; retryCountdown-- > 0;)
                            {
                                ProgressUpdate(100);
                                Thread.Sleep(200);
                                serial_result += CMD_ComPort.ReadExisting();
                                if (serial_result.Contains("Start XMODEM file send now"))
                                {
                                    break; // break out of for loop and start the file transfer
                                }
                            }
                            ProgressUpdate(100);

                            if (serial_result.Length > 0 && serial_result.Contains("Start XMODEM file send now"))
                            {
                                xm.Send(null);

                                foreach (byte[] dataBlock in configFile.Slices(1024, false))
                                {
                                    xm.AddToOutboundPacket(dataBlock);
                                    progress = (xm.TotalUserDataBytesSent * 100) / configFile.Length;
                                }
                                ProgressUpdate(100);
                                xm.EndFile();
                                ProgressStop();

                                serial_result = CMD_ComPort.ReadExisting();

                                // Test results
                                if (xm.TotalUserDataBytesSent == configFile.Length && !serial_result.Contains("ERROR"))
                                {
                                    ProgressStart("Resetting Device");
                                    ProgressUpdate(new Random().Next(30, 50));
                                    Thread.Sleep(3500);

                                    retryCountdown = 5;
                                    for (; retryCountdown-- > 0;)
                                    {
                                        Thread.Sleep(200);
                                        if (TestDeviceConnection())
                                        {
                                            break; // break out of for loop and finish with next section
                                        }
                                    }

                                    if (retryCountdown > 0)
                                    {
                                        try
                                        {
                                            Console.WriteLine("Resetting device and attempting to reconnect...");
                                            CMD_ComPort.DiscardInBuffer();
                                            CMD_ComPort.DiscardOutBuffer();
                                            CMD_ComPort.Write("reset" + '\n');

                                            //Temp fix to stop the app from crashing
                                            CMD_ComPort.Close();
                                            OfflineModeFlag = true;
                                        }
                                        catch { } 

                                        for (progress = 1; progress <= 3; progress++)
                                        {
                                            ProgressUpdate(100);
                                            Thread.Sleep(100);
                                            

                                            try
                                            {
                                                ProgressUpdate(100);
                                                Thread.Sleep(3000);
                                                ProgressUpdate(100);
                                                Thread.Sleep(2000);
                                                Thread.Sleep(2000);
                                                ResultString = MainWindow_Connect_To_COM_Port(CMD_ComPort.PortName);

                                                if (string.IsNullOrEmpty(ResultString))
                                                {
                                                    if (TestDeviceConnection())
                                                    {
                                                        Console.WriteLine("Reconnected to device after " + (progress * 100) + "ms");
                                                        ProgressStop();
                                                        System.Windows.MessageBox.Show("Bluetooth configuration has been updated successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                        StartUpdater();
                                                        MainWindowRedraw();
                                                        result = true;
                                                        break; // Connected, break and exit
                                                    }
                                                }
                                                else
                                                {
                                                    Console.WriteLine("err " + ResultString);
                                                }
                                            }
                                            catch { }
                                        }

                                        ProgressStop();

                                        if (!string.IsNullOrEmpty(ResultString) || progress >= 100)
                                        {
                                            System.Windows.MessageBox.Show("Bluetooth configuration update incomplete.\nUnable to reconnect to device.\n\n• Power device off\n• Wait 2 seconds\n• Power device on\n• Wait for device to start up", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                            MainWindow_Disconnect_COMS();
                                        }
                                    }
                                    else
                                    {
                                        System.Windows.MessageBox.Show("Device connection lost, Bluetooth configuration update incomplete.\n\n• Power device off\n• Wait 2 seconds\n• Power device on\n• Wait for device to start up", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                        MainWindow_Disconnect_COMS();
                                    }
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show("Bluetooth configuration update failed", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                }
                            }
                            else
                            {
                                ProgressStop();
                                System.Windows.MessageBox.Show("Failed to start Bluetooth configuration update", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                MainWindow_Disconnect_COMS();
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Invalid file", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                            result = true;
                        }
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Could not open file", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    result = true;
                }
            }
            catch (Exception e)
            {
                ProgressStop();
                
                System.Windows.MessageBox.Show("Bluetooth configuration update failed. " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                MainWindow_Disconnect_COMS();
            }

            return result;
        }
        #endregion

        #region Redraw Operations
        public void MainWindowRedraw()
        {
            MainWindowRemoveEventHandlers();
            // Info Bar
            label_connectedDeviceserialNumber.Content = ActiveRepo.bluetooth_config.BT_NAME;

            comboBox_serial_baudrate.SelectedItem = ActiveRepo.serialrs232_config.baudrate;
            comboBox_serial_databits.SelectedItem = ActiveRepo.serialrs232_config.databits;
            comboBox_serial_stopbits.SelectedItem = ActiveRepo.serialrs232_config.stopbits;
            comboBox_serial_parity.SelectedIndex = ActiveRepo.serialrs232_config.parity;

            toggle_enableBluetooth.IsChecked = ActiveRepo.bluetooth_config.BT_ENABLED;
            textbox_bluetoothName.Text = ActiveRepo.bluetooth_config.BT_NAME;
            toggle_requirePIN.IsChecked = ActiveRepo.bluetooth_config.PIN_ENABLED;
            textbox_bluetoothPIN.Text = ActiveRepo.bluetooth_config.PIN.ToString();
            toggle_phoneCalling.IsChecked = ActiveRepo.bluetooth_config.PHONE_ENABLED;
            toggle_audioOutputMode.IsChecked = ActiveRepo.bluetooth_config.STEREO_ENABLED;

            // Pairing mode
            toggle_pairingMode.IsChecked = ActiveRepo.bluetooth_config.PAIRING_TIMEOUT_ENABLED;
            upDown_pairingTimeout.Value = ActiveRepo.bluetooth_config.TIMEOUT_PERIOD;
            switch(ActiveRepo.bluetooth_config.PAIRING_MODE.ToLower())
            {
                case "f":
                    radioButton_history_alwaysforget.IsChecked = true;
                    break;
                case "7":
                    radioButton_history_rememberdevices.IsChecked = true;
                    break;
                default:
                    System.Windows.MessageBox.Show("Error in Bluetooth Pairing History Setting, \ndefaulting to \"Forget device on disconnect\"", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
            }
            

            MainWindow_UpdateUIElementVisibility();   // Must come last 

            MainWindowAddEventHandlers();
        }

        public void MainWindow_UpdateUIElementVisibility()
        {
            if (DEVICETYPE == DeviceTypeEnum.PicoBlu)
            {
                // Serial Settings GroupBox is hidden
                groupBox_serialSettings.Visibility = Visibility.Hidden;

                // Audio Output Mode
                toggle_audioOutputMode.Visibility = Visibility.Hidden;
                label_audioOutputMode.Visibility = Visibility.Hidden;

                // Show Firmware update Button
                button_UpdateFirmware.Visibility = Visibility.Visible;

                // Show Export Config Button
                button_ExportConfig.Visibility = Visibility.Visible;

                // Show Top Style 1
                grid_topStyle1.Visibility = Visibility.Visible;

                // Hide Top Style 2
                grid_topStyle2.Visibility = Visibility.Hidden;

                //Top Style 1 Picoblu Text
                grid_topStyle1_product_Picoblu.Visibility = Visibility.Visible;

                //Top Style 1 BTWP Text
                grid_topStyle1_product_WPBT.Visibility = Visibility.Hidden;

                //Show Import Picoblu
                button_ImportPicoBlueConfig.Visibility = Visibility.Visible;

                //Hide Import BTWP
                button_ImportBTWPConfig.Visibility = Visibility.Hidden;

                //Hide Import HS Mixer config
                button_ImportHSMixerConfig.Visibility = Visibility.Hidden;

            }
            else if (DEVICETYPE == DeviceTypeEnum.HS_Mixer)
            {
                // Serial Settings GroupBox is hidden
                groupBox_serialSettings.Visibility = Visibility.Hidden;

                // Audio Output Mode
                toggle_audioOutputMode.Visibility = Visibility.Hidden;
                label_audioOutputMode.Visibility = Visibility.Hidden;

                // Hide Firmware update Button
                button_UpdateFirmware.Visibility = Visibility.Hidden;

                // Hide Export Config Button
                button_ExportConfig.Visibility = Visibility.Hidden;

                // Hide Top Style 1
                grid_topStyle1.Visibility = Visibility.Hidden;

                // Show Top Style 2
                grid_topStyle2.Visibility = Visibility.Visible;

                //Top Style 1 Picoblu Text
                grid_topStyle1_product_Picoblu.Visibility = Visibility.Hidden;

                //Top Style 1 BTWP Text
                grid_topStyle1_product_WPBT.Visibility = Visibility.Hidden;

                //Hide Import Picoblu
                button_ImportPicoBlueConfig.Visibility = Visibility.Hidden;

                //Hide Import BTWP
                button_ImportBTWPConfig.Visibility = Visibility.Hidden;

                //Show Import HS Mixer config
                button_ImportHSMixerConfig.Visibility = Visibility.Visible;
            } 
            else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel)
            {
                // Serial Settings GroupBox is hidden
                groupBox_serialSettings.Visibility = Visibility.Hidden;

                // Audio Output Mode
                toggle_audioOutputMode.Visibility = Visibility.Visible;
                label_audioOutputMode.Visibility = Visibility.Visible;

                // Show Firmware update Button
                button_UpdateFirmware.Visibility = Visibility.Visible;

                // Show Export Config Button
                button_ExportConfig.Visibility = Visibility.Visible;

                // Show Top Style 1
                grid_topStyle1.Visibility = Visibility.Visible;

                // Hide Top Style 2
                grid_topStyle2.Visibility = Visibility.Hidden;

                //Top Style 1 Picoblu Text
                grid_topStyle1_product_Picoblu.Visibility = Visibility.Hidden;

                //Top Style 1 BTWP Text
                grid_topStyle1_product_WPBT.Visibility = Visibility.Visible;

                //Hide Import Picoblu
                button_ImportPicoBlueConfig.Visibility = Visibility.Hidden;

                //Show Import BTWP
                button_ImportBTWPConfig.Visibility = Visibility.Visible;

                //Hide Import HS Mixer config
                button_ImportHSMixerConfig.Visibility = Visibility.Hidden;
            }
            else if (DEVICETYPE == DeviceTypeEnum.TrueBlu)
            {
                // Serial Settings GroupBox is visible
                groupBox_serialSettings.Visibility = Visibility.Visible;

                // Audio Output Mode
                toggle_audioOutputMode.Visibility = Visibility.Visible;
                label_audioOutputMode.Visibility = Visibility.Visible;
            }

            if (toggle_enableBluetooth.IsChecked == true)
            {
                groupBox_bluetoothSettings.IsEnabled = true;
            }
            else
            {
                groupBox_bluetoothSettings.IsEnabled = false;
            }

            label_bluetoothPIN.IsEnabled = toggle_requirePIN.IsChecked;
            label_bluetoothPIN_digits.IsEnabled = toggle_requirePIN.IsChecked;
            textbox_bluetoothPIN.IsEnabled = toggle_requirePIN.IsChecked;
            label_pairingHistory.IsEnabled = toggle_requirePIN.IsChecked;
            radioButton_history_alwaysforget.IsEnabled = toggle_requirePIN.IsChecked;
            radioButton_history_rememberdevices.IsEnabled = toggle_requirePIN.IsChecked;
            textBlock_alwaysNeedsPIN.IsEnabled = toggle_requirePIN.IsChecked;
            textBlock_rememberDevices.IsEnabled = toggle_requirePIN.IsChecked;
            grid_TimeoutPeriodGroup.IsEnabled = toggle_pairingMode.IsChecked;
        }

        private void MainWindowAddEventHandlers()
        {
            // Bluetooth Basic Settings & Config
            toggle_enableBluetooth.Checked += HorizontalToggleSwitch_bluetoothEnable_Clicked;
            toggle_enableBluetooth.Unchecked += HorizontalToggleSwitch_bluetoothEnable_Clicked;

            textbox_bluetoothName.TextChanged += TextBox_bluetoothName_TextChanged;

            toggle_requirePIN.Checked += HorizontalToggleSwitch_requirePIN_Clicked;
            toggle_requirePIN.Unchecked += HorizontalToggleSwitch_requirePIN_Clicked;

            textbox_bluetoothPIN.TextChanged += TextBox_bluetoothPIN_ValueChanged;

            toggle_phoneCalling.Checked += HorizontalToggleSwitch_supportPhoneCalling_Clicked;
            toggle_phoneCalling.Unchecked += HorizontalToggleSwitch_supportPhoneCalling_Clicked;

            toggle_audioOutputMode.Checked += HorizontalToggleSwitch_audiooutputMode_Clicked;
            toggle_audioOutputMode.Unchecked += HorizontalToggleSwitch_audiooutputMode_Clicked;

            upDown_pairingTimeout.ValueChanged += UpDown_timeoutPeriod_ValueChanged;

            toggle_pairingMode.Checked += HorizontalToggleSwitch_pairingMode_Clicked;
            toggle_pairingMode.Unchecked += HorizontalToggleSwitch_pairingMode_Clicked;

            radioButton_history_alwaysforget.Checked += RadioButton_pairingHistory_Clicked;
            radioButton_history_alwaysforget.Unchecked += RadioButton_pairingHistory_Clicked;
            radioButton_history_rememberdevices.Checked += RadioButton_pairingHistory_Clicked;
            radioButton_history_rememberdevices.Unchecked += RadioButton_pairingHistory_Clicked;

            // Serial Settings Config
            comboBox_serial_baudrate.SelectionChanged += ComboBox_serial_baudrate_SelectionChanged;
            comboBox_serial_databits.SelectionChanged += ComboBox_serial_databits_SelectionChanged;
            comboBox_serial_stopbits.SelectionChanged += ComboBox_serial_stopbits_SelectionChanged;
            comboBox_serial_parity.SelectionChanged += ComboBox_serial_parity_SelectionChanged;
            comboBox_comport.SelectionChanged += ComboBox_comport_SelectionChanged;

            Closing += MainWindow_Closing;
        }

        private void MainWindowRemoveEventHandlers()
        {
            // Bluetooth Settings
            toggle_enableBluetooth.Checked -= HorizontalToggleSwitch_bluetoothEnable_Clicked;
            toggle_enableBluetooth.Unchecked -= HorizontalToggleSwitch_bluetoothEnable_Clicked;

            textbox_bluetoothName.TextChanged -= TextBox_bluetoothName_TextChanged;

            toggle_requirePIN.Checked -= HorizontalToggleSwitch_requirePIN_Clicked;
            toggle_requirePIN.Unchecked -= HorizontalToggleSwitch_requirePIN_Clicked;

            textbox_bluetoothPIN.TextChanged -= TextBox_bluetoothPIN_ValueChanged;

            toggle_phoneCalling.Checked -= HorizontalToggleSwitch_supportPhoneCalling_Clicked;
            toggle_phoneCalling.Unchecked -= HorizontalToggleSwitch_supportPhoneCalling_Clicked;

            toggle_audioOutputMode.Checked -= HorizontalToggleSwitch_audiooutputMode_Clicked;
            toggle_audioOutputMode.Unchecked -= HorizontalToggleSwitch_audiooutputMode_Clicked;

            upDown_pairingTimeout.ValueChanged -= UpDown_timeoutPeriod_ValueChanged;

            toggle_pairingMode.Checked -= HorizontalToggleSwitch_pairingMode_Clicked;
            toggle_pairingMode.Unchecked -= HorizontalToggleSwitch_pairingMode_Clicked;

            radioButton_history_alwaysforget.Checked -= RadioButton_pairingHistory_Clicked;
            radioButton_history_alwaysforget.Unchecked -= RadioButton_pairingHistory_Clicked;
            radioButton_history_rememberdevices.Checked -= RadioButton_pairingHistory_Clicked;
            radioButton_history_rememberdevices.Unchecked -= RadioButton_pairingHistory_Clicked;

            // Serial Settings Config
            comboBox_serial_baudrate.SelectionChanged -= ComboBox_serial_baudrate_SelectionChanged;
            comboBox_serial_databits.SelectionChanged -= ComboBox_serial_databits_SelectionChanged;
            comboBox_serial_stopbits.SelectionChanged -= ComboBox_serial_stopbits_SelectionChanged;
            comboBox_serial_parity.SelectionChanged -= ComboBox_serial_parity_SelectionChanged;
            comboBox_comport.SelectionChanged -= ComboBox_comport_SelectionChanged;
        }

        #endregion

        #region Operation Handlers

        private void TopBanner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void Button_Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Button_Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }
        private void Button_Restore_Click(object sender, RoutedEventArgs e)
        {
            WindowInteropHelper windowOfProgram = new WindowInteropHelper(Window.GetWindow(this));
            System.Windows.Forms.Screen currentMonitor = System.Windows.Forms.Screen.FromHandle(windowOfProgram.Handle);

            int widthOfCurrentMonitor = currentMonitor.WorkingArea.Width;
            int heightOfCurrentMonitor = currentMonitor.WorkingArea.Height;

            // for debugging purposes
            Console.WriteLine("Current monitor is " + currentMonitor.DeviceName);
            Console.WriteLine("Current monitor width = " + currentMonitor.WorkingArea.Width);
            Console.WriteLine("Current monitor height = " + currentMonitor.WorkingArea.Height);

            // checks if the window can fit in a monitor, if not then change the window 
            // the following if else statements also work as a stretch horizontally only
            if (widthOfCurrentMonitor < 840)
            {
                this.Width = widthOfCurrentMonitor;
                this.Height = widthOfCurrentMonitor * 768 / 840;// multiply by the ratio the form should be
            }
            else if(heightOfCurrentMonitor < 768)
            {
                this.Width = heightOfCurrentMonitor * 840 / 768;
                this.Height = heightOfCurrentMonitor;
            }
            else
            {
                this.Width = 840;
                this.Height = 768;
            }

            // centers the window into the middle of the monitor the window opened in
            this.Top = heightOfCurrentMonitor / 2 - this.Height / 2 + currentMonitor.WorkingArea.Top;
            this.Left = widthOfCurrentMonitor / 2 - this.Width / 2 + currentMonitor.WorkingArea.Left;
        }
        private void Button_Manual_Click(object sender, RoutedEventArgs e)
        {
            switch (DEVICETYPE)
            {
                case DeviceTypeEnum.PicoBlu:
                    System.Diagnostics.Process.Start("https://docs.gardatra.com.au/website/Mixer%20Amplifiers/PICOBLUv2-Manual.pdf");
                    break;
                case DeviceTypeEnum.BluetoothWallpanel:
                    System.Diagnostics.Process.Start("https://docs.gardatra.com.au/website/Program%20Sources/WPBT-Manual.pdf");
                    break;
                case DeviceTypeEnum.TrueBlu:
                    System.Diagnostics.Process.Start("https://docs.gardatra.com.au/website/Mixer%20Amplifiers/PICOBLUv2-Manual.pdf");
                    break;
                case DeviceTypeEnum.HS_Mixer:
                    System.Diagnostics.Process.Start("https://docs.gardatra.com.au/website/Mixer%20Amplifiers/HSv2-Series-Manual.pdf");
                    break;
            }
        }
        private void Button_Website_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.gardatra.com.au");
        }
        private void Button_About_Click(object sender, RoutedEventArgs e)
        {
            if (DEVICETYPE == DeviceTypeEnum.PicoBlu)
            {
                MainWindow_ReadBackDeviceConfig();
            }
            else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel) {
                MainWindow_ReadBackDeviceConfig();
            }

            if (AboutSubWindow == null || AboutSubWindow.IsLoaded == false)
            {
                AboutSubWindow = new AboutWindow();
                AboutSubWindow.ShowInTaskbar = false;
                AboutSubWindow.Owner = System.Windows.Application.Current.MainWindow;
                AboutSubWindow.UpdateFormValues();
                AboutSubWindow.Show();
            }
            else
            {
                AboutSubWindow.Activate();
            } 
        }
        private void Button_Developer_Click(object sender, RoutedEventArgs e)
        {
            if (DeveloperSubWindow == null || DeveloperSubWindow.IsLoaded == false)
            {
                DeveloperSubWindow = new DeveloperWindow();
                DeveloperSubWindow.ShowInTaskbar = false;
                DeveloperSubWindow.Owner = System.Windows.Application.Current.MainWindow;
                DeveloperSubWindow.Show();
            }
            else
            {
                DeveloperSubWindow.Activate();
            } 
        }
        private void Button_FirmwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Call window once firmware button is pushed
            foreach (AboutWindow window in Application.Current.Windows.OfType<AboutWindow>())
            {
                window.Close();
            }
            foreach (SerialConnectionWindow window in Application.Current.Windows.OfType<SerialConnectionWindow>())
            {
                window.Close();
            }
            foreach (NameChangeWindow window in Application.Current.Windows.OfType<NameChangeWindow>())
            {
                window.Close();
            }

            StopUpdater();
            MainWindow_DisconnectFromDevice();
            MainWindow_HandleDeviceIsConnected();

            if (DEVICETYPE == DeviceTypeEnum.PicoBlu)
            {
                if (AlertPopUpSubWindow == null || AlertPopUpSubWindow.IsLoaded == false)
                {
                    AlertPopUpSubWindow = new AlertPopUpWindow();
                    AlertPopUpSubWindow.ShowInTaskbar = false;
                    AlertPopUpSubWindow.performAction = new Action(MainWindow_PerformFirmwareUpdate_PicoBlu);
                    AlertPopUpSubWindow.performCloseWindow = new Action(MainWindow_Connect_COMS);
                    AlertPopUpSubWindow.Owner = System.Windows.Application.Current.MainWindow;

                    AlertPopUpSubWindow.TitleText = "Information";
                    AlertPopUpSubWindow.ConfirmationText = "Continue";
                    AlertPopUpSubWindow.PromptText = "The device needs to be placed in bootloader mode to update the firmware. " +
                        "This can be done using the following steps below:" +
                        "\n1. Turn the mains power switch on the front panel to off" +
                        "\n2. Unplug the USB-C cable from the device" +
                        "\n3. Hold down the Bluetooth pairing button while re-inserting the " +
                        "   USB-C cable back into the device and then release the pairing button" +
                        "\n4. Turn the mains power switch on the front panel to on\n" +
                        "Please press continue once the above procedure has been followed";
                    AlertPopUpSubWindow.UpdateFormValues();
                    AlertPopUpSubWindow.Show();
                }
                else
                {
                    AlertPopUpSubWindow.Activate();
                }
            }
            else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel)
            {
                MainWindow_PerformFirmwareUpdate_WPBT();
            }
        }
        private void MainWindow_PerformFirmwareUpdate_PicoBlu()
        {
            MainWindow_DeviceIsConnectedFlag = MainWindow_Connect_To_Device();
            MainWindow_HandleDeviceIsConnected();

            if (MainWindow_DeviceIsConnectedFlag == true)
            {
                AlertPopUpSubWindow.Hide();
                UpdateFirmware();
                MainWindow_Connect_COMS();
            }
        }
        private void MainWindow_PerformFirmwareUpdate_WPBT()
        {
            MainWindow_DeviceIsConnectedFlag = MainWindow_Connect_To_Device();
            MainWindow_HandleDeviceIsConnected();

            if (MainWindow_DeviceIsConnectedFlag == true)
            {
                UpdateFirmware();
                MainWindow_Connect_COMS();
            }

        }
        private void MainWindow_ExportBluetoothConfig()
        {
            // Select a folder instead of a file dialog
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            try
            {
                folderDialog.Description = "Select the folder to save the configuration to:";
                folderDialog.ShowNewFolderButton = true; //Enables button to "Make New Folder"
                
                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string fileName = "bt.cfg";
                    string savedFolder = folderDialog.SelectedPath + "\\";
                    string SavedFile = savedFolder + fileName;
                    Boolean fileExists = false; // Initialising flag

                    foreach (string f in Directory.GetFiles(folderDialog.SelectedPath)) 
                    {
                        if (f == SavedFile)
                        {
                            fileExists = true;
                            break;
                        }
                    }

                    if (fileExists == true)
                    {
                        MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("There is an " +
                            "existing configuration file in the folder. \nPlease choose another folder OR " +
                            "click OK to overwrite. \nFile name is \"bt.cfg\"", "Error", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Hand);
                        if (messageBoxResult != System.Windows.MessageBoxResult.OK)
                            return;
                    }

                    MainWindow_GenerateConfigFile(SavedFile);
                    System.Windows.MessageBox.Show("File successfully exported", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    System.Diagnostics.Process.Start("explorer.exe", savedFolder);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Could not export config. Error: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void MainWindow_ExportBluetoothConfig_old()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            try
            {
                saveFileDialog.Title = "Save configuration file";
                saveFileDialog.InitialDirectory = @"";
                saveFileDialog.Filter = "cfg files (*.cfg)|*.cfg";
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.CheckFileExists = false;
                saveFileDialog.CheckPathExists = true;
                saveFileDialog.FileName = "bt";

                if (saveFileDialog.ShowDialog() == true)
                {
                    string fileName = saveFileDialog.SafeFileName;
                    MainWindow_GenerateConfigFile(saveFileDialog.FileName);
                    System.Windows.MessageBox.Show("File successfully exported", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    string fileDirectory = saveFileDialog.FileName.Remove(saveFileDialog.FileName.IndexOf(fileName), saveFileDialog.FileName.Length - saveFileDialog.FileName.IndexOf(fileName));
                    System.Diagnostics.Process.Start("explorer.exe", fileDirectory);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Could not export config. Error: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void MainWindow_ImportBluetoothConfig()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            try
            {
                openFileDialog.Title = "Load configuration file";
                openFileDialog.InitialDirectory = @"";
                openFileDialog.Filter = "cfg files (*.cfg)|*.cfg";
                openFileDialog.FilterIndex = 1;

                if (openFileDialog.ShowDialog() == true)
                {
                    string fileName = openFileDialog.SafeFileName;

                    if (MainWindow_LoadConfigFile(openFileDialog.FileName))
                    {
                        System.Windows.MessageBox.Show("File successfully imported", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Could not export config. Error: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void Button_RestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            DefaultRepo("b");
            DefaultRepo("s");
            MainWindowRedraw();
            System.Windows.MessageBox.Show("Default configuration has been applied. " +
                "\nEnsure the device configuration is applied by updating the device configuration.", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        void StartUpdater()
        {
            if (statusUpdater == null)
            {
                statusUpdater = new Updater();
                if (statusUpdater != null)
                {
                    statusUpdater.performConnectionStatusUpdate += new EventHandler<DataEventArgs>(performConnectionStatusUpdate);
                    statusUpdater.performConfigUpdate += PerformConfigUpdate; 
                    statusUpdater.Start();
                }
            }
        }

        void StopUpdater()
        {
            if (statusUpdater != null)
            {
                statusUpdater.Stop();
                statusUpdater = null;
            }
        }

        public void PerformLocalConfigUpdate(object s, DataEventArgs e)
        {
            //Not using this function currently. Instead using PerformConfigUpdate since it only happens once to avoid constant refresh
        }

        public void performConnectionStatusUpdate(object s, DataEventArgs e)
        {
            if (statusUpdater != null)
            {
                this.Dispatcher.Invoke(new Action(delegate
                {
                    // Perform Connection Update
                    PerformConnectionStatusChecker();
                }));
            }
        }

        public void PerformStatusUpdate(object s, DataEventArgs e)
        {
            if (statusUpdater != null)
            {
                this.Dispatcher.Invoke(new Action(delegate
                {
                }));
            }
        }

        public void PerformConfigUpdate(object s, DataEventArgs e)
        {
            // For now, just perform this once upon connect.
            if (statusUpdater != null)
            {
                this.Dispatcher.Invoke(new Action(delegate
                {
                    PerformConfigUIUpdate();
                }));
            }
        }

        public void PerformConfigUIUpdate() {
        }

        public void PerformConnectionStatusChecker()
        {
            if (statusUpdater != null)
            {
                if (TestDeviceConnection())
                {
                    MainWindow_DeviceIsConnectedFlag = true;
                    DeviceConnection_Counter = 0;
                }
                else
                {
                    if (DeviceConnection_Counter > DeviceConnection_DebounceCount)
                    {
                        MainWindow_DeviceIsConnectedFlag = false;
                        System.Windows.MessageBox.Show("Device connection lost, please check the device connection and try again", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        MainWindow_Disconnect_COMS();
                    }
                    else
                    {
                        DeviceConnection_Counter += 1;
                    }
                }
            }
        }
        #endregion

        public void DefaultRepo(String tag)
        {
            if (tag == "a")
            { // Device Version
                ActiveRepo.device_version.app = "-";
                ActiveRepo.device_version.boot = "-";
                ActiveRepo.device_version.pcbrev = "-";
            }

            if (tag == "a" || tag == "b")
            {/* Bluetooth commands */ 
                // Config
                ActiveRepo.bluetooth_config.BT_ENABLED = true;
                ActiveRepo.bluetooth_config.CONFIG_VERSION = "1.0.0";
                ActiveRepo.bluetooth_config.BT_NAME = "BT AUDIO";
                ActiveRepo.bluetooth_config.PIN_ENABLED = true;
                ActiveRepo.bluetooth_config.PIN = "2626";
                ActiveRepo.bluetooth_config.PHONE_ENABLED = false;
                ActiveRepo.bluetooth_config.PAIRING_TIMEOUT_ENABLED = true;
                ActiveRepo.bluetooth_config.TIMEOUT_PERIOD = 60;
                ActiveRepo.bluetooth_config.PAIRING_MODE = "7";
                ActiveRepo.bluetooth_config.STEREO_ENABLED = true;
            }

            if (tag == "a" || tag == "s")
            { /* Serial commands */
                ActiveRepo.serialrs232_config.baudrate = 115200;
                ActiveRepo.serialrs232_config.databits = 8;
                ActiveRepo.serialrs232_config.stopbits = 1;
                ActiveRepo.serialrs232_config.parity = 0;
            }
        }

        private bool ProcessCommand_serial(String serialCommand)
        {
            String serial_result = string.Empty;
            int retryCountdown = 0;
            try
            {
                LastOperationError = "";
                if (CMD_ComPort == null || !CMD_ComPort.IsOpen)
                {
                    MainWindow_ComPortFailHandler();
                    return false;
                }

                for (; retryCountdown <= 2; retryCountdown++)
                {
                    CMD_ComPort.DiscardInBuffer();
                    CMD_ComPort.DiscardOutBuffer();
                    CMD_ComPort.Write(serialCommand.ToString() + '\n');
                    Thread.Sleep(100);
                    serial_result = CMD_ComPort.ReadExisting();

                    if (serial_result.Length > 0)
                    {
                        break;
                    }
                } // End of For

                if (serial_result.Length > 0)
                {
                    MainWindow_ProcessSerialReply(serialCommand, serial_result);
                    return true;
                }
            }
            catch (Exception sendCommandException)
            {
                Console.WriteLine(sendCommandException.Message);
            }

            return false;
        }

        private bool ProcessCommand_get(CommandHandler cmdHandler)
        {
            bool status = false;
            int section = 0;
            int group = 0;
            int group2 = 0;
            int param = 0;
            int resultIndex;

            String command;
            String serial_result = string.Empty;

            try
            {
                LastOperationError = "";
                if (CMD_ComPort == null || !CMD_ComPort.IsOpen)
                {
                    MainWindow_ComPortFailHandler();
                    return false;
                }

                command = "get " + cmdHandler.section + " " + cmdHandler.group + " " + cmdHandler.param;
                if (cmdHandler.sub != null && cmdHandler.sub != string.Empty)
                {
                    command = command + " " + cmdHandler.sub;
                }
                if (cmdHandler.ssub != null && cmdHandler.ssub != string.Empty)
                {
                    command = command + " " + cmdHandler.ssub;
                }

                
                serial_result = MainWindow_SendCommand(command);

                
                Console.WriteLine("SEND :" + command);
                Console.WriteLine("REPLY:" + serial_result + "\n");

                if (serial_result.Length > 0)
                {
                    if ((cmdHandler.param != "status") &&
                        (cmdHandler.param != "amp") &&
                        (cmdHandler.sub != "status"))
                    {
                        PrintToDeveloperWindow(command);
                        PrintToDeveloperWindow(serial_result);
                        PrintToDeveloperWindow(serial_result);
                    }

                    string[] splitString = serial_result.Split(new char[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    // Does the returned string length match the sent command ?
                    if (splitString.Count() >= 5 && splitString[0] == "reply" && splitString[1] == cmdHandler.section && splitString[2] == cmdHandler.group && splitString[3] == cmdHandler.param)
                    {
                        if (cmdHandler.sub == null || (splitString.Count() >= 6 && splitString[4] == cmdHandler.sub))
                        {
                            if (cmdHandler.ssub == null || (splitString.Count() >= 7 && splitString[5] == cmdHandler.ssub))
                            {
                                resultIndex = splitString.Count() - 1;

                                // Retrieving UI Element Indexes
                                Regex r = new Regex(@"\d+");
                                Match m = r.Match(cmdHandler.section);
                                if (m.Success)
                                {
                                    section = Int32.Parse(m.Value) - 1;
                                }
                                m = r.Match(cmdHandler.group);
                                if (m.Success)
                                {
                                    group = Int32.Parse(m.Value) - 1;
                                    string tempstr = cmdHandler.group.Substring(m.Index + 1);
                                    m = r.Match(tempstr);
                                    if (m.Success)
                                    {
                                        group2 = Int32.Parse(m.Value) - 1;
                                    }
                                }
                                m = r.Match(cmdHandler.param);
                                if (m.Success)
                                {
                                    param = Int32.Parse(m.Value) - 1;
                                }

                                // Update UI
                                if (splitString[resultIndex] != null)
                                {
                                    if (splitString[resultIndex].Contains("error:") == false)
                                    {
                                        status = cmdHandler.valueHandler(section, group, group2, param, splitString[resultIndex]);
                                    }
                                    else
                                    {
                                        LastOperationError = splitString[resultIndex];
                                    }
                                }
                            }
                        }
                    }
                } // End of if (reply.Length > 0)
            }
            catch (Exception sendCommandException)
            {
                Console.WriteLine(sendCommandException.Message);
            }

            return status;
        }

        private bool ProcessCommand_set(CommandHandler cmdHandler)
        {
            bool bSuccess = false;
            int i;

            String command;
            String serial_result = string.Empty;

            LastOperationError = "";
            if (CMD_ComPort == null || !CMD_ComPort.IsOpen)
            {
                MainWindow_ComPortFailHandler();
                return false;
            }

            // Send command
            command = "set " + cmdHandler.section + " " + cmdHandler.group + " " + cmdHandler.param;
            if (cmdHandler.sub != null && cmdHandler.sub != string.Empty)
            {
                command = command + " " + cmdHandler.sub;
            }
            if (cmdHandler.ssub != null && cmdHandler.ssub != string.Empty)
            {
                command = command + " " + cmdHandler.ssub;
            }
            command = command + " " + cmdHandler.value;

            serial_result = MainWindow_SendCommand(command);

            // Get reply
            if (serial_result.Length > 0)
            {
                if (cmdHandler.param != "status")
                {
                    PrintToDeveloperWindow(command);
                    PrintToDeveloperWindow(serial_result);
                }

                string[] splitString = serial_result.Split(new char[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                // Does the returned string length match the sent command ?
                if (splitString.Count() >= 5 && splitString[0] == "reply" && splitString[1] == cmdHandler.section && splitString[2] == cmdHandler.group && splitString[3] == cmdHandler.param)
                {
                    if (cmdHandler.sub == null || (splitString.Count() >= 6 && splitString[4] == cmdHandler.sub))
                    {
                        // OK to here
                        if (cmdHandler.ssub == null || (splitString.Count() >= 7 && splitString[5] == cmdHandler.ssub))
                        {
                            int lastIndex = splitString.Count() - 1;

                            if (splitString[lastIndex] != null)
                            {
                                if (splitString[lastIndex].Contains("error:") == false)
                                {
                                    if (splitString[lastIndex] == cmdHandler.value)
                                    {
                                        bSuccess = true;
                                    }
                                }
                                else
                                {
                                    LastOperationError = splitString[lastIndex];
                                }
                            }
                        }
                    }
                }
            } // End of if (reply.Length > 0)

            return bSuccess;
        }

        #region Serial_COM_Handlers
        //DEVICE VERSIONS
        private bool RepoSet_device_version_serial(int sectionX, int groupX, int groupY, int paramX, string value)
        {
            ActiveRepo.device_version.serial = value;
            return true;
        }

        public string RepoGet_device_version_serial()
        {
            return ActiveRepo.device_version.serial;
        }

        private bool RepoSet_device_version_pcbrev(int sectionX, int groupX, int groupY, int paramX, string value)
        {
            return false;
        }

        public string RepoGet_device_version_pcbrev()
        {
            return ActiveRepo.device_version.pcbrev;
        }

        private bool RepoSet_device_version_app(int sectionX, int groupX, int groupY, int paramX, string value)
        {
            if (value.Contains(","))
            {
                value = value.Replace(",", ".");
            }
            ActiveRepo.device_version.app = value;
            return true;
        }

        public string RepoGet_device_version_app()
        {
            return ActiveRepo.device_version.app;
        }

        private bool RepoSet_device_version_boot(int sectionX, int groupX, int groupY, int paramX, string value)
        {
            if (value.Contains(","))
            {
                value = value.Replace(",", ".");
            }
            ActiveRepo.device_version.boot = value;
            return true;
        }

        public string RepoGet_device_version_boot()
        {
            return ActiveRepo.device_version.boot;
        }

        private bool RepoSet_device_version_dsp(int sectionX, int groupX, int groupY, int paramX, string value)
        {
            if (value.Contains(","))
            {
                value = value.Replace(",", ".");
            }
            ActiveRepo.device_version.dsp = value;
            return true;
        }

        public string RepoGet_device_version_dsp()
        {
            return ActiveRepo.device_version.dsp;
        }

        private bool RepoSet_device_version_json(int sectionX, int groupX, int groupY, int paramX, string value)
        {
            //Fix the "," that appears and add a "." for JSON
            if (value.Contains(","))
            {
                value = value.Replace(",", ".");
            }
            ActiveRepo.device_version.json = value;
            return true;
        }

        public string RepoGet_device_version_json()
        {
            return ActiveRepo.device_version.json;
        }
        #endregion
        public string MainWindow_GetDeviceTypeString()
        {
            string deviceString = "";
            switch (DEVICETYPE)
            {
                case DeviceTypeEnum.PicoBlu:
                    deviceString = "PICOBLUv2 Mixer Amplifier";
                    break;
                case DeviceTypeEnum.BluetoothWallpanel:
                    deviceString = "Bluetooth Wall Panel";
                    break;
                case DeviceTypeEnum.TrueBlu:
                    deviceString = "TrueBlu";
                    break;
                case DeviceTypeEnum.HS_Mixer:
                    deviceString = "Hurricane Series v2 Mixer Amplifier";
                    break;
            }
            return deviceString;
        }

        private void HorizontalToggleSwitch_rearPanelSwitchMode_Click(object sender, RoutedEventArgs e)
        {
            var tempToggle = sender as HorizontalToggleSwitch;
            bool temp = (bool)tempToggle.IsChecked;
        }

        private void ComboBox_comport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void ComboBox_serial_baudrate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = sender as ComboBox;
            ActiveRepo.serialrs232_config.baudrate = (Int32)combo.SelectedItem;
        }

        private void ComboBox_serial_databits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = sender as ComboBox;
            ActiveRepo.serialrs232_config.databits = (Int32)combo.SelectedItem;
        }

        private void ComboBox_serial_stopbits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = sender as ComboBox;
            ActiveRepo.serialrs232_config.stopbits = (Int32)combo.SelectedItem;
        }

        private void ComboBox_serial_parity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = sender as ComboBox;
            ActiveRepo.serialrs232_config.parity = combo.SelectedIndex;
        }

        private void Button_DeviceSelector_Click(object sender, RoutedEventArgs e)
        {
            // Hide MainWindow
            MainWindow_Disconnect_COMS();
            Application.Current.MainWindow.Hide();
            DeviceTypeSelectorSubWindow.Show();
            DeviceTypeSelectorSubWindow.Activate();
        }

        private void Button_DiscoverCOMS_Click(object sender, RoutedEventArgs e)
        {
            MainWindow_Populate_comboBox_comport();
        }

        private void Button_SendConfiguration_Click(object sender, RoutedEventArgs e)
        {
            SendConfigToDevice();
            MainWindow_Connect_COMS();
        }

        private void Button_RetrieveConfiguration_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow_DeviceIsConnectedFlag == true)
            {
                MainWindow_ReadBackBluetoothConfig();
                MainWindowRedraw();
                System.Windows.MessageBox.Show("Successfully retrieve configuration from device", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void Button_PicoBlu_SaveConfig_Click(object sender, RoutedEventArgs e)
        {
            MainWindow_ExportBluetoothConfig();
        }

        private void Button_PicoBlu_ImportConfig_Click(object sender, RoutedEventArgs e)
        {
            MainWindow_ImportBluetoothConfig();
            MainWindowRedraw();
        }

        private void Button_HSMixer_ImportConfig_Click(object sender, RoutedEventArgs e)
        {
            MainWindow_ImportBluetoothConfig();
            MainWindowRedraw();
        }

        private void Button_BTWP_ImportConfig_Click(object sender, RoutedEventArgs e)
        {
            MainWindow_ImportBluetoothConfig();
            MainWindowRedraw();
        }

        private void Button_HSMixer_SaveConfig_Click(object sender, RoutedEventArgs e)
        {
            if (AlertPopUpSubWindow == null || AlertPopUpSubWindow.IsLoaded == false)
            {
                AlertPopUpSubWindow = new AlertPopUpWindow();
                AlertPopUpSubWindow.ShowInTaskbar = false;
                AlertPopUpSubWindow.performAction = new Action(MainWindow_ExportBluetoothConfig);
                AlertPopUpSubWindow.Owner = System.Windows.Application.Current.MainWindow;

                AlertPopUpSubWindow.TitleText = "Information";
                AlertPopUpSubWindow.ConfirmationText = "Understood";
                AlertPopUpSubWindow.PromptText = "To program the device with this configuration, please: " +
                    "\n 1. Save the configuration file to the root of an SD Card. " +
                    "\n 2. Insert the SD card into the HS product and perform power cycle.";
                AlertPopUpSubWindow.UpdateFormValues();
                AlertPopUpSubWindow.Show();
            }
            else
            {
                AlertPopUpSubWindow.Activate();
            } 
        }

        private void MainWindow_HandleDeviceIsConnected()
        {
            if (MainWindow_DeviceIsConnectedFlag == true)
            {
                MainWindow_DeviceIsConnectedFlag = true;

                button_Connect_Serial.IsEnabled = false;
                button_Disconnect_Serial.IsEnabled = true;
                button_SendConfiguration.IsEnabled = true;
                button_RetrieveConfiguration.IsEnabled = true;

                comboBox_comport.IsEnabled = false;
                // Disable Combo Related Buttons
                button_Discover_Serial.IsEnabled = false;

                // Enable Update Firmware Button
                button_UpdateFirmware.IsEnabled = true;

                if (DEVICETYPE == DeviceTypeEnum.PicoBlu)
                {
                    button_About.Visibility = System.Windows.Visibility.Visible;
                }
                else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel) {
                    button_About.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                MainWindow_DeviceIsConnectedFlag = false;

                button_Connect_Serial.IsEnabled = true;
                button_Disconnect_Serial.IsEnabled = false;
                button_SendConfiguration.IsEnabled = false;
                button_RetrieveConfiguration.IsEnabled = false;

                comboBox_comport.IsEnabled = true;
                // Enable Combo Related Buttons
                button_Discover_Serial.IsEnabled = true;

                // Disable Update Firmware Button
                button_UpdateFirmware.IsEnabled = false;

                if (DEVICETYPE == DeviceTypeEnum.PicoBlu)
                {
                    button_About.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel)
                {
                    button_About.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        private void button_Connect_COMS_Click(object sender, RoutedEventArgs e)
        {
            MainWindow_Connect_COMS();
        }

        private void Button_Disconnect_COMS_Click(object sender, RoutedEventArgs e)
        {
            MainWindow_Disconnect_COMS();
        }

        private void MainWindow_Connect_COMS()
        {
            MainWindow_DeviceIsConnectedFlag = MainWindow_Connect_To_Device();
            MainWindow_HandleDeviceIsConnected();

            deviceIsInBootloaderMode_errorHasBeenDisplayed = false;

            if (MainWindow_DeviceIsConnectedFlag == true)
            {
                DEVICETYPE = DeviceTypeEnum.Unknown;
                MainWindow_ReadBackDeviceConfig();

                label_connectedDeviceserialNumber.Content = ActiveRepo.bluetooth_config.BT_NAME;

                if (DEVICETYPE == DeviceTypeEnum.Unknown)
                {
                    MainWindow_Disconnect_COMS();
                    button_About.Visibility = System.Windows.Visibility.Hidden;
                    System.Windows.MessageBox.Show("The device selected is not supported.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                MainWindow_HandleDeviceIsConnected();
                
                MainWindow_UpdateUIElementVisibility();
                MainWindowRedraw();

                StartUpdater();
            }
        }

        private void MainWindow_Disconnect_COMS()
        {
            MainWindow_DeviceIsConnectedFlag = false;

            label_connectedDeviceserialNumber.Content = "None";

            button_Connect_Serial.IsEnabled = true;
            button_Disconnect_Serial.IsEnabled = false;
            button_SendConfiguration.IsEnabled = false;
            button_RetrieveConfiguration.IsEnabled = false;
            comboBox_comport.IsEnabled = true;

            button_Discover_Serial.IsEnabled = true;

            StopUpdater();
            MainWindow_DisconnectFromDevice();

            MainWindow_HandleDeviceIsConnected();
        }

        //Bluetooth Config Handlers
        private void HorizontalToggleSwitch_bluetoothEnable_Clicked(object sender, RoutedEventArgs e)
        {
            var tempToggle = sender as HorizontalToggleSwitch;
            ActiveRepo.bluetooth_config.BT_ENABLED = (bool)tempToggle.IsChecked;

            if (ActiveRepo.bluetooth_config.BT_ENABLED)
            {
                groupBox_bluetoothSettings.IsEnabled = true;
            }
            else
            {
                groupBox_bluetoothSettings.IsEnabled = false;
            }
        }

        private void TextBox_bluetoothName_TextChanged(object sender, RoutedEventArgs e)
        {
            var textbox = sender as TextBox;
            int index = textbox.SelectionStart;

            //Bluetooth name cannot have non-printable text
            textbox.Text = Regex.Replace(textbox.Text, @"\p{C}+", "");
            //Bluetooth name cannot have , or "
            textbox.Text = textbox.Text.Replace(",", String.Empty);
            textbox.Text = textbox.Text.Replace("\"", String.Empty);
            textbox.SelectionStart = index;
            ActiveRepo.bluetooth_config.BT_NAME = textbox.Text.ToString();
        }

        private void HorizontalToggleSwitch_requirePIN_Clicked(object sender, RoutedEventArgs e)
        {
            var tempToggle = sender as HorizontalToggleSwitch;
            ActiveRepo.bluetooth_config.PIN_ENABLED = (bool)tempToggle.IsChecked;
            MainWindow_UpdateUIElementVisibility();
        }

        private void TextBox_bluetoothPIN_ValueChanged(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            string resultString = textBox.Text.ToString();

            for (int i = 0; i < resultString.Length; i++)
            {
                if (int.TryParse(textBox.Text[i].ToString(), out int valueConvert) == false)
                {
                    resultString = resultString.Remove(i, 1);
                }
            }
            ActiveRepo.bluetooth_config.PIN = resultString.ToString();
            textBox.Text = resultString.ToString();
        }

        private void HorizontalToggleSwitch_supportPhoneCalling_Clicked(object sender, RoutedEventArgs e)
        {
            var tempToggle = sender as HorizontalToggleSwitch;
            ActiveRepo.bluetooth_config.PHONE_ENABLED = (bool)tempToggle.IsChecked;
        }

        private void HorizontalToggleSwitch_audiooutputMode_Clicked(object sender, RoutedEventArgs e)
        {
            var tempToggle = sender as HorizontalToggleSwitch;
            ActiveRepo.bluetooth_config.STEREO_ENABLED = (bool)tempToggle.IsChecked;
        }

        private void HorizontalToggleSwitch_pairingMode_Clicked(object sender, RoutedEventArgs e)
        {
            var tempToggle = sender as HorizontalToggleSwitch;
            ActiveRepo.bluetooth_config.PAIRING_TIMEOUT_ENABLED = (bool)tempToggle.IsChecked;
            MainWindow_UpdateUIElementVisibility();
        }

        private void UpDown_timeoutPeriod_ValueChanged(object sender, RoutedEventArgs e)
        {
            var updown = sender as DoubleUpDown;
            ActiveRepo.bluetooth_config.TIMEOUT_PERIOD = (int)updown.Value;
        }

        private void RadioButton_pairingHistory_Clicked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            switch (radioButton.Tag.ToString())
            {
                case "ForgetDeviceOnDisconnect":
                    ActiveRepo.bluetooth_config.PAIRING_MODE = "f";
                    break;
                case "OnlyRememberLastDevice":
                    ActiveRepo.bluetooth_config.PAIRING_MODE = "1";
                    break;
                case "RememberLast7PairedDevices":
                    ActiveRepo.bluetooth_config.PAIRING_MODE = "7";
                    break;
                default:
                    System.Windows.MessageBox.Show("Radio Button Pairing History Unknown", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
            }
        }
    }
}
