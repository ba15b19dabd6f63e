/*
 * Runs the whole configuration window from one class. It finds and opens the device's serial port,
 * exchanges text commands ending in CRLF, and keeps the device's version data, Bluetooth settings
 * and serial settings in one ActiveRepository. Control events copy each edit into that repository,
 * and MainWindowRedraw copies the repository back into the controls with those handlers detached,
 * so export, import and upload all read from the repository. Connecting opens the port at 115200
 * baud, checks the "ver" banner, reads "dev" to set DEVICETYPE, then starts an Updater whose
 * callbacks keep polling the link. Configuration upload and firmware update follow the same
 * sequence: stop the updater, reopen the port, send an XMODEM start command, wait for the device's
 * prompt, stream the file, send "reset" and reconnect in a retry loop.
 */
using Bluetooth_Control_Software.DialogBoxes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using ToggleSwitch;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Xml.Serialization;

namespace Bluetooth_Control_Software
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private const int MAX_LENGTH_NAME_STRING = 32;
        private const int MAX_NUM_PCBREV = 2;

        // Class Variable for Device Version
        public struct Device_Version
        {
            /// <summary>
            /// Filled from the "dev", "app_ver", "pcb_rev" and "boot_ver" replies and from the
            /// RepoSet_device_version_* value handlers. DefaultRepo("a") sets app, boot and pcbrev
            /// to "-" so the About window has something to show before the device answers.
            /// </summary>
            public string serial { get; set; }
            public string pcbrev { get; set; }
            public string app { get; set; }
            public string boot { get; set; }
            public string dsp { get; set; }
            public string json { get; set; }
        }

        /// <summary>
        /// Mirrors the KEY=VALUE lines of the bt.cfg format.
        /// MainWindow_WriteBluetoothConfigToRepository parses those lines into these properties and
        /// MainWindow_GenerateConfigFile writes them back out, so a key added here must be added to
        /// both methods to survive a round trip.
        /// </summary>
        public struct Bluetooth_Config
        {
            public string CONFIG_VERSION { get; set; }
            public bool BT_ENABLED { get; set; }
            public string BT_NAME { get; set; }
            public bool PIN_ENABLED { get; set; }
            public string PIN { get; set; }
            public bool PHONE_ENABLED { get; set; }
            public bool PAIRING_TIMEOUT_ENABLED { get; set; }
            /// <summary>
            /// Stored as a whole number. Both the UI path and the parser truncate or parse into
            /// int, so a fractional value from the up-down control is lost, e.g. 45.9 becomes 45.
            /// </summary>
            public int TIMEOUT_PERIOD { get; set; }
            /// <summary>
            /// Holds a one-character code: "f" for forget on disconnect or "7" for remember paired
            /// devices. MainWindowRedraw accepts only these two codes when it sets the radio
            /// buttons, and the radio handler can also write "1".
            /// </summary>
            public string PAIRING_MODE { get; set; }
            public bool STEREO_ENABLED { get; set; }
            public string SWITCH { get; set; }

        }

        /// <summary>
        /// Values match the serial combo boxes. baudrate, databits and stopbits hold the selected
        /// item values, while parity holds the index into parity_array (0 None, 1 Even, 2 Odd), so
        /// the array order must not change.
        /// </summary>
        public struct SerialRS232_Config
        {
            public int baudrate { get; set; }
            public int databits { get; set; }
            public int stopbits { get; set; }
            public int parity { get; set; }
        }


        /// <summary>
        /// Set as the window's DataContext in the constructor. It starts with timeout pairing mode
        /// and forget-device history selected, so XAML bindings to these two properties see those
        /// values before any device is read.
        /// </summary>
        public class UserDataContext
        {
            public PairingModeType pairingModeType { get; set; }

            public PairingHistoryType pairingHistoryType { get; set; }
        }


        /// <summary>
        /// The one in-memory copy of device state that every screen, file and transfer path reads
        /// and writes. The members are public fields rather than properties on purpose: only a
        /// field lets code assign into a struct member in place, as in
        /// ActiveRepo.bluetooth_config.PIN = "1234". Turning these fields into properties would
        /// make every such assignment a compile error, because the getter would return a copy.
        /// </summary>
        public class ActiveRepository
        {
            /// <summary>
            /// Device_Version is a struct, so it lives inline in this object. Writes through
            /// ActiveRepo.device_version change this stored value, not a copy.
            /// </summary>
            public Device_Version device_version = new Device_Version();
            public Bluetooth_Config bluetooth_config = new Bluetooth_Config();
            public SerialRS232_Config serialrs232_config = new SerialRS232_Config();
        }
        /// <summary>
        /// Describes one "get" or "set" command as text fields: section, group, param, optional sub
        /// and ssub, plus a value for sets. ProcessCommand_get and ProcessCommand_set build the
        /// command line from these fields and match the reply against them word by word.
        /// </summary>
        private struct CommandHandler
        {
            public string operation;
            public string section;
            public string group;
            public string param;
            public string sub;
            public string ssub;
            public string value;
            /// <summary>
            /// Called by ProcessCommand_get with zero-based numbers taken from the digits in
            /// section, group and param, plus the reply's last word. The RepoSet_device_version_*
            /// methods have this exact shape so they can be plugged in here.
            /// </summary>
            public delegate bool ValueHandler(int sectionX, int groupX, int groupY, int paramX, string value);
            public MainWindow.CommandHandler.ValueHandler valueHandler;
        }



        /// <summary>
        /// DEVICETYPE is set from the text of the "dev" reply. Unknown doubles as "not identified":
        /// MainWindow_Connect_COMS sets it before reading back, and if it is still Unknown
        /// afterwards the connection is rejected.
        /// </summary>
        public enum DeviceTypeEnum
        {
            PicoBlu = 0,
            HS_Mixer = 1,
            Trueblu = 2,
            BluetoothWallpanel = 3,
            BluetoothWallpanel_EU = 4,
            Unknown = 5
        };

        /// <summary>
        /// Names the positions for PCB revision entries.
        /// </summary>
        public enum PcbRevisionIndex
        {
            PcbRevisionIndex_Micro = 0,
            PcbRevisionIndex_Leds,
        };

        /// <summary>
        /// Chooses, for every device-specific step, the firmware folder, the expected firmware
        /// size, the XMODEM start command, which controls are visible and which manual opens. It
        /// starts as PicoBlu and is overwritten by the "dev" reply on each connect.
        /// </summary>
        public MainWindow.DeviceTypeEnum DEVICETYPE = MainWindow.DeviceTypeEnum.PicoBlu;
        public bool tag = true;

        /// <summary>
        /// ItemsSource for the baud-rate combo. MainWindowRedraw selects by value, so the
        /// repository's baudrate should be one of these entries; DefaultRepo uses 115200, which is
        /// the last one.
        /// </summary>
        int[] baudrate_array = new int[] { 1200,
                                            2400,
                                            4800,
                                            9600,
                                            19200,
                                            38400,
                                            115200};

        int[] databits_array = new int[] { 8,
                                            9};

        int[] stopbits_array = new int[] { 1,
                                             2};

        /// <summary>
        /// Order matters because the parity setting is stored as the selected index, not the text.
        /// </summary>
        String[] parity_array = new String[] { "None", "Even", "Odd" };

        String[] dummyDeviceList_array = new String[] { "NSNU1002311113",
                                                           "NSNU1002231113",
                                                           "NSNU1002565413",
                                                           "NSNU2006541113",
                                                           "NSNU2002312153",
                                                           "NSNU2002312883"};

        public string LastOperationError = "";

        /// <summary>
        /// Stays true until TestDeviceConnection sees a version banner, and goes back to true on
        /// any failure handler or before a device reset. MainWindow_ComPortFailHandler checks it,
        /// so the "COM Port failure" message appears at most once per successful connection.
        /// </summary>
        public bool OfflineModeFlag = true;
        /// <summary>
        /// The connection state that MainWindow_HandleDeviceIsConnected turns into button states.
        /// It is set from the result of MainWindow_Connect_To_Device and cleared on disconnect or
        /// after the connection checker's debounce runs out.
        /// </summary>
        public bool MainWindow_DeviceIsConnectedFlag = false;
        /// <summary>
        /// When true, commands and replies are echoed to the developer window, if one is open.
        /// </summary>
        bool PrintToDeveloperWindowEnabledFlag = true;
        bool PerformVersionCheckFlag = false;

        // UserData Context
        UserDataContext userDataContext;

        // Device repo
        public ActiveRepository ActiveRepo = new MainWindow.ActiveRepository();

        // Ports
        public SerialPort CMD_ComPort = new SerialPort();

        // Sub window with status information
        private Updater statusUpdater;
        public DeveloperWindow DeveloperSubWindow;
        AboutWindow AboutSubWindow;
        DeviceTypeSelectorWindow DeviceTypeSelectorSubWindow;

        AlertPopUpWindow AlertPopUpSubWindow;

        Thread SplashScreenThread;
        SplashScreen Splash;

        ProgressWindow ProgressBarWindow;
        ProgressIndefiniteWindow ProgressIndefiniteBarWindow;

        public DispatcherTimer timeticker;

        /// <summary>
        /// Set by StopUpdater and cleared by StartUpdater. Every Updater callback returns at once
        /// while it is true, which keeps background polling off the port during transfers and after
        /// disconnects.
        /// </summary>
        public bool blockUpdate = false;

        /// <summary>
        /// Set only after the bootloader banner has been counted enough times; a single
        /// "Application Version" banner clears it again.
        /// </summary>
        public bool deviceIsInBootloaderModeFlag = false;
        public bool deviceIsInBootloaderMode_errorHasBeenDisplayed = false;
        /// <summary>
        /// Counts "Bootloader Version" banners in a row. The bootloader prompt fires on the 11th,
        /// because the check is "greater than" displayErrorAtCount (10). After it fires the counter
        /// is reset to 3, so it would fire again only after 8 more bootloader banners (3 → 11).
        /// </summary>
        public int deviceIsInBootloaderMode_counterTodisplayError = 0;
        public int deviceIsInBootloaderMode_displayErrorAtCount = 10;

        int mainWindowUpdateFailureCounter = 0;
        /// <summary>
        /// Counts failed connection checks in a row and is reset by the next successful one. With a
        /// debounce count of 5, failures 1 to 6 only raise it from 0 to 6, and the seventh failure
        /// in a row (6 &gt; 5) triggers the disconnect.
        /// </summary>
        public int DeviceConnection_Counter = 0;
        public int DeviceConnection_DebounceCount = 5;

        /// <summary>
        /// Starts the splash on its own thread before InitializeComponent, so the splash shows
        /// while the window is being built. The control event handlers are not attached yet (that
        /// happens in MainWindow_Loaded), so setting the combo boxes' SelectedIndex to 0 here does
        /// not write into the repository; the repository keeps DefaultRepo's 115200 even though the
        /// combo shows the first item until the next redraw.
        /// </summary>
        public MainWindow()
        {
            SplashStart();
            InitializeComponent();
            this.ShowInTaskbar = true;
            // Raising the Restore button's Click runs Button_Restore_Click, which sizes the window
            // to fit the current monitor's working area and centres it before the window is first
            // shown.
            this.button_Restore.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Fills the whole repository with defaults before anything reads it; "a" selects the
            // device-info, Bluetooth and serial groups together.
            DefaultRepo("a");

            Loaded += new RoutedEventHandler(MainWindow_Loaded);
            SizeChanged += new SizeChangedEventHandler(MainWindow_Resize);
            StateChanged += new EventHandler(MainWindow_StateChanged);

            // The pairing objects are created and given their starting enum values before the
            // context is assigned, so any binding to them never sees null.
            userDataContext = new UserDataContext();
            userDataContext.pairingModeType = new PairingModeType();
            userDataContext.pairingModeType.pairingModeEnum = PairingModeEnum.PairingMode_Timeout;
            userDataContext.pairingHistoryType = new PairingHistoryType();
            userDataContext.pairingHistoryType.pairingHistoryEnum = PairingHistoryEnum.PairingHistory_ForgetDevice;
            this.DataContext = userDataContext;

            // Each combo gets its fixed list of choices and starts on the first entry.
            comboBox_serial_baudrate.ItemsSource = baudrate_array;
            comboBox_serial_baudrate.SelectedIndex = 0;

            comboBox_serial_databits.ItemsSource = databits_array;
            comboBox_serial_databits.SelectedIndex = 0;

            comboBox_serial_stopbits.ItemsSource = stopbits_array;
            comboBox_serial_stopbits.SelectedIndex = 0;

            comboBox_serial_parity.ItemsSource = parity_array;
            comboBox_serial_parity.SelectedIndex = 0;

            // Starts in the disconnected layout: only Connect is usable, and Send and Retrieve
            // stay disabled until a device has been identified.
            MainWindow_DeviceIsConnectedFlag = false;
            label_connectedDeviceserialNumber.Content = "None";
            button_Connect_Serial.IsEnabled = true;
            button_Disconnect_Serial.IsEnabled = false;
            button_SendConfiguration.IsEnabled = false;
            button_RetrieveConfiguration.IsEnabled = false;
        }

        /// <summary>
        /// Runs once, when the window has loaded. It attaches the control handlers, shows the
        /// assembly version as Major.Minor.Build, then hides the main window while the splash stays
        /// up. It blocks the UI thread for 3 seconds, closes the splash, and shows the device-type
        /// selector as a topmost window owned by the main window, which stays hidden until it is
        /// reopened.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindowAddEventHandlers();
            label_Version.Content = "Version " + Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();

            // The main window is hidden so that only the splash and then the device selector are
            // visible. The sleep is on the UI thread, but the splash keeps running because it has
            // its own thread and dispatcher.
            System.Windows.Application.Current.MainWindow.Hide();
            Thread.Sleep(3000);
            SplashStop();

            // This one selector instance is kept in a field so that Button_DeviceSelector_Click
            // can show it again later instead of creating a new one.
            DeviceTypeSelectorSubWindow = new DeviceTypeSelectorWindow();
            DeviceTypeSelectorSubWindow.Owner = System.Windows.Application.Current.MainWindow;
            DeviceTypeSelectorSubWindow.ShowInTaskbar = true;
            DeviceTypeSelectorSubWindow.Topmost = true;
            DeviceTypeSelectorSubWindow.Show();
            DeviceTypeSelectorSubWindow.Activate();
        }



        /// <summary>
        /// Keeps the window at the 840:768 ratio by fixing whichever side is too large for the
        /// other. Example: a resize to 1000×700 has height &lt; width, so Width becomes 700·840/768
        /// ≈ 765.6. The SizeChanged that follows finds 765.6×700, computes the same width again,
        /// and stops changing.
        /// </summary>
        private void MainWindow_Resize(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Height < e.NewSize.Width)
            {
                // Setting Width raises SizeChanged again. That second pass computes the same
                // value, so there is no endless loop.
                this.Width = (e.NewSize.Height * 840) / 768;
            }
            else
            {
                this.Height = (e.NewSize.Width * 768) / 840;
            }
        }

        /// <summary>
        /// Maximizing is undone at once, so window size is only ever set by the ratio logic and by
        /// the Restore button.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
        }


        /// <summary>
        /// Public entry point that re-shows the main window with a clean state. It starts the
        /// one-second refresher timer, resets the repository, forces the disconnected layout and
        /// redraws the controls before showing the window.
        /// </summary>
        public void MainWindow_Opening()
        {
            // The refresher timer's tick shows or hides the "Connected to" labels once a second.
            Helper_StartWindowRefresherTimer();
            PrintToDeveloperWindowEnabledFlag = true;
            DefaultRepo("a");
            MainWindow_DeviceIsConnectedFlag = false;
            MainWindow_HandleDeviceIsConnected();
            MainWindowRedraw();
            this.Show();
            this.Activate();

            // A one-shot timer puts off the COM port scan by 0.1 s so the window is drawn first;
            // the WMI query in MainWindow_Populate_comboBox_comport can take noticeable time.
            // Starting the timer before attaching Tick is harmless, because the first tick only
            // comes after the interval.
            DispatcherTimer timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(0.1)
            };
            timer.Start();
            // The handler stops the timer in its first tick, so the scan runs exactly once per
            // opening.
            timer.Tick += delegate (object sender, EventArgs args)
            {
                timer.Stop();
                MainWindow_Populate_comboBox_comport();
            };


        }

        /// <summary>
        /// Stops the refresher before the ports and child windows are closed, so no tick reads
        /// controls while shutdown is under way.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            Helper_StopWindowRefresherTimer();
            MainWindow_CloseSubFunctions();
        }

        /// <summary>
        /// Shared by window closing and by both failure handlers, so a communication failure also
        /// closes the developer, About, serial-connection, name-change and help windows and the COM
        /// port. Every step is in one try block, so an exception in an early step skips all the
        /// steps after it; the exception is only logged.
        /// </summary>
        private void MainWindow_CloseSubFunctions()
        {
            Console.WriteLine("CloseSubFunctions");
            try
            {
                // Stopping the updater first sets blockUpdate, so no status poll writes to the
                // port while it is being closed.
                StopUpdater();

                ProgressStop();

                if (DeveloperSubWindow != null)
                    DeveloperSubWindow.Close();

                foreach (AboutWindow about in Application.Current.Windows.OfType<AboutWindow>())
                    about.Close();

                foreach (SerialConnectionWindow serialConnection in Application.Current.Windows.OfType<SerialConnectionWindow>())
                    serialConnection.Close();

                foreach (NameChangeWindow nameChanger in Application.Current.Windows.OfType<NameChangeWindow>())
                    nameChanger.Close();

                foreach (ConnectionHelpWindow connectionHelp in Application.Current.Windows.OfType<ConnectionHelpWindow>())
                    connectionHelp.Close();


                // The port is closed last, after the updater and the windows that might still use
                // it have been shut down.
                if (CMD_ComPort != null && CMD_ComPort.IsOpen == true)
                    CMD_ComPort.Close();


            } catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }

        /// <summary>
        /// Sends one command line and returns the device's reply, starting at the word "reply", or
        /// an empty string. It makes up to three attempts (count 0, 1 and 2); each attempt clears
        /// both buffers, writes the command, then blocks in ReadLine up to the port's 2000 ms
        /// ReadTimeout. An attempt succeeds once the line read is longer than 5 characters.
        /// </summary>
        public string MainWindow_SendCommand(string command)
        {
            int duplicateCommandCount = 0;
            string reply = string.Empty;

            try
            {
                // Empty commands are ignored without touching the port.
                if (string.IsNullOrEmpty(command))
                    return reply;
                // A closed or missing port goes to the failure handler; that handler only shows
                // its message while the app still thinks it is online.
                if (CMD_ComPort == null || CMD_ComPort.IsOpen == false)
                {
                    MainWindow_ComPortFailHandler();
                    return reply;
                }

                // A retry happens only when the line read is 5 characters or fewer. A ReadLine
                // timeout is caught inside the loop, so it also leads to a retry, and reply keeps
                // whatever the last successful read returned.
                while (duplicateCommandCount <= 2)
                {
                    CMD_ComPort.DiscardInBuffer();
                    CMD_ComPort.DiscardOutBuffer();
                    // Each attempt writes the command again, so a device that missed the first
                    // write still gets it.
                    CMD_ComPort.Write(command + "\r\n");
                    try
                    {
                        // ReadLine waits for the port's NewLine. A reply without one ends in a
                        // timeout rather than a partial string.
                        reply = CMD_ComPort.ReadLine();
                    } catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                    // Any text before "reply" (for example an echoed prompt) is cut off. Example:
                    // "> reply sys ver 1.2" becomes "reply sys ver 1.2". If "reply" is at index 0
                    // or missing, the line is kept as it is.
                    if (reply.Length > 5)
                    {
                        int replyIndex = reply.IndexOf("reply");
                        if (replyIndex > 0)
                        {
                            reply = reply.Substring(reply.IndexOf("reply"), reply.Length - reply.IndexOf("reply"));
                        }
                        break;
                    }
                    else
                        duplicateCommandCount++;
                }

            } catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // Only a completely empty result is reported. A short non-empty reply left over after
            // three attempts is returned without this error line.
            if (string.IsNullOrEmpty(reply))
            {
                PrintToDeveloperWindow(command);
                PrintToDeveloperWindow("ERROR: No reply.");
            }

            return reply;
        }

        /* This function returns True if a matching device is found */
        public bool MainWindow_Populate_comboBox_comport()
        {
            comboBox_comport.SelectedItem = -1;
            comboBox_comport.Items.Clear();
            bool callerFoundMatchingDevice = false;

            try
            {
                // WMI query against root\cimv2; the LIKE filter keeps only devices whose caption
                // mentions a COM port, such as "USB Serial Device (COM5)".
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\cimv2",
                    "SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'"))
                {
                    foreach (ManagementObject mgmntObject in searcher.Get())
                    {
                        String caption = mgmntObject["Caption"].ToString();
                        String strDeviceID = mgmntObject["DeviceID"].ToString();
                        if (caption != null && strDeviceID != null)
                        {
                            comboBox_comport.Items.Add(caption);
                            // The match is on the device ID text, not the caption, so a renamed
                            // port is still found.
                            if (strDeviceID.IndexOf("VID_0483&PID_5740") > -1)
                            {
                                comboBox_comport.Text = caption;
                                callerFoundMatchingDevice = true;
                            }
                        }
                    }

                    // Falls back to the first listed port only when nothing was auto-selected.
                    if (comboBox_comport.Text == "")
                        comboBox_comport.SelectedIndex = 0;
                }
            } catch
            {
                MessageBox.Show("Error encountered while searching for COM ports", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return callerFoundMatchingDevice;
        }

        /// <summary>
        /// Takes the port name from the selected caption, opens it through
        /// MainWindow_Connect_To_COM_Port, and shows any error text that comes back. Returns true
        /// only when that method returns an empty string.
        /// </summary>
        private bool MainWindow_Connect_To_Device()
        {
            bool isSuccessFul = false;

            if (string.IsNullOrEmpty(comboBox_comport.Text) == true)
            {
                MessageBox.Show("No COM Port selected.\n\n• Click the \"Discover\" button.\n• Select the COM Port from the drop-down list", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                // Port name extraction assumes the caption ends in "(COMn)". Example: "USB Serial
                // Device (COM5)" has length 24 and "(COM" at index 18, so Substring(19, 24 - 18 -
                // 2 = 4) gives "COM5". If the text has no "(COM", startPos is -1 and the whole
                // text minus its last character is used.
                int startPos = comboBox_comport.Text.IndexOf("(COM");										// Locate first (
                string comPortName = comboBox_comport.Text.Substring(startPos + 1, comboBox_comport.Text.Length - startPos - 2);		// Extract device comm port name
                string status = ((MainWindow)Application.Current.MainWindow).MainWindow_Connect_To_COM_Port(comPortName);

                if (string.IsNullOrEmpty(status) == false)
                    MessageBox.Show(status, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                else
                    isSuccessFul = true;
            }

            return isSuccessFul;
        }

        /// <summary>
        /// Unlike MainWindow_ComPortFailHandler this does not check OfflineModeFlag first, so the
        /// message is shown on every call. Any exception during cleanup or while showing the
        /// message is swallowed.
        /// </summary>
        public void MainWindow_ConfigUpdateFailHandler(string errorMsg)
        {
            try
            { 
                OfflineModeFlag = true;
                MainWindow_CloseSubFunctions();
                MessageBox.Show("Device communication failure:\n" + errorMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            } catch { }
        }

        /// <summary>
        /// Acts only on the first failure after a successful connection. It sets OfflineModeFlag
        /// before cleaning up, so nested failures raised during cleanup fall through without a
        /// second message.
        /// </summary>
        public void MainWindow_ComPortFailHandler()
        {
            if (OfflineModeFlag == false)
            {
                OfflineModeFlag = true;
                MainWindow_CloseSubFunctions();
                MessageBox.Show("COM Port failure. Closing Port.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Replaces CMD_ComPort with a new port fixed at 115200 baud, no parity, one stop bit, no
        /// handshake and a 2000 ms read timeout, then checks it with TestDeviceConnection. It
        /// returns string.Empty on success and a user-facing message otherwise; every caller treats
        /// the empty string as success. The Serial Settings combos are not used here.
        /// </summary>
        public string MainWindow_Connect_To_COM_Port(string comPortName)
        {

            string ret = string.Empty;

            try
            {
                try
                {
                    // Closing the previous port can throw if it was never opened or has
                    // disappeared; that is ignored because the port object is replaced next
                    // anyway.
                    CMD_ComPort.Close();
                }
                catch { }

                // A new SerialPort object is created every time. Code that held a reference to the
                // old CMD_ComPort must fetch it again after this call.
                CMD_ComPort = new SerialPort();
                CMD_ComPort.Handshake = Handshake.None;
                CMD_ComPort.Parity = Parity.None;
                CMD_ComPort.StopBits = StopBits.One;
                CMD_ComPort.BaudRate = 115200;
                // This timeout bounds every ReadLine call made later, for example in
                // MainWindow_SendCommand and the restore-defaults handlers.
                CMD_ComPort.ReadTimeout = 2000;
                CMD_ComPort.PortName = comPortName;
                CMD_ComPort.Open();
                // Opening is not enough; success also needs a version banner from the device.
                if (CMD_ComPort.IsOpen == true)
                {
                    // Test connection first
                    if (TestDeviceConnection() == true)
                        return string.Empty;
                    else
                        ret = "Could not connect to device.\n\n• Check the COM port selection\n• Check cable connection to device\n• Check the device is switched on\n• Try switching device off & on";
                    // Only a failed test gets here: a silent device leaves nothing to talk to, so
                    // the port is not held open.
                    CMD_ComPort.Close();
                }
                else
                {
                    ret = "Failed to open COM port.\n\n• Check if another application is using the COM port\n• Check your Device Manager COM port settings\n• Restart Windows";
                }

            } catch (Exception e)
            {
                // Picks a power-cycle hint when the exception text says the port does not exist,
                // for example after the device dropped off USB. Other errors show the exception
                // message.
                if (e.Message.Contains("does not exist"))
                {
                    ret = ("Failed to open COM port.\n\n• Power device off\n• Wait 2 seconds\n• Power device on");
                }
                else
                {
                    ret = ("Failed to open COM port:\n" + e.Message + "\n\n• Check if another application is using the COM port\n• Check your Device Manager COM port settings\n• Restart Windows");
                }
            }

            return ret;
        }

        /// <summary>
        /// Closes the port and clears the connection flag without touching the controls;
        /// MainWindow_HandleDeviceIsConnected or MainWindow_Disconnect_COMS updates the layout.
        /// </summary>
        public void MainWindow_DisconnectFromDevice()
        {
            try
            {
                if (CMD_ComPort != null && CMD_ComPort.IsOpen == true)
                    CMD_ComPort.Close();

                MainWindow_DeviceIsConnectedFlag = false;
            } catch { }
        }


        /// <summary>
        /// Sends "ver" up to three times, waiting 100 ms each time, and reads only what has arrived
        /// with ReadExisting, so it never blocks on the read timeout. Either banner counts as a
        /// live device and sets OfflineModeFlag to false. The application banner resets the
        /// bootloader counter; the bootloader banner counts towards the one-time bootloader prompt,
        /// which can start a firmware update from inside this check. Exceptions end the test with
        /// false.
        /// </summary>
        public bool TestDeviceConnection()
        {
            int counter = 0;
            bool returnStatus = false;
            string response = string.Empty;

            try
            {
                while (counter <= 2)
                {
                    // Clearing both buffers keeps older output, such as a previous reply, from
                    // being read as this banner.
                    CMD_ComPort.DiscardInBuffer();
                    CMD_ComPort.DiscardOutBuffer();
                    CMD_ComPort.Write("ver\r\n");
                    // 100 ms is the whole wait per attempt, so about 300 ms in total when the
                    // device stays silent.
                    Thread.Sleep(100);
                    response = CMD_ComPort.ReadExisting();
                    Console.WriteLine("Send: ver(" + counter + "): " + response);
                    // Short fragments of 5 characters or fewer are treated as no answer and lead
                    // to another attempt.
                    if (response.Length > 5)
                    {
                        if (response.Contains("Bootloader Version") || response.Contains("Application Version"))
                        {
                            OfflineModeFlag = false;
                            returnStatus = true;

                            // The application banner wins: one "Application Version" clears the
                            // bootloader state no matter how many bootloader banners came before
                            // it.
                            if (response.Contains("Application Version"))
                            {
                                deviceIsInBootloaderModeFlag = false;
                                deviceIsInBootloaderMode_counterTodisplayError = 0;
                            }
                            else
                            {
                                deviceIsInBootloaderMode_counterTodisplayError++;

                                // Example: with displayErrorAtCount 10 the prompt path opens on
                                // the 11th bootloader banner in a row.
                                if (deviceIsInBootloaderMode_counterTodisplayError > deviceIsInBootloaderMode_displayErrorAtCount)
                                {
                                    deviceIsInBootloaderModeFlag = true;
                                    if (deviceIsInBootloaderMode_errorHasBeenDisplayed == false)
                                    {
                                        // The shown flag is set before UpdateFirmware runs,
                                        // because UpdateFirmware calls this method again while
                                        // reconnecting. Without it, the nested call could open the
                                        // prompt a second time.
                                        deviceIsInBootloaderMode_errorHasBeenDisplayed = true;

                                        MessageBox.Show("Device is in bootloader mode. Please proceed with updating the firmware.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                        UpdateFirmware();
                                        // As on the button paths, a full reconnect reads the
                                        // versions again and restarts the polling that the update
                                        // stopped.
                                        MainWindow_Connect_COMS();
                                    }
                                    // Resetting to 3 instead of 0 shortens the wait before the
                                    // flag is set again, to 8 more banners.
                                    deviceIsInBootloaderMode_counterTodisplayError = 3;
                                }
                            }

                            break;
                        }
                    }
                    counter++;
                }
            }
            catch (Exception)
            {

            }
            return returnStatus;
        }


        /// <summary>
        /// Returns the index just after the first occurrence of value, or -1 when value is absent.
        /// Example: ("app: 1.2", ": ") finds index 3 and returns 3 + 2 = 5.
        /// </summary>
        public int GetEndIndexOf(string source, string value)
        {
            int result = source.IndexOf(value);
            if (result >= 0)
            {
                result += value.Length;
            }
            return result;
        }

        /// <summary>
        /// Does nothing unless a developer window exists and printing is enabled, so callers can
        /// log without checking first.
        /// </summary>
        private void PrintToDeveloperWindow(String message)
        {
            if (this.DeveloperSubWindow != null && PrintToDeveloperWindowEnabledFlag == true)
            {
                this.DeveloperSubWindow.DeveloperWindow_PrintMessage(message);
            }
        }

        /// <summary>
        /// Perform Firmware file size checks
        /// </summary>
        /// <param name="fileSize"></param>
        /// <returns></returns>
        private bool PerformFirmwareSizeCheck(int fileSize)
        {
            bool isTrueFileSize = false;
            int FW_FILE_SIZE_PICOBLU = 83968;
            int FW_FILE_SIZE_HS = 0;
            int FW_FILE_SIZE_WPBT = 196608;
            int FW_FILE_SIZE_WPBT_EU = 262144;
            int FW_FILE_SIZE_TRUEBLU = 196608;

            // The branch order follows DeviceTypeEnum; each branch compares against its own
            // constant only.
            if (DEVICETYPE == DeviceTypeEnum.PicoBlu)
            {
                if (fileSize == FW_FILE_SIZE_PICOBLU)
                    isTrueFileSize = true;
            }
            else if (DEVICETYPE == DeviceTypeEnum.HS_Mixer)
            {
                if (fileSize == FW_FILE_SIZE_HS)
                    isTrueFileSize = true;
            } else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel)
            {
                if (fileSize == FW_FILE_SIZE_WPBT)
                    isTrueFileSize = true;
            } 
            else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel_EU)
            {
                if (fileSize == FW_FILE_SIZE_WPBT_EU)
                    isTrueFileSize = true;
            }
            else 
            {
                if (fileSize == FW_FILE_SIZE_TRUEBLU)
                    isTrueFileSize = true;
            }

            return isTrueFileSize;
        }




        /// <summary>
        /// Runs the whole firmware update on the UI thread. It asks for confirmation, picks a .bin
        /// file from the device type's folder, reopens the port, checks the file size and sends the
        /// XMODEM start command. It then waits for the device's prompt, streams the file, resets
        /// the device and retries the reconnection. The return value is false only on failed
        /// transfer paths; declining, cancelling the dialog, a missing file or a wrong size all
        /// return true, meaning nothing went wrong with the device.
        /// </summary>
        public bool UpdateFirmware()
        {
            bool isSuccessFul = false;
            int progressUpdateValue = 0;
            int counter;
            XMODEM_FullDotNET xmodem;

            string x_buff = "";
            string errorStatus = "";
            string firmwareDirectory = "";

            // Declining ends the method right here with true, before any port or file access.
            if (MessageBox.Show("Updating firmware MAY default device configuration.\n\n\t If you have not done so,\n please save the configuration before continuing.\n\n Do you wish to continue and update the firmware?", "Configuration Check", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                OpenFileDialog dlg = new OpenFileDialog();
                // Picks a folder under the application's base directory for the file dialog.
                // HS_Mixer and Unknown leave it empty, so the dialog opens in the base directory
                // itself.
                if (DEVICETYPE == DeviceTypeEnum.PicoBlu)
                {
                    firmwareDirectory = @"Firmware\PICOBLUV2";
                }
                else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel)
                {
                    firmwareDirectory = @"Firmware\WPBT";
                }
                else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel_EU)
                {
                    firmwareDirectory = @"Firmware\WPBT_EU";

                }
                else if (DEVICETYPE == DeviceTypeEnum.Trueblu)
                {
                    firmwareDirectory = @"Firmware\TRUEBLU";
                }

                dlg.Title = "Load firmware application file";
                // Example: a PicoBlu build opens in <base directory>\Firmware\PICOBLUV2.
                dlg.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory + firmwareDirectory;
                dlg.Filter = "bin files (*.bin)|*.bin|All files (*.*)|*.*";
                dlg.FilterIndex = 1;
                Nullable<bool> result = dlg.ShowDialog();
                if (result == true)
                {
                    try
                    {
                        if (System.IO.File.Exists(dlg.FileName) == true)
                        {
                            // Same caption parsing as MainWindow_Connect_To_Device: the text
                            // between "(" and the trailing ")".
                            int startPos = comboBox_comport.Text.IndexOf("(COM");										// Locate first (
                            string comPortName = comboBox_comport.Text.Substring(startPos + 1, comboBox_comport.Text.Length - startPos - 2);		// Extract device comm port name

                            // The updater is stopped before the port is replaced, so its status
                            // polls cannot send "ver" into the XMODEM stream.
                            StopUpdater();
                            // Reopening also runs TestDeviceConnection. If this fails, the method
                            // returns false without any message.
                            if (MainWindow_Connect_To_COM_Port(comPortName) == string.Empty)
                            {
                                Byte[] buffer = System.IO.File.ReadAllBytes(dlg.FileName);

                                // The size check happens before any device command, so a wrong
                                // file never gets the device into receive mode.
                                if (PerformFirmwareSizeCheck(buffer.Length) == true)
                                {
                                    ProgressStart("Firmware Update");
                                    // The transfer object is bound to the port opened just above.
                                    // The constructor arguments are the 1K variant, 26 and a
                                    // 4-second timeout.
                                    xmodem = new XMODEM_FullDotNET(CMD_ComPort, XMODEM_FullDotNET.Variants.XModem1K, 26, 4 /* 4 seconds for timeout */);
                                    CMD_ComPort.DiscardInBuffer();
                                    CMD_ComPort.DiscardOutBuffer();
                                    // The receive command depends on the device type. HS_Mixer
                                    // gets only a bare CRLF.
                                    if (DEVICETYPE == DeviceTypeEnum.PicoBlu)
                                        CMD_ComPort.Write("xmodem u p\r\n");
                                    else if (DEVICETYPE == DeviceTypeEnum.HS_Mixer)
                                        CMD_ComPort.Write("\r\n");
                                    else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel)
                                        CMD_ComPort.Write("xmodem u a\r\n");
                                    else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel_EU)
                                        CMD_ComPort.Write("xmodem u a\r\n");
                                    else
                                        CMD_ComPort.Write("xmodem u a\r\n");

                                    // Waits up to 20 × 200 ms = 4 s for the start prompt. Output
                                    // is appended to x_buff because the prompt can arrive split
                                    // over several reads.
                                    counter = 20;
                                    while (counter-- > 0)
                                    {
                                        Thread.Sleep(200);
                                        x_buff += CMD_ComPort.ReadExisting();

                                        if (x_buff.Contains("Start XMODEM file send now"))
                                            break;
                                    }

                                    // Both an empty buffer and a buffer without the prompt lead to
                                    // the same "Failed to start" path, which also disconnects.
                                    if (x_buff.Length > 0)
                                    {
                                        if (x_buff.Contains("Start XMODEM file send now"))
                                        {
                                            // Send(null) is called once before any data slices are
                                            // added.
                                            xmodem.Send(null);

                                            // The file goes to the transfer object as the slices
                                            // Slice.Slices produces with size 1024, and the
                                            // progress bar advances after each slice.
                                            foreach (var slice in Slice.Slices(buffer, 1024))
                                            {
                                                xmodem.AddToOutboundPacket(slice);
                                                // Integer percentage of bytes sent. Example: a
                                                // PicoBlu file of 83968 bytes with 41984 bytes sent
                                                // gives 4198400 / 83968 = 50.
                                                progressUpdateValue = ((xmodem.TotalUserDataBytesSent * 100) / buffer.Length);
                                                ProgressUpdate(progressUpdateValue);
                                            }
                                            xmodem.EndFile();

                                            ProgressStop();

                                            // Whatever the device printed after the end of the
                                            // file is checked for "ERROR". Success needs that text
                                            // to be free of "ERROR" and every byte of the file to
                                            // have been counted as sent.
                                            x_buff = CMD_ComPort.ReadExisting();
                                            if (xmodem.TotalUserDataBytesSent == buffer.Length &&
                                                x_buff.Contains("ERROR") == false)
                                            {
                                                // The progress value here is a random number from 30
                                                // to 49, only to show movement during the fixed 3.5
                                                // s pause before the link is tested.
                                                ProgressStart("Resetting Device");
                                                ProgressUpdate(new Random().Next(30,50));
                                                Thread.Sleep(3500);
                                                // Up to five connection tests, 200 ms apart. Because
                                                // of the post-decrement, success on the first test
                                                // leaves counter at 4, success on the fifth leaves it
                                                // at 0, and five failures leave it at -1.
                                                counter = 5;
                                                while (counter-- > 0)
                                                {
                                                    Thread.Sleep(200);
                                                    if (TestDeviceConnection() == true)
                                                        break;
                                                }

                                                // A counter of 0 or more means the device answered
                                                // "ver" after the transfer.
                                                if (counter >= 0)
                                                {
                                                    try
                                                    {
                                                        Console.WriteLine("Resetting device...");
                                                        CMD_ComPort.DiscardInBuffer();
                                                        CMD_ComPort.DiscardOutBuffer();
                                                        // "reset" is sent and the port closed at once.
                                                        // OfflineModeFlag is set so that failure handlers
                                                        // stay quiet while the device restarts.
                                                        CMD_ComPort.Write("reset\r\n");
                                                        CMD_ComPort.Close();
                                                        OfflineModeFlag = true;
                                                    }
                                                    catch { }

                                                    // Up to 100 reconnection attempts. Each one sleeps
                                                    // 100 + 3000 + 2000 + 2000 ms (about 7.1 s) before
                                                    // reopening the port by its previous name, which
                                                    // CMD_ComPort.PortName still holds after Close. The
                                                    // first attempt that opens and passes
                                                    // TestDeviceConnection reports success and leaves
                                                    // the loop.
                                                    for (progressUpdateValue = 1; progressUpdateValue <= 100; progressUpdateValue++)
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

                                                            // MainWindow_Connect_To_COM_Port replaces
                                                            // CMD_ComPort, so the next attempt reads PortName
                                                            // from the new object, which carries the same name.
                                                            errorStatus = MainWindow_Connect_To_COM_Port(CMD_ComPort.PortName);
                                                            if (string.IsNullOrEmpty(errorStatus) == true)
                                                            {
                                                                if (TestDeviceConnection() == true)
                                                                {
                                                                    Console.WriteLine("Reconnected to device after " + (progressUpdateValue * 100) + "ms");
                                                                    ProgressStop();
                                                                    MessageBox.Show("Firmware update completed.", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                                    isSuccessFul = true;
                                                                    break;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                Console.WriteLine("err " + errorStatus);
                                                            }
                                                        }
                                                        catch { }
                                                    }


                                                    ProgressStop();

                                                    // The failure box is shown if the last reopen
                                                    // returned an error, or if all 100 attempts ran out,
                                                    // which leaves the counter at 101.
                                                    if (string.IsNullOrEmpty(errorStatus) == false || progressUpdateValue > 100)
                                                        MessageBox.Show("Firmware update incomplete.\nUnable to reset device.\n\n• Power device off\n• Wait 2 seconds\n• Power device on\n• Wait for device to start up", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                                                }
                                                else
                                                {
                                                    ProgressStop();
                                                    MessageBox.Show("Device connection lost, Firmware update incomplete.\n\n• Power device off\n• Wait 2 seconds\n• Power device on\n• Wait for device to start up", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                                }
                                            }
                                            else
                                            {
                                                MessageBox.Show("Firmware update failed", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                            }
                                        }
                                        else
                                        {
                                            ProgressStop();
                                            MessageBox.Show("Failed to start Firmware update", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                            MainWindow_Disconnect_COMS();
                                        }
                                    }
                                    else
                                    {
                                        ProgressStop();
                                        MessageBox.Show("Failed to start Firmware update", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                        MainWindow_Disconnect_COMS();
                                    }




                                }
                                else
                                {
                                    // A wrong file size counts as a handled user error, so the
                                    // method still returns true.
                                    MessageBox.Show("Invalid file", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                    isSuccessFul = true;
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("Could not open file", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                            isSuccessFul = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception in the transfer path closes the progress window, tells the
                        // user and drops the connection, so the UI does not claim a link that may
                        // be half-configured.
                        ProgressStop();
                        MessageBox.Show("Firmware update failed. Please try again. ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        MainWindow_Disconnect_COMS();
                    }
                }
                else
                {
                    // Cancelling the file dialog is not an error.
                    isSuccessFul = true;
                }
            }
            else
            {
                // Declining the first prompt is not an error.
                isSuccessFul = true;
            }

            return isSuccessFul;
        }

        /// <summary>
        /// Reads device identity and versions in a fixed order. "dev" comes first because it sets
        /// DEVICETYPE, which the caller uses to accept or reject the device. The sequence stops at
        /// the first command that gets no reply at all, leaving the remaining fields as they were.
        /// </summary>
        public bool MainWindow_ReadBackDeviceConfig()
        {
            // ProcessCommand_serial returns true whenever any text came back, so this checks for a
            // reply, not for its content.
            if (ProcessCommand_serial("dev") == false)
                return false;

            if (ProcessCommand_serial("app_ver") == false)
                return false;

            if (ProcessCommand_serial("pcb_rev") == false)
                return false;

            if (ProcessCommand_serial("boot_ver") == false)
                return false;

            return true;
        }

        /// <summary>
        /// Parses one reply into the repository. Version replies use the text after the first ':'
        /// with surrounding whitespace and every capital 'V' removed; example "app_ver: V1.4.2"
        /// gives "1.4.2". The "dev" reply uses the text after the first '=' and maps it to
        /// DeviceTypeEnum without regard to case, with anything unrecognised becoming Unknown. The
        /// result is always false; ProcessCommand_serial ignores it.
        /// </summary>
        public bool MainWindow_ProcessSerialReply(string command, string reply)
        {
            bool isSuccessFul = false;
            string buff = "";

            if (command == "app_ver")
            {
                // If the reply has no ':', IndexOf is -1 and the whole reply is used.
                buff = reply.Substring(reply.IndexOf(":") + 1, reply.Length - reply.IndexOf(":") - 1);
                // Replace removes every capital V in the string, not only a leading one.
                ActiveRepo.device_version.app = buff.Trim().Replace("V", "");
            }
            else if (command == "boot_ver")
            {
                buff = reply.Substring(reply.IndexOf(":") + 1, reply.Length - reply.IndexOf(":") - 1);
                ActiveRepo.device_version.boot = buff.Trim().Replace("V", "");
            }
            else if (command == "pcb_rev")
            {
                buff = reply.Substring(reply.IndexOf(":") + 1, reply.Length - reply.IndexOf(":") - 1);
                ActiveRepo.device_version.pcbrev = buff.Trim();
            }
            else if (command == "dev")
            {
                // Example: "dev=WPBT_EU\r\n" gives "WPBT_EU\r\n", which Trim and ToUpper turn into
                // "WPBT_EU", so DEVICETYPE becomes BluetoothWallpanel_EU.
                buff = reply.Substring(reply.IndexOf("=") + 1, reply.Length - reply.IndexOf("=") - 1);
                // Matching is on the trimmed upper-case text, so "wpbt" and "WPBT" map to the same
                // type.
                switch (buff.Trim().ToUpper())
                {
                    case "PICOBLU":
                        DEVICETYPE = DeviceTypeEnum.PicoBlu;
                        break;
                    case "HS MIXER":
                        DEVICETYPE = DeviceTypeEnum.HS_Mixer;
                        break;
                    case "TRUEBLU":
                        DEVICETYPE = DeviceTypeEnum.Trueblu;
                        break;
                    case "WPBT":
                        DEVICETYPE = DeviceTypeEnum.BluetoothWallpanel;
                        break;
                    case "WPBT_EU":
                        DEVICETYPE = DeviceTypeEnum.BluetoothWallpanel_EU;
                        break;

                    default:
                        DEVICETYPE = DeviceTypeEnum.Unknown;
                        break;
                }



            }
            // isSuccessFul is never changed above.
            return isSuccessFul;
        }

        /// <summary>
        /// Fetches the device's Bluetooth configuration with "bt config get" and parses it into the
        /// repository. It tries up to 51 times (counter 0 to 50), 100 ms apart, about 5.1 s at
        /// most, and stops at the first read that returns any text. Only what arrived within 100 ms
        /// of that write is parsed.
        /// </summary>
        public bool MainWindow_ReadBackBluetoothConfig()
        {
            string buff = string.Empty;
            string[] array;
            int counter = 0;

            try
            {
                LastOperationError = "";
                if (CMD_ComPort == null || CMD_ComPort.IsOpen == false)
                {
                    MainWindow_ComPortFailHandler();
                    return false;
                }

                // Each attempt clears both buffers and writes the command again, so late output
                // from an earlier attempt is thrown away.
                while (counter <= 50)
                {
                    CMD_ComPort.DiscardInBuffer();
                    CMD_ComPort.DiscardOutBuffer();
                    CMD_ComPort.Write("bt config get" + "\r\n");
                    Thread.Sleep(100);

                    // ReadExisting does not block, so an empty read means nothing arrived within
                    // the 100 ms sleep.
                    buff = CMD_ComPort.ReadExisting();
                    if (buff.Length > 0)
                        break;
                    else
                        counter++;
                }


                if (buff.Length > 0)
                {
                    // In this case the repository is left unchanged and the method still returns
                    // true, so the caller redraws whatever values are already in it.
                    if (buff.Contains("No valid bluetooth config file present"))
                    {     // Means that the bluetooth config is default
                        MessageBox.Show("Device is running in the default configuration.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        // Splitting on '\n' leaves '\r' at the end of each line; the parser trims
                        // each line before matching keys.
                        array = buff.Split('\n');

                        MainWindow_WriteBluetoothConfigToRepository(array);
                    }
                    return true;
                }
            } catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Copies the controls into the repository after two checks: the name must not be empty and
        /// the PIN text must have at least 4 characters. The PIN check runs even when Require PIN
        /// is off. When neither pairing-history radio is checked, PAIRING_MODE keeps its previous
        /// value.
        /// </summary>
        public bool MainWindow_WriteUIValueToRepository()
        {
            if (textbox_bluetoothName.Text == "")
            {
                MessageBox.Show("Bluetooth name cannot be empty", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // Example: "2626" passes and "262" is rejected. The PIN box's TextChanged handler has
            // already removed non-digits, so length here counts digits only.
            if (textbox_bluetoothPIN.Text.Length < 4)
            {
                MessageBox.Show("Bluetooth PIN cannot be less than 4 digits", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            // The toggles expose IsChecked as a plain bool, so it can be assigned straight to the
            // repository.
            ActiveRepo.bluetooth_config.BT_ENABLED = toggle_enableBluetooth.IsChecked;
            ActiveRepo.bluetooth_config.BT_NAME = textbox_bluetoothName.Text;
            ActiveRepo.bluetooth_config.PIN_ENABLED = toggle_requirePIN.IsChecked;
            ActiveRepo.bluetooth_config.PIN = textbox_bluetoothPIN.Text;
            ActiveRepo.bluetooth_config.PHONE_ENABLED = toggle_phoneCalling.IsChecked;
            ActiveRepo.bluetooth_config.STEREO_ENABLED = toggle_audioOutputMode.IsChecked;
            ActiveRepo.bluetooth_config.PAIRING_TIMEOUT_ENABLED = toggle_pairingMode.IsChecked;
            // The up-down control holds a double; the cast truncates it, so 45.9 is stored as 45.
            ActiveRepo.bluetooth_config.TIMEOUT_PERIOD = (int)upDown_pairingTimeout.Value;
            // Radio buttons are mapped to the one-character PAIRING_MODE codes the config file
            // uses.
            if ((bool)radioButton_history_alwaysforget.IsChecked)
            {
                ActiveRepo.bluetooth_config.PAIRING_MODE = "f";
            }
            else if ((bool)radioButton_history_rememberdevices.IsChecked)
            { 
                ActiveRepo.bluetooth_config.PAIRING_MODE = "7";
            }

            return true;
        }

        /// <summary>
        /// Parses KEY=VALUE lines into bluetooth_config, one line at a time, trimming each entry of
        /// the caller's array in place. Keys are tested with Contains in a fixed order and the
        /// first match wins; keys not present leave their fields unchanged. Lines that match no
        /// key, such as header comments, are only logged. An exception shows a message, drops the
        /// connection and returns false.
        /// </summary>
        public bool MainWindow_WriteBluetoothConfigToRepository(string[] configArray)
        {
            bool isSuccessFul = false;
            string buff = "";

            // A null array is rejected before the try block, so it gets no message and no
            // disconnect.
            if (configArray == null)
                return false;

            try
            {
                // An empty array makes no changes and still returns true.
                for (int counter = 0; counter < configArray.Length; counter++)
                {
                    // The trimmed value is written back into the caller's array.
                    configArray[counter] = configArray[counter].Trim();

                    // CONFIG_VERSION and BT_NAME are tested before the other keys, so a name that
                    // contains text such as "PIN=" is still parsed as the name.
                    if (configArray[counter].Contains("CONFIG_VERSION="))
                    {
                        buff = configArray[counter].Substring(configArray[counter].IndexOf("=") + 1, configArray[counter].Length - (configArray[counter].IndexOf("=") + 1));     //Extract Value
                        ActiveRepo.bluetooth_config.CONFIG_VERSION = buff;
                    }
                    else if (configArray[counter].Contains("BT_NAME="))
                    {
                        // Takes the text after the first double quote and drops the line's last
                        // character, assumed to be the closing quote. Example: BT_NAME="Lounge"
                        // has length 16 with the first quote at 8, so Substring(9, 16 - 10 = 6)
                        // gives "Lounge". The name box removes quotes as the user types, so names
                        // written by this tool cannot contain one.
                        buff = configArray[counter].Substring(configArray[counter].IndexOf("\"") + 1, configArray[counter].Length - (configArray[counter].IndexOf("\"") + 2));     //Extract Value
                        ActiveRepo.bluetooth_config.BT_NAME = buff;
                    }
                    else if (configArray[counter].Contains("BT_ENABLED="))
                    {
                        buff = configArray[counter].Substring(configArray[counter].IndexOf("=") + 1, configArray[counter].Length - (configArray[counter].IndexOf("=") + 1));     //Extract Value
                        // Any value other than TRUE, in any case, counts as false, including an
                        // empty value.
                        if (buff.ToUpper() == "TRUE")
                            ActiveRepo.bluetooth_config.BT_ENABLED = true;
                        else
                            ActiveRepo.bluetooth_config.BT_ENABLED = false;
                    }
                    else if (configArray[counter].Contains("PIN_ENABLED="))
                    {
                        buff = configArray[counter].Substring(configArray[counter].IndexOf("=") + 1, configArray[counter].Length - (configArray[counter].IndexOf("=") + 1));     //Extract Value
                        if (buff.ToUpper() == "TRUE")
                            ActiveRepo.bluetooth_config.PIN_ENABLED = true;
                        else
                            ActiveRepo.bluetooth_config.PIN_ENABLED = false;
                    }
                    else if (configArray[counter].Contains("PIN="))
                    {
                        buff = configArray[counter].Substring(configArray[counter].IndexOf("=") + 1, configArray[counter].Length - (configArray[counter].IndexOf("=") + 1));     //Extract Value
                        ActiveRepo.bluetooth_config.PIN = buff;
                    }
                    else if (configArray[counter].Contains("PHONE_ENABLED="))
                    {
                        buff = configArray[counter].Substring(configArray[counter].IndexOf("=") + 1, configArray[counter].Length - (configArray[counter].IndexOf("=") + 1));     //Extract Value
                        if (buff.ToUpper() == "TRUE")
                            ActiveRepo.bluetooth_config.PHONE_ENABLED = true;
                        else
                            ActiveRepo.bluetooth_config.PHONE_ENABLED = false;
                    }
                    else if (configArray[counter].Contains("PAIRING_TIMEOUT_ENABLED="))
                    {
                        buff = configArray[counter].Substring(configArray[counter].IndexOf("=") + 1, configArray[counter].Length - (configArray[counter].IndexOf("=") + 1));     //Extract Value
                        if (buff.ToUpper() == "TRUE")
                            ActiveRepo.bluetooth_config.PAIRING_TIMEOUT_ENABLED = true;
                        else
                            ActiveRepo.bluetooth_config.PAIRING_TIMEOUT_ENABLED = false;
                    }
                    else if (configArray[counter].Contains("TIMEOUT_PERIOD="))
                    {
                        buff = configArray[counter].Substring(configArray[counter].IndexOf("=") + 1, configArray[counter].Length - (configArray[counter].IndexOf("=") + 1));     //Extract Value
                        var intResult = 0;
                        // A non-numeric period is skipped and the previous value kept.
                        if (Int32.TryParse(buff, out intResult))
                        {
                            ActiveRepo.bluetooth_config.TIMEOUT_PERIOD = intResult;
                        }
                    }
                    else if (configArray[counter].Contains("PAIRING_MODE="))
                    {
                        buff = configArray[counter].Substring(configArray[counter].IndexOf("=") + 1, configArray[counter].Length - (configArray[counter].IndexOf("=") + 1));     //Extract Value
                        ActiveRepo.bluetooth_config.PAIRING_MODE = buff;
                    }
                    else if (configArray[counter].Contains("STEREO_ENABLED="))
                    {
                        buff = configArray[counter].Substring(configArray[counter].IndexOf("=") + 1, configArray[counter].Length - (configArray[counter].IndexOf("=") + 1));     //Extract Value
                        if (buff.ToUpper() == "TRUE")
                            ActiveRepo.bluetooth_config.STEREO_ENABLED = true;
                        else
                            ActiveRepo.bluetooth_config.STEREO_ENABLED = false;
                    }
                    else
                    {
                        // Header lines starting with '#' and the final line written by the
                        // generator land here too.
                        Console.WriteLine("Unknown command, command is: " + configArray[counter]);
                    }
                }

                // Success means the loop finished; it does not mean any key was found.
                isSuccessFul = true;
            } catch (Exception e)
            {
                // Parse errors are treated as communication errors and close the connection, even
                // when the lines came from a file.
                MessageBox.Show("Failed writing bluetooth configuration, error is:" + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                MainWindow_Disconnect_COMS();
            }

            return isSuccessFul;
        }




        /// <summary>
        /// Loads a configuration file into the repository. The first line must match,
        /// case-sensitively, the header line that MainWindow_GenerateConfigFile writes; every later
        /// line goes to the shared parser. Returns false with a message for a missing file, a wrong
        /// header or a read error, and true once the lines have been handed over; the parser's own
        /// result is not checked.
        /// </summary>
        public bool MainWindow_LoadConfigFile(string filename)
        {
            string buff = "";
            StreamReader file = null;
            ArrayList myArrayList = new ArrayList();

            if (System.IO.File.Exists(filename))
            {
                try
                {
                    file = new StreamReader(filename);
                    buff = file.ReadLine();
                    // Checking the header first rejects unrelated .cfg files before any value
                    // reaches the repository.
                    if (string.Compare(buff, "# This is a configuration file for an GardaTra product", false) == 0)
                    {

                        //Compiles all the lines from the file
                        while ((buff = file.ReadLine()) != null)
                        {
                            myArrayList.Add(buff);
                        }

                        // The file lines are converted to string[] so they can use the same parser
                        // as the device reply.
                        MainWindow_WriteBluetoothConfigToRepository((string[])myArrayList.ToArray(typeof(string)));
                        file.Close();
                    }
                    else
                    {
                        MessageBox.Show("Invalid configuration file format. Aborting operation.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        file.Close();
                        return false;
                    }
                }
                catch (Exception e)
                {
                    if (file != null)
                        file.Close();

                    MessageBox.Show("Could not read file. Original error: " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }
            else
            {
                MessageBox.Show("File does not exist. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the repository to a bt.cfg-style file and returns the file name, or "" when
        /// validation or writing fails. The controls are copied into the repository first, so the
        /// file reflects the screen even for edits whose handlers were detached. Booleans are
        /// written as TRUE/FALSE and the name in double quotes, which is the form
        /// MainWindow_WriteBluetoothConfigToRepository reads back.
        /// </summary>
        public string MainWindow_GenerateConfigFile(string filename)
        {
            // A validation failure has already shown its own message, so this only returns "".
            if (MainWindow_WriteUIValueToRepository() == false)
            {
                return "";
            }

            try
            {

                // Write the string to a file.
                string dateToday = DateTime.Now.ToLongDateString();
                string timeToday = DateTime.Now.ToLongTimeString();

                // StreamWriter overwrites any existing file at this path.
                using (StreamWriter file = new StreamWriter(filename))
                {
                    file.WriteLine("# This is a configuration file for an GardaTra product");
                    file.WriteLine("# Device: " + MainWindow_GetDeviceTypeString());
                    file.WriteLine("# Date:   " + dateToday);
                    file.WriteLine("# Time:   " + timeToday);
                    file.WriteLine("#----------------------------------------------------------------------------------------");
                    file.WriteLine("# WARNING: Modifying this configuration incorrectly could prevent the device working");
                    file.WriteLine("CONFIG_VERSION=" + ActiveRepo.bluetooth_config.CONFIG_VERSION.ToString().ToUpper());
                    // The quotes around the name are what the parser uses to find where the name
                    // starts and ends.
                    file.WriteLine("BT_NAME=\"" + ActiveRepo.bluetooth_config.BT_NAME.ToString() + "\"");
                    // bool.ToString() gives "True"/"False"; ToUpper makes them "TRUE"/"FALSE".
                    file.WriteLine("BT_ENABLED=" + ActiveRepo.bluetooth_config.BT_ENABLED.ToString().ToUpper());
                    file.WriteLine("PIN_ENABLED=" + ActiveRepo.bluetooth_config.PIN_ENABLED.ToString().ToUpper());
                    file.WriteLine("PIN=" + ActiveRepo.bluetooth_config.PIN.ToString());
                    file.WriteLine("PHONE_ENABLED=" + ActiveRepo.bluetooth_config.PHONE_ENABLED.ToString().ToUpper());
                    file.WriteLine("PAIRING_TIMEOUT_ENABLED=" + ActiveRepo.bluetooth_config.PAIRING_TIMEOUT_ENABLED.ToString().ToUpper());
                    file.WriteLine("TIMEOUT_PERIOD=" + ActiveRepo.bluetooth_config.TIMEOUT_PERIOD.ToString().ToUpper());
                    file.WriteLine("PAIRING_MODE=" + ActiveRepo.bluetooth_config.PAIRING_MODE);
                    file.WriteLine("STEREO_ENABLED=" + ActiveRepo.bluetooth_config.STEREO_ENABLED.ToString().ToUpper());
                    // WriteLine(char) writes a single NUL character followed by a newline as the
                    // file's last line.
                    file.WriteLine('\0');

                    return filename;
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Could not write file. Original error: " + e.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }

            return ""; 
        }

        /// <summary>
        /// Uploads the current settings to the device over XMODEM and reconnects. It generates
        /// bt.cfg in an application folder under the roaming ApplicationData folder, asks for
        /// confirmation, and tells the device the file name and size (wall panels and Trueblu
        /// only). It then reopens the port, sends the receive command, streams the file, resets the
        /// device and tries up to 20 times to reconnect. As in UpdateFirmware, declining or a file
        /// problem returns true; only transfer and reconnection failures return false.
        /// </summary>
        public bool SendConfigToDevice()
        {
            bool isSuccessFul = false;
            int progressUpdateValue = 0;
            int retry;
            XMODEM_FullDotNET xmodem;
            string x_buff = "";
            string errorStatus = "";

            // CreateDirectory does nothing when the folder already exists, so this is safe to call
            // on every upload.
            string appfolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"GardaTra\Bluetooth Control Software");
            System.IO.Directory.CreateDirectory(appfolder);

            // Validation happens here, before the confirmation prompt. An empty result means the
            // user has already seen the reason.
            string filename = MainWindow_GenerateConfigFile(appfolder + "\\bt.cfg");
            if (filename == "")
            {
               return isSuccessFul;
            }

            /* Ask for confirmation */
            if (MessageBox.Show("This will overwrite the current bluetooth setting of the device\n Do you wish to continue?", "Configuration Check", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                // The confirmation is asked only after the file has been written, so declining
                // still leaves bt.cfg in the application folder.
                try
                {
                    if (System.IO.File.Exists(filename) == true)
                    {
                        // These device types get the file name and exact byte size before the
                        // transfer starts. The commands go over the port that is currently open,
                        // before it is reopened below.
                        if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel
                            || DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel_EU
                            || DEVICETYPE == DeviceTypeEnum.Trueblu)
                        {
                            FileInfo configFileInfo = new FileInfo(filename);
                            Console.WriteLine("BtConfig FileSize is: " + configFileInfo.Length);

                            // ProcessCommand_serial only checks that some reply arrived, not what
                            // it says.
                            if (ProcessCommand_serial("xmodem set filename bt.cfg") == false)
                            {
                                MessageBox.Show("There was an issue when initiating transmission to device. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                return false;
                            }
                            if (ProcessCommand_serial("xmodem set filesize " + configFileInfo.Length) == false)
                            {
                                MessageBox.Show("There was an issue when initiating transmission to device. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                return false;
                            }
                        }

                        int startPos = comboBox_comport.Text.IndexOf("(COM");										// Locate first (
                        string comPortName = comboBox_comport.Text.Substring(startPos + 1, comboBox_comport.Text.Length - startPos - 2);		// Extract device comm port name

                        // The updater is stopped before the port is replaced, so no status poll
                        // interleaves with the transfer.
                        StopUpdater();
                        if (MainWindow_Connect_To_COM_Port(comPortName) == string.Empty)
                        {
                            Byte[] buffer = System.IO.File.ReadAllBytes(filename);

                            // Generated files are far below 5120 bytes; anything larger is treated
                            // as an invalid file.
                            if (buffer.Length < 5120)
                            {
                                ProgressStart("Bluetooth configuration update");
                                // The random value from 40 to 69 is only there to show movement;
                                // this progress bar does not follow the transfer.
                                ProgressUpdate(new Random().Next(40, 70));

                                xmodem = new XMODEM_FullDotNET(CMD_ComPort, XMODEM_FullDotNET.Variants.XModem1K, 26, 4 /* 4 seconds for timeout */);
                                CMD_ComPort.DiscardInBuffer();
                                CMD_ComPort.DiscardOutBuffer();
                                // HS_Mixer and Unknown match no branch, so nothing is written and
                                // the prompt wait below ends in "Failed to start".
                                if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel)
                                    CMD_ComPort.Write("xmodem u f\r\n");
                                else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel_EU)
                                    CMD_ComPort.Write("xmodem u f\r\n");
                                else if (DEVICETYPE == DeviceTypeEnum.PicoBlu)
                                    CMD_ComPort.Write("xmodem u c\r\n");
                                else if (DEVICETYPE == DeviceTypeEnum.Trueblu)
                                    CMD_ComPort.Write("xmodem u f\r\n");

                                // Waits up to 5 × 200 ms = 1 s for the prompt, which is shorter
                                // than the firmware path's 4 s.
                                retry = 5;
                                while (retry-- > 0)
                                {
                                    ProgressUpdate(100);
                                    Thread.Sleep(200);
                                    x_buff += CMD_ComPort.ReadExisting();

                                    if (x_buff.Contains("Start XMODEM file send now"))
                                        break;
                                }

                                ProgressUpdate(100);

                                // No output and output without the prompt are reported the same
                                // way, and both disconnect.
                                if (x_buff.Length > 0)
                                {
                                    if (x_buff.Contains("Start XMODEM file send now"))
                                    {
                                        // Same transfer sequence as the firmware update:
                                        // Send(null) first, then every slice, then EndFile.
                                        xmodem.Send(null);

                                        foreach (var slice in Slice.Slices(buffer, 1024))
                                        {
                                            xmodem.AddToOutboundPacket(slice);
                                            progressUpdateValue = ((xmodem.TotalUserDataBytesSent * 100) / buffer.Length);
                                        }
                                        ProgressUpdate(100);
                                        xmodem.EndFile();

                                        ProgressStop();

                                        x_buff = CMD_ComPort.ReadExisting();
                                        // Success needs every byte counted as sent and no "ERROR"
                                        // in what the device printed afterwards.
                                        if (xmodem.TotalUserDataBytesSent == buffer.Length &&
                                            x_buff.Contains("ERROR") == false)
                                        {
                                            // A 4-second wait with a progress bar;
                                            // Helper_WaitForXSeconds keeps the UI responsive while
                                            // it waits.
                                            Helper_WaitForXSeconds(4, "Resetting device...");
                                            // Up to five tests, 200 ms apart. As in the firmware
                                            // path, success on any of them leaves retry at 0 or
                                            // more, and five failures leave it at -1.
                                            retry = 5;
                                            while (retry-- > 0)
                                            {
                                                Thread.Sleep(200);
                                                if (TestDeviceConnection() == true)
                                                    break;
                                            }

                                            // A retry of 0 or more means the device answered after
                                            // the upload, so it can be told to reset.
                                            if (retry >= 0)
                                            {
                                                try
                                                {
                                                    Console.WriteLine("Resetting device and attempting to reconnect...");
                                                    ProgressIndefiniteStart("Waiting for device to come back online..");

                                                    CMD_ComPort.DiscardInBuffer();
                                                    CMD_ComPort.DiscardOutBuffer();
                                                    // The port is closed right after "reset" so the
                                                    // reconnection loop starts with a new port object.
                                                    CMD_ComPort.Write("reset\r\n");
                                                    CMD_ComPort.Close();
                                                    OfflineModeFlag = true;
                                                }
                                                catch { }

                                                // Up to 20 attempts, each preceded by a one-second
                                                // UI-pumping wait with no dialog, reopening the port
                                                // by its previous name. The first attempt that
                                                // passes TestDeviceConnection restarts the updater,
                                                // redraws the controls and leaves the loop.
                                                for (progressUpdateValue = 1; progressUpdateValue <= 20; progressUpdateValue++)
                                                {
                                                    try
                                                    {
                                                        Helper_WaitForXMilliSeconds(1000, false, "Processing...");
                                                        // CMD_ComPort.PortName still holds the name after
                                                        // Close, and MainWindow_Connect_To_COM_Port creates
                                                        // a new port with that name.
                                                        errorStatus = MainWindow_Connect_To_COM_Port(CMD_ComPort.PortName);
                                                        if (string.IsNullOrEmpty(errorStatus) == true)
                                                        {
                                                            if (TestDeviceConnection() == true)
                                                            {
                                                                Console.WriteLine("Reconnected to device after " + (progressUpdateValue * 100) + "ms");
                                                                ProgressIndefiniteStop();
                                                                MessageBox.Show("Bluetooth configuration has been updated successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                                StartUpdater();
                                                                MainWindowRedraw();
                                                                isSuccessFul = true;
                                                                break;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Console.WriteLine("Retry connect error: " + errorStatus);
                                                        }
                                                    }
                                                    catch { }
                                                }

                                                ProgressIndefiniteStop();

                                                // errorStatus holds only the last attempt's result;
                                                // all 20 attempts running out leaves the counter at 21.
                                                if (string.IsNullOrEmpty(errorStatus) == false || progressUpdateValue > 20)
                                                {
                                                    MessageBox.Show("Bluetooth configuration update incomplete.\nUnable to reconnect to device.\n\n• Power device off\n• Wait 2 seconds\n• Power device on\n• Wait for device to start up", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                                    MainWindow_Disconnect_COMS();
                                                }
                                            }
                                            else
                                            {
                                                MessageBox.Show("Device connection lost, Bluetooth configuration update incomplete.\n\n• Power device off\n• Wait 2 seconds\n• Power device on\n• Wait for device to start up", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                                MainWindow_Disconnect_COMS();
                                            }
                                        }
                                        else
                                        {
                                            MessageBox.Show("Bluetooth configuration update failed", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                        }
                                    }
                                    else
                                    {
                                        ProgressStop();
                                        MessageBox.Show("Failed to start Bluetooth configuration update", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                        MainWindow_Disconnect_COMS();
                                    }
                                }
                                else
                                {
                                    ProgressStop();
                                    MessageBox.Show("Failed to start Bluetooth configuration update", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                    MainWindow_Disconnect_COMS();
                                }
                            }
                            else
                            {
                                MessageBox.Show("Invalid file", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                isSuccessFul = true;
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("Could not open file", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        isSuccessFul = true;
                    }
                }
                catch (Exception ex)
                {
                    ProgressStop();
                    MessageBox.Show("Bluetooth configuration update failed. " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    MainWindow_Disconnect_COMS();
                }
            }
            else
            {
                isSuccessFul = true;
            }

            return isSuccessFul;
        }

        /// <summary>
        /// Pushes the repository into the controls. Handlers are detached first so that setting
        /// Text, IsChecked or SelectedItem does not fire handlers that would write back into the
        /// repository, clean up the text or show the reserved-name message. Visibility is updated
        /// after the values are set because it reads the toggles, not the repository. Handlers are
        /// attached again at the end, so every removal is paired with an addition.
        /// </summary>
        public void MainWindowRedraw()
        {
            // Without this, setting textbox_bluetoothPIN.Text below would run the digit filter and
            // write the PIN straight back into the repository.
            MainWindowRemoveEventHandlers();

            label_connectedDeviceserialNumber.Content = ActiveRepo.bluetooth_config.BT_NAME;


            // Selection by value relies on the repository holding one of the listed numbers, e.g.
            // baudrate 115200 selects the last baud entry.
            comboBox_serial_baudrate.SelectedItem = ActiveRepo.serialrs232_config.baudrate;
            comboBox_serial_databits.SelectedItem = ActiveRepo.serialrs232_config.databits;
            comboBox_serial_stopbits.SelectedItem = ActiveRepo.serialrs232_config.stopbits;
            // Parity is restored by index, matching how its handler stores it.
            comboBox_serial_parity.SelectedIndex = ActiveRepo.serialrs232_config.parity;

            toggle_enableBluetooth.IsChecked = ActiveRepo.bluetooth_config.BT_ENABLED;
            textbox_bluetoothName.Text = ActiveRepo.bluetooth_config.BT_NAME;
            toggle_requirePIN.IsChecked = ActiveRepo.bluetooth_config.PIN_ENABLED;
            textbox_bluetoothPIN.Text = ActiveRepo.bluetooth_config.PIN.ToString();
            toggle_phoneCalling.IsChecked = ActiveRepo.bluetooth_config.PHONE_ENABLED;
            toggle_audioOutputMode.IsChecked = ActiveRepo.bluetooth_config.STEREO_ENABLED;
            toggle_pairingMode.IsChecked = ActiveRepo.bluetooth_config.PAIRING_TIMEOUT_ENABLED;
            upDown_pairingTimeout.Value = ActiveRepo.bluetooth_config.TIMEOUT_PERIOD;
            // Only "f" and "7" select a radio button. Any other code, including "1", shows the
            // error box and leaves the radio buttons as they were.
            switch(ActiveRepo.bluetooth_config.PAIRING_MODE.ToLower())
            {
                case "f":
                    radioButton_history_alwaysforget.IsChecked = true;
                    break;
                case "7":
                    radioButton_history_rememberdevices.IsChecked = true;
                    break;
                default:
                    MessageBox.Show("Error in Bluetooth Pairing History Setting, \ndefaulting to \"Forget device on disconnect\"", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
            }

            // Run after the values are set, because enabling depends on the toggles' new states.
            MainWindow_UpdateUIElementVisibility();

            // Re-attaching here keeps exactly one subscription per control after each redraw.
            MainWindowAddEventHandlers();
        }

        /// <summary>
        /// Shows the controls and banner for the current DEVICETYPE, then enables the Bluetooth,
        /// PIN, pairing-history and timeout controls according to the toggles. Each device branch
        /// sets every listed control explicitly; Unknown matches no branch, so the previous
        /// device's layout stays. The enabling part reads the toggle controls, so callers must set
        /// them first.
        /// </summary>
        public void MainWindow_UpdateUIElementVisibility()
        {
            /* General Settings */
            /*=================================================*/
            if (DEVICETYPE == DeviceTypeEnum.PicoBlu)
            {
                /* Connection Settings */
                groupBox_serialSettings.Visibility = Visibility.Hidden;
                // Stereo output is hidden for PicoBlu and HS_Mixer and shown for the wall panels
                // and Trueblu.
                toggle_audioOutputMode.Visibility = Visibility.Hidden;
                label_audioOutputMode.Visibility = Visibility.Hidden;

                /* Utilities */
                button_UpdateFirmware.Visibility = Visibility.Visible;
                button_ExportConfig.Visibility = Visibility.Visible;

                /* Banners */
                grid_topStyle1.Visibility = Visibility.Visible;
                grid_topStyle2.Visibility = Visibility.Hidden;
                grid_topStyle1_product_Picoblu.Visibility = Visibility.Visible;
                grid_topStyle1_product_WPBT.Visibility = Visibility.Hidden;
                grid_topStyle1_product_WPBT_EU.Visibility = Visibility.Hidden;
                grid_topStyle1_product_Trueblu.Visibility = Visibility.Hidden;

                /* Import/Export Buttons */
                button_ImportPicoBlueConfig.Visibility = Visibility.Visible;
                button_ImportBTWPConfig.Visibility = Visibility.Hidden;
                button_ImportHSMixerConfig.Visibility = Visibility.Hidden;
            }
            else if (DEVICETYPE == DeviceTypeEnum.HS_Mixer)
            {
                /* Connection Settings */
                groupBox_serialSettings.Visibility = Visibility.Hidden;
                toggle_audioOutputMode.Visibility = Visibility.Hidden;
                label_audioOutputMode.Visibility = Visibility.Hidden;

                /* Utilities */
                button_UpdateFirmware.Visibility = Visibility.Hidden;
                button_ExportConfig.Visibility = Visibility.Hidden;

                /* Banners */
                grid_topStyle1.Visibility = Visibility.Hidden;
                grid_topStyle2.Visibility = Visibility.Visible;
                grid_topStyle1_product_Picoblu.Visibility = Visibility.Hidden;
                grid_topStyle1_product_WPBT.Visibility = Visibility.Hidden;
                grid_topStyle1_product_WPBT_EU.Visibility = Visibility.Hidden;
                grid_topStyle1_product_Trueblu.Visibility = Visibility.Hidden;

                /* Import/Export Buttons */
                button_ImportPicoBlueConfig.Visibility = Visibility.Hidden;
                button_ImportBTWPConfig.Visibility = Visibility.Hidden;
                button_ImportHSMixerConfig.Visibility = Visibility.Visible;
            }
            else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel)
            {
                /* Connection Settings */
                groupBox_serialSettings.Visibility = Visibility.Hidden;
                toggle_audioOutputMode.Visibility = Visibility.Visible;
                label_audioOutputMode.Visibility = Visibility.Visible;

                /* Utilities */
                button_UpdateFirmware.Visibility = Visibility.Visible;
                button_ExportConfig.Visibility = Visibility.Visible;

                /* Banners */
                grid_topStyle1.Visibility = Visibility.Visible;
                grid_topStyle2.Visibility = Visibility.Hidden;
                grid_topStyle1_product_Picoblu.Visibility = Visibility.Hidden;
                grid_topStyle1_product_WPBT.Visibility = Visibility.Visible;
                grid_topStyle1_product_WPBT_EU.Visibility = Visibility.Hidden;
                grid_topStyle1_product_Trueblu.Visibility = Visibility.Hidden;

                /* Import/Export Buttons */
                button_ImportPicoBlueConfig.Visibility = Visibility.Hidden;
                button_ImportBTWPConfig.Visibility = Visibility.Visible;
                button_ImportHSMixerConfig.Visibility = Visibility.Hidden;
            }
            else if (DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel_EU)
            {
                /* Connection Settings */
                groupBox_serialSettings.Visibility = Visibility.Hidden;
                toggle_audioOutputMode.Visibility = Visibility.Visible;
                label_audioOutputMode.Visibility = Visibility.Visible;

                /* Utilities */
                button_UpdateFirmware.Visibility = Visibility.Visible;
                button_ExportConfig.Visibility = Visibility.Visible;

                /* Banners */
                grid_topStyle1.Visibility = Visibility.Visible;
                grid_topStyle2.Visibility = Visibility.Hidden;
                grid_topStyle1_product_Picoblu.Visibility = Visibility.Hidden;
                grid_topStyle1_product_WPBT.Visibility = Visibility.Hidden;
                grid_topStyle1_product_WPBT_EU.Visibility = Visibility.Visible;
                grid_topStyle1_product_Trueblu.Visibility = Visibility.Hidden;

                /* Import/Export Buttons */
                button_ImportPicoBlueConfig.Visibility = Visibility.Hidden;
                button_ImportBTWPConfig.Visibility = Visibility.Visible;
                button_ImportHSMixerConfig.Visibility = Visibility.Hidden;
            }
            else if (DEVICETYPE == DeviceTypeEnum.Trueblu)
            {
                /* Connection Settings */
                groupBox_serialSettings.Visibility = Visibility.Hidden;
                toggle_audioOutputMode.Visibility = Visibility.Visible;
                label_audioOutputMode.Visibility = Visibility.Visible;

                /* Utilities */
                button_UpdateFirmware.Visibility = Visibility.Visible;
                button_ExportConfig.Visibility = Visibility.Visible;

                /* Banners */
                grid_topStyle1.Visibility = Visibility.Visible;
                grid_topStyle2.Visibility = Visibility.Hidden;
                grid_topStyle1_product_Picoblu.Visibility = Visibility.Hidden;
                grid_topStyle1_product_WPBT.Visibility = Visibility.Hidden;
                grid_topStyle1_product_WPBT_EU.Visibility = Visibility.Hidden;
                grid_topStyle1_product_Trueblu.Visibility = Visibility.Visible;

                /* Import/Export Buttons */
                button_ImportPicoBlueConfig.Visibility = Visibility.Hidden;
                button_ImportBTWPConfig.Visibility = Visibility.Visible;
                button_ImportHSMixerConfig.Visibility = Visibility.Hidden;
            }

            /* Bluetooth Settings */
            /*=================================================*/
            if (toggle_enableBluetooth.IsChecked)
            {
                groupBox_bluetoothSettings.IsEnabled = true;

            }
            else
            {
                groupBox_bluetoothSettings.IsEnabled = false;
            }

            // The PIN fields and the pairing-history choices all follow Require PIN; with Require
            // PIN off the history radios are disabled too.
            label_bluetoothPIN.IsEnabled = toggle_requirePIN.IsChecked;
            label_bluetoothPIN_digits.IsEnabled = toggle_requirePIN.IsChecked;
            textbox_bluetoothPIN.IsEnabled = toggle_requirePIN.IsChecked;

            label_pairingHistory.IsEnabled = toggle_requirePIN.IsChecked;
            radioButton_history_alwaysforget.IsEnabled = toggle_requirePIN.IsChecked;
            radioButton_history_rememberdevices.IsEnabled = toggle_requirePIN.IsChecked;
            textBlock_alwaysNeedsPIN.IsEnabled = toggle_requirePIN.IsChecked;
            textBlock_rememberDevices.IsEnabled = toggle_requirePIN.IsChecked;

            if (!toggle_pairingMode.IsChecked)
            {
                // The timeout period can only be edited while the pairing-timeout toggle is on.
                grid_TimeoutPeriodGroup.IsEnabled = false;
            }
            else
            {
                grid_TimeoutPeriodGroup.IsEnabled = true;
            }
        }

        /// <summary>
        /// Subscribes every settings control to its handler. Each line has a matching removal in
        /// MainWindowRemoveEventHandlers, and MainWindowRedraw always calls the two as a pair.
        /// </summary>
        private void MainWindowAddEventHandlers()
        {
            toggle_enableBluetooth.Checked += new RoutedEventHandler(HorizontalToggleSwitch_bluetoothEnable_Clicked);
            toggle_enableBluetooth.Unchecked += new RoutedEventHandler(HorizontalToggleSwitch_bluetoothEnable_Clicked);
            textbox_bluetoothName.TextChanged += new TextChangedEventHandler(TextBox_bluetoothName_TextChanged);

            toggle_requirePIN.Checked += new RoutedEventHandler(HorizontalToggleSwitch_requirePIN_Clicked);
            toggle_requirePIN.Unchecked += new RoutedEventHandler(HorizontalToggleSwitch_requirePIN_Clicked);
            textbox_bluetoothPIN.TextChanged += new TextChangedEventHandler(TextBox_bluetoothPIN_ValueChanged);

            toggle_phoneCalling.Checked += new RoutedEventHandler(HorizontalToggleSwitch_supportPhoneCalling_Clicked);
            toggle_phoneCalling.Unchecked += new RoutedEventHandler(HorizontalToggleSwitch_supportPhoneCalling_Clicked);
            toggle_audioOutputMode.Checked += new RoutedEventHandler(HorizontalToggleSwitch_audiooutputMode_Clicked);
            toggle_audioOutputMode.Unchecked += new RoutedEventHandler(HorizontalToggleSwitch_audiooutputMode_Clicked);

            upDown_pairingTimeout.ValueChanged += new RoutedPropertyChangedEventHandler<object>(UpDown_timeoutPeriod_ValueChanged);
            toggle_pairingMode.Checked += new RoutedEventHandler(HorizontalToggleSwitch_pairingMode_Clicked);
            toggle_pairingMode.Unchecked += new RoutedEventHandler(HorizontalToggleSwitch_pairingMode_Clicked);

            radioButton_history_alwaysforget.Checked += new RoutedEventHandler(RadioButton_pairingHistory_Clicked);
            radioButton_history_alwaysforget.Unchecked += new RoutedEventHandler(RadioButton_pairingHistory_Clicked);

            radioButton_history_rememberdevices.Checked += new RoutedEventHandler(RadioButton_pairingHistory_Clicked);
            radioButton_history_rememberdevices.Unchecked += new RoutedEventHandler(RadioButton_pairingHistory_Clicked);

            comboBox_serial_baudrate.SelectionChanged += new SelectionChangedEventHandler(ComboBox_serial_baudrate_SelectionChanged);
            comboBox_serial_databits.SelectionChanged += new SelectionChangedEventHandler(ComboBox_serial_databits_SelectionChanged);
            comboBox_serial_stopbits.SelectionChanged += new SelectionChangedEventHandler(ComboBox_serial_stopbits_SelectionChanged);
            comboBox_serial_parity.SelectionChanged += new SelectionChangedEventHandler(ComboBox_serial_parity_SelectionChanged);
            comboBox_comport.SelectionChanged += new SelectionChangedEventHandler(ComboBox_comport_SelectionChanged);

            // Closing is also wired in the XAML. MainWindowRemoveEventHandlers takes this second
            // subscription off again, so redraws do not add more.
            this.Closing += new CancelEventHandler(MainWindow_Closing);
        }

        /// <summary>
        /// Removing with a new delegate works because delegates with the same target object and
        /// method compare equal, so -= finds and drops the earlier subscription.
        /// </summary>
        private void MainWindowRemoveEventHandlers()
        {
            // The order here matches MainWindowAddEventHandlers line for line, which makes it easy
            // to check that each subscription has its removal.
            toggle_enableBluetooth.Checked -= new RoutedEventHandler(HorizontalToggleSwitch_bluetoothEnable_Clicked);
            toggle_enableBluetooth.Unchecked -= new RoutedEventHandler(HorizontalToggleSwitch_bluetoothEnable_Clicked);
            textbox_bluetoothName.TextChanged -= new TextChangedEventHandler(TextBox_bluetoothName_TextChanged);

            toggle_requirePIN.Checked -= new RoutedEventHandler(HorizontalToggleSwitch_requirePIN_Clicked);
            toggle_requirePIN.Unchecked -= new RoutedEventHandler(HorizontalToggleSwitch_requirePIN_Clicked);
            textbox_bluetoothPIN.TextChanged -= new TextChangedEventHandler(TextBox_bluetoothPIN_ValueChanged);

            toggle_phoneCalling.Checked -= new RoutedEventHandler(HorizontalToggleSwitch_supportPhoneCalling_Clicked);
            toggle_phoneCalling.Unchecked -= new RoutedEventHandler(HorizontalToggleSwitch_supportPhoneCalling_Clicked);
            toggle_audioOutputMode.Checked -= new RoutedEventHandler(HorizontalToggleSwitch_audiooutputMode_Clicked);
            toggle_audioOutputMode.Unchecked -= new RoutedEventHandler(HorizontalToggleSwitch_audiooutputMode_Clicked);

            upDown_pairingTimeout.ValueChanged -= new RoutedPropertyChangedEventHandler<object>(UpDown_timeoutPeriod_ValueChanged);
            toggle_pairingMode.Checked -= new RoutedEventHandler(HorizontalToggleSwitch_pairingMode_Clicked);
            toggle_pairingMode.Unchecked -= new RoutedEventHandler(HorizontalToggleSwitch_pairingMode_Clicked);

            radioButton_history_alwaysforget.Checked -= new RoutedEventHandler(RadioButton_pairingHistory_Clicked);
            radioButton_history_alwaysforget.Unchecked -= new RoutedEventHandler(RadioButton_pairingHistory_Clicked);

            radioButton_history_rememberdevices.Checked -= new RoutedEventHandler(RadioButton_pairingHistory_Clicked);
            radioButton_history_rememberdevices.Unchecked -= new RoutedEventHandler(RadioButton_pairingHistory_Clicked);

            comboBox_serial_baudrate.SelectionChanged -= new SelectionChangedEventHandler(ComboBox_serial_baudrate_SelectionChanged);
            comboBox_serial_databits.SelectionChanged -= new SelectionChangedEventHandler(ComboBox_serial_databits_SelectionChanged);
            comboBox_serial_stopbits.SelectionChanged -= new SelectionChangedEventHandler(ComboBox_serial_stopbits_SelectionChanged);
            comboBox_serial_parity.SelectionChanged -= new SelectionChangedEventHandler(ComboBox_serial_parity_SelectionChanged);
            comboBox_comport.SelectionChanged -= new SelectionChangedEventHandler(ComboBox_comport_SelectionChanged);

            this.Closing -= new CancelEventHandler(MainWindow_Closing);
        }

        /// <summary>
        /// The window uses its own title banner, so pressing on it starts a native window drag.
        /// </summary>
        private void TopBanner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Button_Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Sizes the window to 840×768 or, if the current monitor's working area is smaller, to the
        /// largest size with the same ratio that fits, then centres it in that working area. The
        /// width check comes first, so a screen that is both narrow and short is fitted by width.
        /// </summary>
        private void Button_Restore_Click(object sender, RoutedEventArgs e)
        {
            // The handle identifies which monitor the window is on, so a multi-monitor setup uses
            // the working area of the right screen.
            WindowInteropHelper wih = new WindowInteropHelper(Window.GetWindow(this));
            System.Windows.Forms.Screen myScreen = System.Windows.Forms.Screen.FromHandle(wih.Handle);

            var workingHeight = myScreen.WorkingArea.Height;
            var workingWidth = myScreen.WorkingArea.Width;

            System.Console.WriteLine("Current monitor is " + myScreen.DeviceName);
            System.Console.WriteLine("Current monitor width = " + myScreen.WorkingArea.Width);
            System.Console.WriteLine("Current monitor height = " + myScreen.WorkingArea.Height);

            // Example: a 1366×728 working area passes the width test but fails the height test.
            // The int arithmetic gives Width = 728·840/768 = 796 (796.25 truncated) and Height =
            // 728.
            if (workingWidth < 840)
            {
                this.Width = workingWidth;
                this.Height = (workingWidth * 768) / 840;
            }
            else if (workingHeight < 768)
            {
                this.Width = (workingHeight * 840) / 768;
                this.Height = workingHeight;
            }
            else
            {
                this.Width = 840;
                this.Height = 768;
            }

            // Centring adds the working area's offset so that monitors placed left of or above the
            // primary one are handled.
            this.Top = ((workingHeight / 2) - (this.Height / 2)) + myScreen.WorkingArea.Top;
            this.Left = ((workingWidth / 2) - (this.Width / 2)) + myScreen.WorkingArea.Left;
        }

        /// <summary>
        /// Opens the product's manual, or the general website for Trueblu, with the shell's default
        /// handler. Unknown opens nothing.
        /// </summary>
        private void Button_Manual_Click(object sender, RoutedEventArgs e)
        {
            if (this.DEVICETYPE == DeviceTypeEnum.PicoBlu)
            {
                Process.Start("https://docs.gardatra.com.au/website/Mixer%20Amplifiers/PICOBLUv2-Manual.pdf");
            }
            else if (this.DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel)
            {
                Process.Start("https://docs.gardatra.com.au/website/Program%20Sources/WPBT-Manual.pdf");
            }
            else if (this.DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel_EU)
            {
                Process.Start("https://docs.gardatra.com.au/website/Program%20Sources/WPBT-EU-Manual.pdf");

            }
            else if (this.DEVICETYPE == DeviceTypeEnum.Trueblu)
            {
                Process.Start("https://www.gardatra.com.au/");
            }
            else if (this.DEVICETYPE == DeviceTypeEnum.HS_Mixer)
            {
                Process.Start("https://docs.gardatra.com.au/website/Mixer%20Amplifiers/HSv2-Series-Manual.pdf");
            }

        }

        private void Button_Website_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.gardatra.com.au");
        }

        /// <summary>
        /// PicoBlu and the two wall panels reread identity and versions before the About window is
        /// created, so it shows current values. An About window that is already open is only
        /// activated.
        /// </summary>
        private void Button_About_Click(object sender, RoutedEventArgs e)
        {
            if (this.DEVICETYPE == DeviceTypeEnum.PicoBlu)
            {
                MainWindow_ReadBackDeviceConfig();
            }
            else if (this.DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel)
            {
                MainWindow_ReadBackDeviceConfig();
            }
            else if (this.DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel_EU)
            {
                MainWindow_ReadBackDeviceConfig();
            }

            // IsLoaded goes false once the window has been closed, so a closed instance is
            // replaced rather than reused.
            if (AboutSubWindow == null || !AboutSubWindow.IsLoaded)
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

        /// <summary>
        /// Keeps at most one developer window; PrintToDeveloperWindow writes to whichever instance
        /// this field holds.
        /// </summary>
        private void Button_Developer_Click(object sender, RoutedEventArgs e)
        {
            if (DeveloperSubWindow == null || !DeveloperSubWindow.IsLoaded)
            {
                DeveloperSubWindow = new DeveloperWindow();
                DeveloperSubWindow.ShowInTaskbar = false;
                DeveloperSubWindow.Owner = Application.Current.MainWindow;
                DeveloperSubWindow.Show();
            }
            else
            {
                DeveloperSubWindow.Activate();
            }
        }

        /// <summary>
        /// Prepares for a firmware update by closing helper windows, stopping polling and dropping
        /// the connection. PicoBlu first shows instructions for entering bootloader mode in a popup
        /// whose action reconnects and updates. The wall panels and Trueblu update at once.
        /// </summary>
        private void Button_FirmwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            foreach (AboutWindow about in Application.Current.Windows.OfType<AboutWindow>())
                about.Close();
            foreach (SerialConnectionWindow serialConnection in Application.Current.Windows.OfType<SerialConnectionWindow>())
                serialConnection.Close();
            foreach (NameChangeWindow nameChanger in Application.Current.Windows.OfType<NameChangeWindow>())
                nameChanger.Close();

            // Polling must stop before the port is closed, so no callback tries to use the closed
            // port.
            StopUpdater();
            MainWindow_DisconnectFromDevice();
            MainWindow_HandleDeviceIsConnected();
            // PicoBlu waits for the user's manual bootloader step, so the update starts from the
            // popup's Continue action instead of right here.
            if (this.DEVICETYPE == DeviceTypeEnum.PicoBlu)
            {
                if (AlertPopUpSubWindow == null || !AlertPopUpSubWindow.IsLoaded)
                {
                    AlertPopUpSubWindow = new AlertPopUpWindow();
                    AlertPopUpSubWindow.ShowInTaskbar = false;
                    // performAction runs the update after the user confirms; performCloseWindow
                    // reconnects the normal session if the popup is closed instead.
                    AlertPopUpSubWindow.performAction = MainWindow_PerformFirmwareUpdate_PicoBlu;
                    AlertPopUpSubWindow.performCloseWindow = MainWindow_Connect_COMS;
                    AlertPopUpSubWindow.Owner = Application.Current.MainWindow;
                    AlertPopUpSubWindow.TitleText = "Information";
                    AlertPopUpSubWindow.ConfirmationText = "Continue";
                    AlertPopUpSubWindow.PromptText = "The device needs to be placed in bootloader mode to update the firmware. This can be done using the following steps below:\n" +
                                                     "1. Turn the mains power switch on the front panel to off\n" +
                                                     "2. Unplug the USB-C cable from the device\n" +
                                                     "3. Hold down the Bluetooth pairing button while re-inserting the " +
                                                     "   USB-C cable back into the device and then release the pairing button\n" +
                                                     "4. Turn the mains power switch on the front panel to on\n" +
                                                     "Please press continue once the above procedure has been followed";
                    AlertPopUpSubWindow.UpdateFormValues();
                    AlertPopUpSubWindow.Show();
                }
                else
                {
                    AlertPopUpSubWindow.Activate();
                }
            }
            else if (this.DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel)
            {
                // The wall panels and Trueblu start their update without any manual bootloader
                // step.
                MainWindow_PerformFirmwareUpdate_WPBT();
            }
            else if(this.DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel_EU)
            {
                MainWindow_PerformFirmwareUpdate_WPBT_EU();
            }
            else if (this.DEVICETYPE == DeviceTypeEnum.Trueblu)
            {
                MainWindow_PerformFirmwareUpdate_Trueblu();
            }
        }

        /// <summary>
        /// Reconnects, updates and reconnects again. Nothing happens if the first connection fails;
        /// the failure message has already been shown by MainWindow_Connect_To_Device.
        /// </summary>
        private void MainWindow_PerformFirmwareUpdate_PicoBlu()
        {
            MainWindow_DeviceIsConnectedFlag = MainWindow_Connect_To_Device();
            MainWindow_HandleDeviceIsConnected();

            if (MainWindow_DeviceIsConnectedFlag == true)
            {
                // The popup is hidden, not closed, before the update dialogs open.
                AlertPopUpSubWindow.Hide();
                UpdateFirmware();
                // A full reconnect afterwards reads the device type and versions again and
                // restarts polling, whatever the update's result.
                MainWindow_Connect_COMS();
            }
        }

        /// <summary>
        /// Same sequence as the PicoBlu path, without the popup.
        /// </summary>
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

        /// <summary>
        /// Same sequence as the wall-panel path.
        /// </summary>
        private void MainWindow_PerformFirmwareUpdate_WPBT_EU()
        {
            MainWindow_DeviceIsConnectedFlag = MainWindow_Connect_To_Device();
            MainWindow_HandleDeviceIsConnected();

            if (MainWindow_DeviceIsConnectedFlag == true)
            {
                UpdateFirmware();
                MainWindow_Connect_COMS();
            }
        }

        /// <summary>
        /// Same sequence as the wall-panel path.
        /// </summary>
        private void MainWindow_PerformFirmwareUpdate_Trueblu()
        {
            MainWindow_DeviceIsConnectedFlag = MainWindow_Connect_To_Device();
            MainWindow_HandleDeviceIsConnected();

            if (MainWindow_DeviceIsConnectedFlag == true)
            {
                UpdateFirmware();
                MainWindow_Connect_COMS();
            }
        }

        /// <summary>
        /// Exports the current settings as bt.cfg into a folder the user chooses. If a file of that
        /// name is already there, the user must confirm overwriting it; then the file is generated
        /// and the folder opened in Explorer. The file name is fixed, so an export always replaces
        /// that folder's bt.cfg after confirmation.
        /// </summary>
        private void MainWindow_ExportBluetoothConfig()
        {
            System.Windows.Forms.FolderBrowserDialog newFolder = new System.Windows.Forms.FolderBrowserDialog();

            try
            {
                // Show dialog box and save settings button was clicked.
                newFolder.Description = "Select the folder to save the configuration to:";
                newFolder.ShowNewFolderButton = true;
                System.Windows.Forms.DialogResult result = newFolder.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // The name is fixed at "bt.cfg", the same name SendConfigToDevice uses for
                    // upload.
                    string bt_filename = "bt.cfg";
                    string folderPath = newFolder.SelectedPath + @"\";
                    string newFile = folderPath + bt_filename;
                    bool fileExistsTest = false;
                    // The existence test compares full paths from GetFiles with the built path as
                    // exact strings.
                    string[] allFiles = System.IO.Directory.GetFiles(newFolder.SelectedPath);

                    foreach (string file in allFiles)
                    {
                        if (file == newFile)
                        {
                            fileExistsTest = true;
                            break;
                        }
                    }

                    if (fileExistsTest == true)
                    {
                        if (System.Windows.MessageBox.Show("There is an existing configuration file in the folder. \nPlease choose another folder OR click OK to overwrite. \nFile name is \"bt.cfg\"", "Error", MessageBoxButton.OKCancel, MessageBoxImage.Hand) != MessageBoxResult.OK)
                        {
                            return;
                        }
                    }


                    // The generator validates and writes. An empty result means it refused or
                    // failed and has already shown why.
                    if (MainWindow_GenerateConfigFile(newFile) == "")
                    {
                        return;
                    }

                    System.Windows.MessageBox.Show("File successfully exported", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Process.Start("explorer.exe", folderPath);
                }
            } catch (Exception e)
            {
                System.Windows.MessageBox.Show("Could not export config. Error: " + e.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }

        }

        /// <summary>
        /// Save-dialog export: the user picks the path and name, then Explorer opens the containing
        /// folder.
        /// </summary>
        private void MainWindow_ExportBluetoothConfig_old()
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            try
            {
                dlg.Title = "Save configuration file";
                dlg.InitialDirectory = "";
                dlg.Filter = "cfg files (*.cfg)|*.cfg";
                dlg.FilterIndex = 1;
                dlg.CheckFileExists = false;
                dlg.CheckPathExists = true;
                dlg.FileName = "bt";
                Nullable<bool> result = dlg.ShowDialog();
                if (result == true)
                {
                    string filename = dlg.SafeFileName;
                    // An empty result means the generator refused or failed and has already shown
                    // why.
                    if (MainWindow_GenerateConfigFile(dlg.FileName) == "")
                    {
                        return;
                    }
                    System.Windows.MessageBox.Show("File successfully exported", "Success", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    // Cuts the file name off the full path to get the folder. Example:
                    // "C:\Cfg\bt.cfg" with SafeFileName "bt.cfg" finds it at index 7 and removes 6
                    // characters, leaving "C:\Cfg\".
                    string destination = dlg.FileName.Remove(dlg.FileName.IndexOf(filename), dlg.FileName.Length - dlg.FileName.IndexOf(filename));
                    Process.Start("explorer.exe", destination);
                }
            } catch (Exception e)
            {
                System.Windows.MessageBox.Show("Could not export config. Error: " + e.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Lets the user pick a .cfg file and loads it into the repository. Load errors are
        /// reported by MainWindow_LoadConfigFile itself; success gets a confirmation box. The
        /// controls are not updated here; the import buttons call MainWindowRedraw afterwards.
        /// </summary>
        private void MainWindow_ImportBluetoothConfig()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            try
            {
                dlg.Title = "Load configuration file";
                dlg.InitialDirectory = "";
                dlg.Filter = "cfg files (*.cfg)|*.cfg";
                dlg.FilterIndex = 1;
                Nullable<bool> result = dlg.ShowDialog();
                if (result == true)
                {
                    // A false result has already shown its own message.
                    if (MainWindow_LoadConfigFile(dlg.FileName) == true)
                    {
                        System.Windows.MessageBox.Show("File successfully imported", "Success", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    }
                }
            } catch (Exception e)
            {
                System.Windows.MessageBox.Show("Could not export config. Error: " + e.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// For wall panels and Trueblu this asks the device itself to restore its Bluetooth
        /// defaults, then disconnects and waits 5 s while it restarts. For the other types only the
        /// repository's Bluetooth and serial groups are reset and redrawn; the device keeps its
        /// settings until the configuration is sent.
        /// </summary>
        private void Button_RestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            // These types support "bt config default" on the device.
            if (DEVICETYPE == DeviceTypeEnum.Trueblu || DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel || DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel_EU) 
            {
                if (MainWindow_DeviceIsConnectedFlag == true)
                {
                    CMD_ComPort.DiscardInBuffer();
                    CMD_ComPort.DiscardOutBuffer();
                    CMD_ComPort.Write("bt config default" + "\r\n");
                    // ReadLine blocks up to the port's 2000 ms ReadTimeout waiting for the answer
                    // line; no answer in that time counts as a failure.
                    string reply = string.Empty;
                    try
                    {
                        reply = CMD_ComPort.ReadLine();
                    } catch (TimeoutException) { }
                    if (reply.Contains("SUCCESS") == true)
                    {
                        // Disconnecting before the wait means the restarting device is not polled;
                        // the user connects again afterwards.
                        MainWindow_Disconnect_COMS();
                        Helper_WaitForXSeconds(5, "Resetting device...");
                        System.Windows.MessageBox.Show("Bluetooth Configuration has been defaulted successfully.");
					}
                    else 
                        System.Windows.MessageBox.Show("Failed to default Bluetooth Configuration.");
                }
                else
                {
                    System.Windows.MessageBox.Show("Please connect to device to proceed.");
                }
            }
            else 
            { 
                                
                // "b" then "s" resets Bluetooth and serial settings but keeps the version fields.
                DefaultRepo("b");
                DefaultRepo("s");
                MainWindowRedraw();
                System.Windows.MessageBox.Show("Default configuration has been applied. \nEnsure the device configuration is applied by updating the device configuration.", "Information", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
        }

        // Update Thread Code
        private void StartUpdater()
        {
            // Only one Updater is created; a second call while one is running only clears
            // blockUpdate. Both events are subscribed before Start, so the first event is not
            // missed.
            if (statusUpdater == null)
            {
                statusUpdater = new Updater();

                if (statusUpdater != null)
                {
                    statusUpdater.performConnectionStatusUpdate += new EventHandler<DataEventArgs>(performConnectionStatusUpdate);
                    statusUpdater.performConfigUpdate += new EventHandler<DataEventArgs>(PerformConfigUpdate);
                    statusUpdater.Start();
                }
            }

            // Cleared even when an updater already exists, so StartUpdater also resumes callbacks
            // that were blocked.
            blockUpdate = false;
        }

        /// <summary>
        /// Stops and drops the updater and blocks callbacks. Callbacks already waiting on the
        /// dispatcher still check both the null reference and blockUpdate, so they do nothing.
        /// </summary>
        private void StopUpdater()
        {
            if (statusUpdater != null)
            {
                statusUpdater.Stop();
                statusUpdater = null;
            }

            // Set even when no updater existed, so later callbacks from any source are ignored.
            blockUpdate = true;
        }

        public void PerformLocalConfigUpdate(object s, DataEventArgs e)
        {
            if (blockUpdate)
                return;
        }

        /// <summary>
        /// Connection-status callback from the Updater. Dispatcher.Invoke runs the check on the UI
        /// thread, which owns the controls and message boxes the check can touch and which every
        /// other port user also runs on.
        /// </summary>
        public void performConnectionStatusUpdate(object s, DataEventArgs e)
        {
            if (blockUpdate)
                return;
            if (statusUpdater != null)
            {
                // Invoke waits until the check has finished, so the Updater does not queue another
                // check on top of a running one.
                this.Dispatcher.Invoke(() =>
                    {
                        PerformConnectionStatusChecker();
                    });
            }
        }

        /// <summary>
        /// Returns at once while callbacks are blocked.
        /// </summary>
        public void PerformStatusUpdate(object s, DataEventArgs e)
        {
            if (blockUpdate)
                return;
            if (statusUpdater != null)
            {
                this.Dispatcher.Invoke(() =>
                {
                });
            }
        }

        /// <summary>
        /// Configuration callback from the Updater, moved onto the UI thread the same way as the
        /// status callback.
        /// </summary>
        public void PerformConfigUpdate(object s, DataEventArgs e)
        {
            if (blockUpdate)
                return;
            if (statusUpdater != null)
            {
                this.Dispatcher.Invoke(() =>
                {
                    PerformConfigUIUpdate();
                });
            }
        }

        /// <summary>
        /// Returns at once while callbacks are blocked.
        /// </summary>
        public void PerformConfigUIUpdate()
        {
            if (blockUpdate)
                return;
        }

        /// <summary>
        /// One "ver" test per status tick. Success resets the debounce counter. Failures count up,
        /// and the seventh in a row (counter 6 &gt; 5) marks the device lost, tells the user and
        /// disconnects, which also stops the updater.
        /// </summary>
        public void PerformConnectionStatusChecker()
        {
            if (statusUpdater != null)
            {
                // TestDeviceConnection also sets OfflineModeFlag to false and counts bootloader
                // banners, so it can open the bootloader prompt from inside this poll.
                if (TestDeviceConnection() == true)
                {
                    MainWindow_DeviceIsConnectedFlag = true;
                    DeviceConnection_Counter = 0;
                }
                else
                {
                    // The counter is not reset by the disconnect itself, only by the next
                    // successful test.
                    if (DeviceConnection_Counter > DeviceConnection_DebounceCount)
                    {
                        MainWindow_DeviceIsConnectedFlag = false;
                        MessageBox.Show("Device connection lost, please check the device connection and try again", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        MainWindow_Disconnect_COMS();
                    }
                    else
                        DeviceConnection_Counter++;

                }
            }
        }

        /// <summary>
        /// Resets repository groups by tag: "a" resets all three, "b" only Bluetooth and "s" only
        /// serial. Any other tag changes nothing.
        /// </summary>
        public void DefaultRepo(string tag)
        {
            // Only "a" touches the version fields, so restoring defaults keeps the device's
            // identity on screen.
            if (tag == "a")
            {
                // Device Info
                ActiveRepo.device_version.app = "-";
                ActiveRepo.device_version.boot = "-";
                ActiveRepo.device_version.pcbrev = "-";
            }

            // These values are also what the controls show before any device or file has been
            // read.
            if (tag == "a" || tag == "b")
            {
                // Bluetooth settings
                ActiveRepo.bluetooth_config.BT_ENABLED = true;
                ActiveRepo.bluetooth_config.CONFIG_VERSION = "1.0.0";
                ActiveRepo.bluetooth_config.BT_NAME = "DRAVEVIK";
                ActiveRepo.bluetooth_config.PIN_ENABLED = true;
                ActiveRepo.bluetooth_config.PIN = "2626";
                ActiveRepo.bluetooth_config.PHONE_ENABLED = false;
                ActiveRepo.bluetooth_config.PAIRING_TIMEOUT_ENABLED = true;
                ActiveRepo.bluetooth_config.TIMEOUT_PERIOD = 60;
                ActiveRepo.bluetooth_config.PAIRING_MODE = "7";
                ActiveRepo.bluetooth_config.STEREO_ENABLED = true;
            }

            // The serial defaults match the fixed settings MainWindow_Connect_To_COM_Port uses.
            if (tag == "a" || tag == "s")
            {
                // Serial Communication Settings
                ActiveRepo.serialrs232_config.baudrate = 115200;
                ActiveRepo.serialrs232_config.databits = 8;
                ActiveRepo.serialrs232_config.stopbits = 1;
                ActiveRepo.serialrs232_config.parity = 0;
            }
        }

        /// <summary>
        /// Sends one plain command up to three times, waiting 100 ms after each write and reading
        /// whatever has arrived. Any non-empty text counts as the reply and goes to
        /// MainWindow_ProcessSerialReply, which ignores commands it does not know, such as the
        /// "xmodem set" commands. Returns true when text arrived, false when nothing did, the port
        /// is closed or an exception occurred.
        /// </summary>
        private bool ProcessCommand_serial(string serialCommand)
        {
            string reply = string.Empty;
            int counter = 0;

            try
            {
                LastOperationError = "";
                if (CMD_ComPort == null || CMD_ComPort.IsOpen == false)
                {
                    MainWindow_ComPortFailHandler();
                    return false;
                }

                // Three attempts of about 100 ms each, so a silent device costs about 300 ms.
                while (counter <= 2)
                {
                    CMD_ComPort.DiscardInBuffer();
                    CMD_ComPort.DiscardOutBuffer();
                    CMD_ComPort.Write(serialCommand + "\r\n");
                    Thread.Sleep(100);

                    reply = CMD_ComPort.ReadExisting();
                    // Only the first chunk is used; output that arrives after the 100 ms window
                    // stays in the buffer until the next command clears it.
                    if (reply.Length > 0)
                        break;
                    else
                        counter++;
                }

                // The reply content is never checked here; only its presence decides the result.
                if (reply.Length > 0)
                {
                    PrintToDeveloperWindow(serialCommand);
                    PrintToDeveloperWindow(reply);
                    MainWindow_ProcessSerialReply(serialCommand, reply);
                    return true;
                }
            } catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Sends "get section group param [sub] [ssub]", checks that the reply echoes the same
        /// words, and passes the reply's last word to the handler's valueHandler. It also passes
        /// zero-based numbers taken from the first digit runs of section, group and param. A last
        /// word containing "error:" is stored in LastOperationError instead. Returns the handler's
        /// result, or false on any mismatch or exception.
        /// </summary>
        private bool ProcessCommand_get(CommandHandler cmdHandler)
        {
            bool ret = false;
            int xCoord = 0;
            int yCoord1 = 0;
            int yCoord2 = 0;
            int zCoord = 0;

            try
            {
                LastOperationError = "";

                if (CMD_ComPort == null || CMD_ComPort.IsOpen == false)
                {
                    MainWindow_ComPortFailHandler();
                    return false;
                }

                // sub and ssub are appended only when they are set, so the command has 3 to 5
                // words after "get".
                String cmd = "get " + cmdHandler.section + " " + cmdHandler.group + " " + cmdHandler.param;
                if (cmdHandler.sub != null && cmdHandler.sub != string.Empty)
                    cmd += " " + cmdHandler.sub;
                if (cmdHandler.ssub != null && cmdHandler.ssub != string.Empty)
                    cmd += " " + cmdHandler.ssub;

                String reply = MainWindow_SendCommand(cmd);
                Console.WriteLine("SEND :" + cmd);
                Console.WriteLine("REPLY:" + reply + "\n");

                if (reply.Length > 0)
                {
                    // Status and amp polls are kept out of the developer window so that it is not
                    // flooded.
                    if (cmdHandler.param != "status" && cmdHandler.param != "amp" && cmdHandler.sub != "status")
                    {
                        PrintToDeveloperWindow(cmd);
                        PrintToDeveloperWindow(reply);
                    }

                    /* FORMAT */
                    /* reply <section> <group> <param> [<sub>] [<ssub>] <value> */

                    string[] parts = reply.Split(new Char[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    // A reply needs at least five words: "reply", the three echoed names and a
                    // value.
                    if (parts.Count() >= 5 && parts[0] == "reply" && parts[1] == cmdHandler.section && parts[2] == cmdHandler.group && parts[3] == cmdHandler.param)
                    {
                        // With a sub, the reply must also echo it and so needs at least six words;
                        // with a ssub as well, at least seven.
                        if (cmdHandler.sub == null || (parts.Count() >= 6 && parts[4] == cmdHandler.sub))
                        {
                            if (cmdHandler.ssub == null || (parts.Count() >= 7 && parts[5] == cmdHandler.ssub))
                            {
                                // The value is always the last word, however many words come
                                // before it.
                                int valueIndex = parts.Count() - 1;
                                // Each coordinate is the first run of digits minus 1; a name with
                                // no digits leaves 0. Example: section "ch2" gives 1, param
                                // "gain1" gives 0.
                                Regex regex = new Regex(@"\d+");
                                Match match = regex.Match(cmdHandler.section);

                                if (match.Success)
                                {
                                    xCoord = int.Parse(match.Value) - 1;
                                }

                                match = regex.Match(cmdHandler.group);
                                if (match.Success)
                                {
                                    yCoord1 = int.Parse(match.Value) - 1;
                                    // The second group number is searched from one character after
                                    // the start of the first digit run. Example: group "out3b4"
                                    // gives yCoord1 = 2 from "3" and yCoord2 = 3 from "b4".
                                    String tempGroup = cmdHandler.group.Substring(match.Index + 1);
                                    match = regex.Match(tempGroup);
                                    if (match.Success)
                                    {
                                        yCoord2 = int.Parse(match.Value) - 1;
                                    }
                                }

                                match = regex.Match(cmdHandler.param);
                                if (match.Success)
                                {
                                    zCoord = int.Parse(match.Value) - 1;
                                }

                                // Only a value free of "error:" reaches the handler.
                                if (parts[valueIndex] != null)
                                {
                                    if (parts[valueIndex].Contains("error:") == false)
                                    {
                                        ret = cmdHandler.valueHandler(xCoord, yCoord1, yCoord2, zCoord, parts[valueIndex]);
                                    }
                                    else
                                        LastOperationError = parts[valueIndex];
                                }
                            }
                        }
                    }
                }
            } catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Sends "set ... value", checks the echoed words as in ProcessCommand_get, and returns
        /// true only when the device echoes exactly the value that was sent. Example: sending "12"
        /// and getting back "reply s g p 12" succeeds, while "12.0" fails. An error word goes into
        /// LastOperationError.
        /// </summary>
        private bool ProcessCommand_set(CommandHandler cmdHandler)
        {
            bool ret = false;

            LastOperationError = "";

            if (CMD_ComPort == null || CMD_ComPort.IsOpen == false)
            {
                MainWindow_ComPortFailHandler();
                return false;
            }

            String cmd = "set " + cmdHandler.section + " " + cmdHandler.group + " " + cmdHandler.param;
            if (cmdHandler.sub != null && cmdHandler.sub != string.Empty)
                cmd += " " + cmdHandler.sub;
            if (cmdHandler.ssub != null && cmdHandler.ssub != string.Empty)
                cmd += " " + cmdHandler.ssub;

            // The value is always the last word, which the echo check below relies on.
            cmd += " " + cmdHandler.value;
            String reply = MainWindow_SendCommand(cmd);

            if (reply.Length > 0)
            {
                if (cmdHandler.param != "status")
                {
                    PrintToDeveloperWindow(cmd);
                    PrintToDeveloperWindow(reply);
                }

                string[] parts = reply.Split(new Char[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // The same word-count and echo rules as the get path.
                if (parts.Count() >= 5 && parts[0] == "reply" && parts[1] == cmdHandler.section && parts[2] == cmdHandler.group && parts[3] == cmdHandler.param)
                {
                    if (cmdHandler.sub == null || (parts.Count() >= 6 && parts[4] == cmdHandler.sub))
                    {
                        if (cmdHandler.ssub == null || (parts.Count() >= 7 && parts[5] == cmdHandler.ssub))
                        {
                            int valueIndex = parts.Count() - 1;

                            if (parts[valueIndex] != null)
                            {
                                if (parts[valueIndex].Contains("error:") == false)
                                {
                                    // A string compare with no numeric parsing, so the device must
                                    // echo the value in the same form.
                                    if (parts[valueIndex] == cmdHandler.value)
                                        ret = true;
                                }
                                else
                                    LastOperationError = parts[valueIndex];
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// valueHandler target that stores the reply's value as the serial number without changes;
        /// the coordinates are unused.
        /// </summary>
        private bool RepoSet_device_version_serial(int sectionX, int groupX, int groupY, int paramX, String value)
        {
            ActiveRepo.device_version.serial = value;
            return true;
        }

        public string RepoGet_device_version_serial()
        {
            return ActiveRepo.device_version.serial;
        }
        /// <summary>
        /// valueHandler target that stores nothing and returns false, so a get that uses it reports
        /// false.
        /// </summary>
        private bool RepoSet_device_version_pcbrev(int sectionX, int groupX, int groupY, int paramX, String value)
        {
            return false;
        }

        public string RepoGet_device_version_pcbrev()
        {
            return ActiveRepo.device_version.pcbrev;
        }

        /// <summary>
        /// valueHandler target for the application version. Commas become dots, so "1,4,2" is
        /// stored as "1.4.2", matching the dotted form the serial readback produces.
        /// </summary>
        private bool RepoSet_device_version_app(int sectionX, int groupX, int groupY, int paramX, String value)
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

        private bool RepoSet_device_version_boot(int sectionX, int groupX, int groupY, int paramX, String value)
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

        private bool RepoSet_device_version_dsp(int sectionX, int groupX, int groupY, int paramX, String value)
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

        private bool RepoSet_device_version_json(int sectionX, int groupX, int groupY, int paramX, String value)
        {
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

        /// <summary>
        /// Gives the device description written into the config file header. Unknown gives an empty
        /// string.
        /// </summary>
        public string MainWindow_GetDeviceTypeString()
        {
            string deviceTypeString = "";
            switch (DEVICETYPE)
            {
                case DeviceTypeEnum.PicoBlu:
                    deviceTypeString = "PICOBLUv2 Mixer Amplifier";
                    break;
                case DeviceTypeEnum.BluetoothWallpanel:
                    deviceTypeString = "Bluetooth Wall Panel";
                    break;
                case DeviceTypeEnum.BluetoothWallpanel_EU:
                    deviceTypeString = "Bluetooth Wall Panel EU";
                    break;
                case DeviceTypeEnum.Trueblu:
                    deviceTypeString = "TRUEBLU";
                    break;
                case DeviceTypeEnum.HS_Mixer:
                    deviceTypeString = "Hurricane Series v2 Mixer Amplifier";
                    break;
                default:
                    break;
            }

            return deviceTypeString;
        }


        private void HorizontalToggleSwitch_rearPanelSwitchMode_Click(object sender, RoutedEventArgs e)
        {
            var isChecked = ((ToggleSwitch.HorizontalToggleSwitch)sender).IsChecked;

        }

        private void ComboBox_comport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Runs only while handlers are attached, so programmatic selection in MainWindowRedraw
        /// does not come back here. The combo items are ints, so SelectedItem unboxes straight into
        /// the setting.
        /// </summary>
        private void ComboBox_serial_baudrate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            ActiveRepo.serialrs232_config.baudrate = (int)comboBox.SelectedItem;
        }

        private void ComboBox_serial_databits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            ActiveRepo.serialrs232_config.databits = (int)comboBox.SelectedItem;
        }

        private void ComboBox_serial_stopbits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            ActiveRepo.serialrs232_config.stopbits = (int)comboBox.SelectedItem;
        }

        /// <summary>
        /// Stores the index, not the text, matching the order of parity_array.
        /// </summary>
        private void ComboBox_serial_parity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            ActiveRepo.serialrs232_config.parity = comboBox.SelectedIndex;
        }

        /// <summary>
        /// Ends the session and returns to the selector window created in MainWindow_Loaded, hiding
        /// the main window rather than closing it.
        /// </summary>
        private void Button_DeviceSelector_Click(object sender, RoutedEventArgs e)
        {
            MainWindow_Disconnect_COMS();
            System.Windows.Application.Current.MainWindow.Hide();
            DeviceTypeSelectorSubWindow.Show();
            DeviceTypeSelectorSubWindow.Activate();
        }

        private void Button_DiscoverCOMS_Click(object sender, RoutedEventArgs e)
        {
            MainWindow_Populate_comboBox_comport();
        }

        /// <summary>
        /// The upload reconnects and redraws on its own success path. MainWindow_Connect_COMS then
        /// opens a fresh session in every case and reads the device type again.
        /// </summary>
        private void Button_SendConfiguration_Click(object sender, RoutedEventArgs e)
        {
            SendConfigToDevice();
            MainWindow_Connect_COMS();
        }

        /// <summary>
        /// Does nothing unless a device is connected. On success the new values go from the
        /// repository into the controls.
        /// </summary>
        private void Button_RetrieveConfiguration_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow_DeviceIsConnectedFlag == true)
            {
                if (MainWindow_ReadBackBluetoothConfig() == true)
                {
                    MainWindowRedraw();
                    MessageBox.Show("Successfully retrieve configuration from device", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                    MessageBox.Show("Failed to retrieve configuration from device due to communication failure.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Exports for every device type that shows this button, not only PicoBlu.
        /// </summary>
        private void Button_PicoBlu_SaveConfig_Click(object sender, RoutedEventArgs e)
        {
            MainWindow_ExportBluetoothConfig();
        }

        /// <summary>
        /// The redraw runs even when the import was cancelled; it then shows the repository's
        /// current values again.
        /// </summary>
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

        /// <summary>
        /// HS_Mixer devices are configured from an SD card, so saving first shows instructions; the
        /// popup's action runs the folder export.
        /// </summary>
        private void Button_HSMixer_SaveConfig_Click(object sender, RoutedEventArgs e)
        {
            if (AlertPopUpSubWindow == null || !AlertPopUpSubWindow.IsLoaded)
            {
                AlertPopUpSubWindow = new AlertPopUpWindow();
                AlertPopUpSubWindow.ShowInTaskbar = false;
                AlertPopUpSubWindow.performAction = MainWindow_ExportBluetoothConfig;
                AlertPopUpSubWindow.Owner = Application.Current.MainWindow;
                AlertPopUpSubWindow.TitleText = "Information";
                AlertPopUpSubWindow.ConfirmationText = "Understood";
                AlertPopUpSubWindow.PromptText = "To program the device with this configuration, please: \n" +
                                                 " 1. Save the configuration file to the root of an SD Card. \n" +
                                                 " 2. Insert the SD card into the HS product and perform power cycle.";
                AlertPopUpSubWindow.UpdateFormValues();
                AlertPopUpSubWindow.Show();
            }
            else
            {
                AlertPopUpSubWindow.Activate();
            }
        }





        /// <summary>
        /// Turns the connection flag into control states. Connected disables port selection and
        /// Connect and enables Disconnect, Send, Retrieve and Update Firmware. About is hidden
        /// first and shown again only for device types that have version information.
        /// </summary>
        private void MainWindow_HandleDeviceIsConnected()
        {
            if (MainWindow_DeviceIsConnectedFlag == true)
            {
                this.MainWindow_DeviceIsConnectedFlag = true;
                button_Connect_Serial.IsEnabled = false;
                button_Disconnect_Serial.IsEnabled = true;
                button_SendConfiguration.IsEnabled = true;
                button_RetrieveConfiguration.IsEnabled = true;
                comboBox_comport.IsEnabled = false;
                button_Discover_Serial.IsEnabled = false;
                button_UpdateFirmware.IsEnabled = true;
                // About starts hidden so that HS_Mixer and Unknown never show it while connected.
                button_About.Visibility = Visibility.Hidden;

                /* Some device types don't have about portion */
                if (this.DEVICETYPE == DeviceTypeEnum.PicoBlu)
                {
                    button_About.Visibility = Visibility.Visible;
                }
                else if (this.DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel)
                {
                    button_About.Visibility = Visibility.Visible;
                }
                else if (this.DEVICETYPE == DeviceTypeEnum.BluetoothWallpanel_EU)
                {
                    button_About.Visibility = Visibility.Visible;
                }
                else if (this.DEVICETYPE == DeviceTypeEnum.Trueblu)
                {
                    button_About.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // The disconnected layout also disables Update Firmware and hides About.
                this.MainWindow_DeviceIsConnectedFlag = false;
                button_Connect_Serial.IsEnabled = true;
                button_Disconnect_Serial.IsEnabled = false;
                button_SendConfiguration.IsEnabled = false;
                button_RetrieveConfiguration.IsEnabled = false;
                comboBox_comport.IsEnabled = true;
                button_Discover_Serial.IsEnabled = true;
                button_UpdateFirmware.IsEnabled = false;
                button_About.Visibility = Visibility.Hidden;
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

        /// <summary>
        /// Full connect sequence: open and test the port, update the controls, read the device type
        /// and versions, and reject Unknown devices. Clearing the bootloader-shown flag lets a new
        /// session show the bootloader prompt again.
        /// </summary>
        private void MainWindow_Connect_COMS()
        {
            MainWindow_DeviceIsConnectedFlag = MainWindow_Connect_To_Device();
            MainWindow_HandleDeviceIsConnected();
            deviceIsInBootloaderMode_errorHasBeenDisplayed = false;

            if (MainWindow_DeviceIsConnectedFlag == true)
            {
                // Setting Unknown first means a missing or unrecognised "dev" reply leaves the
                // device rejected instead of keeping the previous device's type.
                DEVICETYPE = DeviceTypeEnum.Unknown;
                MainWindow_ReadBackDeviceConfig();
                // The label shows the name held in the repository; this sequence does not read the
                // Bluetooth name from the device.
                label_connectedDeviceserialNumber.Content = ActiveRepo.bluetooth_config.BT_NAME;

                // Check if this device is supported by this software

                if (DEVICETYPE == DeviceTypeEnum.Unknown)
                {
                    // Rejecting disconnects fully, including the updater and the controls, before
                    // the message appears.
                    MainWindow_Disconnect_COMS();
                    /* Some device types don't have about portion */
                    button_About.Visibility = Visibility.Hidden;
                    MessageBox.Show("The device selected is not supported.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {

                    // Run again now that DEVICETYPE is known, so About appears for supported
                    // types.
                    MainWindow_HandleDeviceIsConnected();
                    MainWindow_UpdateUIElementVisibility();
                    MainWindowRedraw();
                    // Polling starts last, once the controls and the repository match the
                    // connected device.
                    StartUpdater();
                }
            }
        }



        /// <summary>
        /// Ends a session: resets the connection controls, stops polling and closes the port. The
        /// updater is stopped before the port closes so that no poll runs against a closing port.
        /// </summary>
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
            // Stopping the updater also sets blockUpdate, which turns away any callbacks still
            // queued.
            StopUpdater();
            MainWindow_DisconnectFromDevice();
            MainWindow_HandleDeviceIsConnected();
        }

        /// <summary>
        /// Bluetooth Settings Event Handling
        /// </summary>
        private void HorizontalToggleSwitch_bluetoothEnable_Clicked(object sender, RoutedEventArgs e)
        {
            // Stores the new state and greys out the Bluetooth settings group. The enable toggle
            // sits outside that group in the layout, so it stays usable while the group is
            // disabled.
            ToggleSwitch.HorizontalToggleSwitch senderToggle = sender as ToggleSwitch.HorizontalToggleSwitch;
            ActiveRepo.bluetooth_config.BT_ENABLED = senderToggle.IsChecked;
            if (ActiveRepo.bluetooth_config.BT_ENABLED == true)
                groupBox_bluetoothSettings.IsEnabled = true;
            else
                groupBox_bluetoothSettings.IsEnabled = false;
        }

        /// <summary>
        /// Rejects names that start with a reserved device prefix by clearing the box. Otherwise it
        /// removes Unicode control and other \p{C} characters, commas and double quotes, and stores
        /// the cleaned name. Removing quotes keeps the BT_NAME="..." line parseable, because the
        /// parser takes everything between the first quote and the last character. The prefix check
        /// is case-sensitive.
        /// </summary>
        private void TextBox_bluetoothName_TextChanged(object sender, RoutedEventArgs e)
        {
            TextBox nameTextbox = sender as TextBox;
            // An empty name caused by this rejection is later refused by
            // MainWindow_WriteUIValueToRepository.
            if(nameTextbox.Text.StartsWith("WPBT-") == true || nameTextbox.Text.StartsWith("TRUEBLU-") || nameTextbox.Text.StartsWith("PICOBLU-") || nameTextbox.Text.StartsWith("PICOBLUV2-"))
            {
                MessageBox.Show("This name prefix is reserved for the system.\nPlease use another pre-fix.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                // Changing Text inside TextChanged raises the event again; with the text now
                // empty, the second pass takes the cleanup branch and finds nothing to remove.
                nameTextbox.Text = "";
                ActiveRepo.bluetooth_config.BT_NAME = nameTextbox.Text;
            }
            else 
            {
                /* remove invalid characters e.g. "UNKNOWN UNICODE" and replace with empty string */
                int caretPosition = nameTextbox.SelectionStart;
                // \p{C} covers control, format, private-use, surrogate and unassigned code points,
                // so pasted invisible characters do not reach the device name.
                nameTextbox.Text = System.Text.RegularExpressions.Regex.Replace(nameTextbox.Text, @"\p{C}+", string.Empty);
                // Commas are removed as well as quotes.
                nameTextbox.Text = nameTextbox.Text.Replace(",", string.Empty);
                nameTextbox.Text = nameTextbox.Text.Replace("\"", string.Empty);
                // The caret goes back to its old index so that typing in the middle of the name
                // does not jump to the start after the text is replaced.
                nameTextbox.SelectionStart = caretPosition;

                ActiveRepo.bluetooth_config.BT_NAME = nameTextbox.Text;
            }
        }

        /// <summary>
        /// Stores the toggle and refreshes enabling, which also enables or disables the
        /// pairing-history radios.
        /// </summary>
        private void HorizontalToggleSwitch_requirePIN_Clicked(object sender, RoutedEventArgs e)
        {
            ToggleSwitch.HorizontalToggleSwitch senderToggle = sender as ToggleSwitch.HorizontalToggleSwitch;
            ActiveRepo.bluetooth_config.PIN_ENABLED = senderToggle.IsChecked;
            /* Update UI */
            MainWindow_UpdateUIElementVisibility();
        }

        /// <summary>
        /// Keeps only digit characters in the PIN box and stores the result. The box is rewritten
        /// with the filtered text, which raises TextChanged again; the second pass finds nothing to
        /// remove.
        /// </summary>
        private void TextBox_bluetoothPIN_ValueChanged(object sender, RoutedEventArgs e)
        {
            TextBox pinTextbox = sender as TextBox;
            string bluetoothPIN = pinTextbox.Text;
            /* Remove non-number characters */
            int counter;
            int intValue = 0;
            // Each character is tested by parsing it alone as an integer, so only digits pass.
            for (counter = 0; counter < bluetoothPIN.Length; counter++)
            {
                if (!Int32.TryParse(bluetoothPIN[counter].ToString(), out intValue))
                {
                    bluetoothPIN = bluetoothPIN.Remove(counter, 1);
                    // Stepping back after a removal re-checks the character that moved into this
                    // position. Example: "12a4" removes 'a' at index 2, counter returns to 1, then
                    // the loop moves to 2 and checks '4'.
                    counter--;
                }
            }

            // The repository receives the filtered PIN even when it is shorter than 4 digits; the
            // length rule is checked only when the configuration is saved or sent.
            ActiveRepo.bluetooth_config.PIN = bluetoothPIN;
            pinTextbox.Text = bluetoothPIN;
        }

        private void HorizontalToggleSwitch_supportPhoneCalling_Clicked(object sender, RoutedEventArgs e)
        {
            ToggleSwitch.HorizontalToggleSwitch senderToggle = sender as ToggleSwitch.HorizontalToggleSwitch;
            ActiveRepo.bluetooth_config.PHONE_ENABLED = senderToggle.IsChecked;
        }

        private void HorizontalToggleSwitch_audiooutputMode_Clicked(object sender, RoutedEventArgs e)
        {
            ToggleSwitch.HorizontalToggleSwitch senderToggle = sender as ToggleSwitch.HorizontalToggleSwitch;
            ActiveRepo.bluetooth_config.STEREO_ENABLED = senderToggle.IsChecked;
        }

        private void HorizontalToggleSwitch_pairingMode_Clicked(object sender, RoutedEventArgs e)
        {
            ToggleSwitch.HorizontalToggleSwitch senderToggle = sender as ToggleSwitch.HorizontalToggleSwitch;
            ActiveRepo.bluetooth_config.PAIRING_TIMEOUT_ENABLED = senderToggle.IsChecked;
            MainWindow_UpdateUIElementVisibility();
        }

        /// <summary>
        /// The cast truncates the fractional part, as in MainWindow_WriteUIValueToRepository.
        /// </summary>
        private void UpDown_timeoutPeriod_ValueChanged(object sender, RoutedEventArgs e)
        {
            Xceed.Wpf.Toolkit.DoubleUpDown doubleUpDown = sender as Xceed.Wpf.Toolkit.DoubleUpDown;
            ActiveRepo.bluetooth_config.TIMEOUT_PERIOD = (int)doubleUpDown.Value;
        }

        /// <summary>
        /// Maps the radio button's Tag to a PAIRING_MODE code. Unchecked also routes here, so the
        /// handler runs for the button being cleared as well as for the one being chosen.
        /// </summary>
        private void RadioButton_pairingHistory_Clicked(object sender, RoutedEventArgs e)
        {
            // The XAML tags are the keys here; renaming a Tag in the layout requires the same
            // change in this switch.
            string tag = ((RadioButton)sender).Tag.ToString();
            switch (tag)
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
                    System.Windows.MessageBox.Show("Radio Button Pairing History Unknown", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    break;
            }
        }

        /// <summary>
        /// Sends "bt config default" on an open port and reports the answer line. ReadLine blocks
        /// for up to the 2000 ms read timeout; no answer in that time counts as a failure.
        /// </summary>
        private void Button_FactoryDefaultBluetoothConfig_Click(object sender, RoutedEventArgs e)
        {
            if (CMD_ComPort.IsOpen == true)
            {
                CMD_ComPort.Write("bt config default\r\n");
                string reply = string.Empty;
                try
                {
                    reply = CMD_ComPort.ReadLine();
                } catch (TimeoutException) { }
                if (reply.Contains("SUCCESS") == true)
                    System.Windows.MessageBox.Show("Bluetooth Configuration has been defaulted.");
                else
                    System.Windows.MessageBox.Show("Failed to default Bluetooth Configuration.");
            }
        }

        /// <summary>
        /// Waits a number of whole seconds while keeping the UI responsive, with a progress window
        /// that advances once per second. Example: seconds = 4 shows 25, 50, 75 and 100 percent.
        /// Each second is a loop that pumps the dispatcher and sleeps 100 ms until one second has
        /// passed since the last mark.
        /// </summary>
        public bool Helper_WaitForXSeconds(int seconds, string caption)
        {
            bool oneSecondTimerEnded = false;
            DateTime compareTime = DateTime.Now;
            ProgressStart(caption);
            // counter is a double so the percentage division below is not integer division.
            for(double counter = 0; counter < seconds; counter++)
            {
                // (counter + 1) / seconds means the bar reaches 100 % as the last second starts,
                // not when it ends.
                int percent = (int)(((counter + 1) / seconds) * 100);
                ((MainWindow)System.Windows.Application.Current.MainWindow).ProgressUpdate(percent);

                compareTime = DateTime.Now;
                oneSecondTimerEnded = false;
                // The UI is pumped about every 100 ms, so the progress window repaints during the
                // wait.
                while (oneSecondTimerEnded == false)
                {
                    if ((DateTime.Now - compareTime).Seconds >= 1)
                    {
                        compareTime = DateTime.Now;
                        oneSecondTimerEnded = true;
                        Console.WriteLine("Wait one second elapsed..");
                    }
                    // Without this pump, the Thread.Sleep calls on the UI thread would freeze
                    // every window, including the progress bar.
                    Helper_UI_AllowUIToUpdate();
                    Thread.Sleep(100);
                }

            }
            ProgressStop();
            return true;
        }


        /// <summary>
        /// Lets pending dispatcher work run on the calling thread so that windows can repaint while
        /// a long loop keeps the UI thread busy. It queues an Input-priority callback that ends a
        /// nested frame and pushes that frame, then makes one empty synchronous Input-priority call
        /// on the application dispatcher.
        /// </summary>
        public void Helper_UI_AllowUIToUpdate()
        {
            DispatcherFrame frame = new DispatcherFrame();
            // The callback also sleeps 20 ms on the UI thread, which adds to each pump.
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Input, new DispatcherOperationCallback(delegate (object parameter)
            {
                frame.Continue = false;
                Thread.Sleep(20); // Stop all processes and allow UI to update
                return null;
            }), null);
            // PushFrame handles queued dispatcher work until the frame's Continue flag is false.
            Dispatcher.PushFrame(frame);
            // An empty synchronous call at Input priority; it returns only once the dispatcher has
            // reached that priority.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Input, new Action(delegate { }));
        }

        /// <summary>
        /// Busy-waits for the given number of milliseconds while pumping the UI. An indefinite
        /// progress window is shown only for waits of at least 1000 ms with the flag set; a 500 ms
        /// wait never shows one.
        /// </summary>
        public bool Helper_WaitForXMilliSeconds(int milliseconds, bool showWaitDialogBoxFlag = true, string title = "Processing...")
        {
            Stopwatch stopWatch = Stopwatch.StartNew();

            // The same condition decides both opening and closing, so a window opened here is
            // always closed here.
            if (milliseconds >= 1000)
            {
                if (showWaitDialogBoxFlag == true)
                {
                    ProgressIndefiniteStart(title);
                }
            }

            // Runs until the stopwatch passes the limit; each pass pumps the dispatcher, so the
            // loop keeps the UI responsive.
            while (stopWatch.ElapsedMilliseconds <= milliseconds)
            {
                Helper_UI_AllowUIToUpdate();
            }

            if (milliseconds >= 1000)
            {
                if (showWaitDialogBoxFlag == true)
                {
                    ProgressIndefiniteStop();
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the splash on its own STA thread with its own dispatcher, so it keeps painting
        /// while the main thread builds the window and sleeps in MainWindow_Loaded.
        /// </summary>
        public void SplashStart()
        {
            SplashScreenThread = new Thread(this.SplashOpen);
            SplashScreenThread.SetApartmentState(ApartmentState.STA);
            // A foreground thread keeps the process alive until its dispatcher shuts down, which
            // happens when the splash window closes.
            SplashScreenThread.IsBackground = false;
            SplashScreenThread.Start();
        }

        /// <summary>
        /// Runs on the splash thread: creates and shows the window, arranges for the thread's
        /// dispatcher to shut down when it closes, then runs that dispatcher's message loop.
        /// </summary>
        public void SplashOpen()
        {
            Splash = new SplashScreen();
            Splash.ShowInTaskbar = false;
            Splash.Show();
            // Shutting down the dispatcher ends Dispatcher.Run below, which lets the splash thread
            // finish.
            Splash.Closed += ((sender, e) => Splash.Dispatcher.InvokeShutdown());
            // Blocks the splash thread until InvokeShutdown is called from the Closed handler.
            System.Windows.Threading.Dispatcher.Run();
        }

        /// <summary>
        /// Closes the splash from any thread. Any exception is swallowed, so a failed close never
        /// stops start-up.
        /// </summary>
        public void SplashStop()
        {
            try
            {
                // The splash window belongs to the splash thread, so a caller on another thread
                // must close it through that thread's dispatcher.
                if (Splash.Dispatcher.CheckAccess())
                {
                    // The calling thread owns the dispatcher, and hence the window, close the window directly
                    Splash.Close();
                }
                else
                {
                    // Inter-thread call - Do no set window to null
                    Splash.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(Splash.Close));
                }
            }
            catch
            {
            }
        }

        // Progress window
        public void ProgressStart(string title)
        {
            try
            {
                // Any earlier progress window is closed first, so at most one determinate progress
                // window exists at a time.
                ProgressStop();
                ProgressBarWindow = new ProgressWindow();
                ProgressBarWindow.Owner = System.Windows.Application.Current.MainWindow;
                ProgressBarWindow.ProgressWindow_SetTitle(title);
                ProgressBarWindow.ShowInTaskbar = false;
                ProgressBarWindow.Show();
                ProgressBarWindow.Activate();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Does nothing when no progress window is open, so callers can report progress without
        /// checking.
        /// </summary>
        public void ProgressUpdate(int progress)
        {
            try
            {
                if (ProgressBarWindow != null)
                {
                    ProgressBarWindow.ProgressWindow_UpdateProgress(progress);
                }
            } catch { }
        }

        /// <summary>
        /// Clearing the field after Close lets ProgressUpdate and a second ProgressStop see that no
        /// window is open.
        /// </summary>
        public void ProgressStop()
        {
            try
            {
                if (ProgressBarWindow != null)
                {
                    ProgressBarWindow.Close();
                    ProgressBarWindow = null;
                }
            }
            catch
            {

            }
        }

        // ProgressIndefinite Window
        public void ProgressIndefiniteStart(string title)
        {
            try
            {
                // Same single-window rule as ProgressStart, for the indefinite progress window.
                ProgressIndefiniteStop();
                ProgressIndefiniteBarWindow = new ProgressIndefiniteWindow();
                ProgressIndefiniteBarWindow.Owner = System.Windows.Application.Current.MainWindow;
                ProgressIndefiniteBarWindow.ProgressIndefiniteWindow_SetTitle(title);
                ProgressIndefiniteBarWindow.ShowInTaskbar = false;
                ProgressIndefiniteBarWindow.Show();
                ProgressIndefiniteBarWindow.Activate();
            }
            catch
            {

            }
        }


        /// <summary>
        /// Safe to call repeatedly; the field is cleared after the first close.
        /// </summary>
        public void ProgressIndefiniteStop()
        {
            try
            {
                if (ProgressIndefiniteBarWindow != null)
                {
                    ProgressIndefiniteBarWindow.Close();
                    ProgressIndefiniteBarWindow = null;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reuses one DispatcherTimer at a one-second interval with one Tick subscription, however
        /// often the window is opened.
        /// </summary>
        private void Helper_StartWindowRefresherTimer()
        {
            if (timeticker == null)
            {
                timeticker = new DispatcherTimer();
            }
            timeticker.Interval = TimeSpan.FromSeconds(1);
            // Removing first keeps a reopening from adding a second subscription.
            timeticker.Tick -= Helper_WindowTimerTasks;
            timeticker.Tick += Helper_WindowTimerTasks;
            timeticker.Start();
        }

        /// <summary>
        /// Removes the Tick subscription and stops the timer.
        /// </summary>
        private void Helper_StopWindowRefresherTimer()
        {
            // Closing from the device selector comes before MainWindow_Opening has ever created
            // the timer, so there is nothing to stop.
            if (timeticker == null)
                return;

            timeticker.Tick -= Helper_WindowTimerTasks;
            timeticker.Stop();
        }

        /// <summary>
        /// Runs on the UI thread because this is a DispatcherTimer, so it can touch controls
        /// directly.
        /// </summary>
        private void Helper_WindowTimerTasks(object sender, EventArgs e)
        {
            Helper_UpdateConnectionStatus();
        }

        /// <summary>
        /// Shows the "Connected to" labels only while Disconnect is enabled, using that button's
        /// state as the connection indicator. HS_Mixer and Unknown are skipped, so their labels
        /// keep their last visibility.
        /// </summary>
        private void Helper_UpdateConnectionStatus()
        {
            if (DEVICETYPE != DeviceTypeEnum.HS_Mixer && DEVICETYPE != DeviceTypeEnum.Unknown)
            { 
                // Disconnect is enabled only in the connected layout set by
                // MainWindow_HandleDeviceIsConnected.
                if (button_Disconnect_Serial.IsEnabled == false)
                {
                    label_connectedDeviceserialNumber.Visibility = Visibility.Hidden;
                    label_connectedTo.Visibility = Visibility.Hidden;
                }
                else
                {
                    label_connectedDeviceserialNumber.Visibility = Visibility.Visible;
                    label_connectedTo.Visibility = Visibility.Visible;
                }
            }
        }
    }

}
