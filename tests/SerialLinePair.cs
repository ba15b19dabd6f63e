/*
 * A serial line pair made by socat: what is written to one end is read on the other. The program's
 * side opens ProgramEnd as MainWindow_Connect_To_COM_Port opens a COM port; the other end either
 * runs the device stand-in (StartDevice) or is opened by the test itself (OpenPeer).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Bluetooth_Control_Software.Tests
{
    public sealed class SerialLinePair : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("serial-pair-").FullName;
        private readonly Process socat;
        private Process device;

        public string ProgramEnd => Path.Combine(folder, "program");
        public string DeviceEnd => Path.Combine(folder, "device");

        public SerialLinePair()
        {
            socat = Process.Start("socat", $"pty,raw,echo=0,link={ProgramEnd} pty,raw,echo=0,link={DeviceEnd}");
            Stopwatch stopWatch = Stopwatch.StartNew();
            while (!(File.Exists(ProgramEnd) && File.Exists(DeviceEnd)))
            {
                if (stopWatch.Elapsed > TimeSpan.FromSeconds(10))
                    throw new InvalidOperationException("socat made no line pair");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Starts the stand-in on the device end and returns once it has opened its port.
        /// </summary>
        public void StartDevice(string type)
        {
            string deviceDll = Path.Combine(AppContext.BaseDirectory, "Device.dll");
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(deviceDll);
            start.ArgumentList.Add(DeviceEnd);
            start.ArgumentList.Add(type);
            device = Process.Start(start);
            string firstLine = device.StandardOutput.ReadLine();
            if (firstLine == null || !firstLine.StartsWith("Device "))
                throw new InvalidOperationException("the device stand-in did not start: " + firstLine);
            device.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        }

        /// <summary>
        /// Opens the program's end with the settings of MainWindow_Connect_To_COM_Port.
        /// </summary>
        public SerialPort OpenProgramEnd()
        {
            SerialPort port = new SerialPort();
            port.Handshake = Handshake.None;
            port.Parity = Parity.None;
            port.StopBits = StopBits.One;
            port.BaudRate = 115200;
            port.ReadTimeout = 2000;
            port.PortName = ProgramEnd;
            port.Open();
            return port;
        }

        public SerialPort OpenPeer()
        {
            SerialPort port = new SerialPort(DeviceEnd, 115200, Parity.None, 8, StopBits.One);
            port.ReadTimeout = 5000;
            port.Open();
            return port;
        }

        public void Dispose()
        {
            foreach (Process process in new[] { device, socat })
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            Directory.Delete(folder, true);
        }
    }
}
