/*
 * Stand-in for the Bluetooth audio device (PicoBlu, HS Mixer, TrueBlu, wall panel, wall panel EU),
 * which is hardware and is not rebuilt here. Own code, written from what the program sends and how
 * it parses the answers. It opens a serial port at 115200 baud, 8 data bits, no parity, one stop
 * bit, and answers each CRLF-ended command; the "xmodem u" commands receive a file by XMODEM-1K.
 *
 *     dotnet run --project stubs/Device -- <port> <TYPE> [--bootloader]
 *
 * TYPE is what "dev" answers: PICOBLU, "HS MIXER", TRUEBLU, WPBT or WPBT_EU.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace Device
{
    /// <summary>
    /// Answers with fixed text: the version numbers, the PCB revision and the device type never
    /// change, not even after a firmware upload, whose bytes are only counted and then dropped, and
    /// reset only replies without touching any state. The configuration lives only in memory, so it
    /// is lost whenever the process restarts, and "bt config get" writes it back raw with no line
    /// ending. A received configuration is cut to the announced size when one was set and fits,
    /// otherwise trailing 0x1A padding is stripped, and the announced size is then forgotten. A
    /// command not listed here gets an ERROR line.
    /// </summary>
    public static class Program
    {
        private const byte SOH = 0x01;
        private const byte STX = 0x02;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte CAN = 0x18;
        private const byte PADDING = 0x1A;
        private const int MAX_ERRORS = 10;
        private const int SECONDS_TO_WAIT_FOR_SENDER = 60;

        private static SerialPort port;
        private static string deviceType;
        private static bool bootloaderMode;
        private static byte[] storedConfig;
        private static int announcedFileSize = -1;
        private static int firmwareUploads;

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Device <port> <TYPE> [--bootloader]");
                return 2;
            }

            deviceType = args[1];
            bootloaderMode = args.Contains("--bootloader");
            port = new SerialPort(args[0], 115200, Parity.None, 8, StopBits.One);
            port.Open();
            Console.WriteLine("Device " + deviceType + (bootloaderMode ? " (bootloader)" : "") + " on " + args[0]);

            StringBuilder line = new StringBuilder();
            while (true)
            {
                int received = port.ReadByte();
                if (received == '\n')
                {
                    Answer(line.ToString().Trim());
                    line.Clear();
                }
                else if (received != '\r')
                    line.Append((char)received);
            }
        }

        private static void Answer(string command)
        {
            Console.WriteLine("> " + command);
            if (command.Length == 0)
                return;

            if (command == "ver")
                WriteLine(bootloaderMode ? "Bootloader Version 1.0.0" : "Application Version 1.0.0");
            else if (command == "dev")
                WriteLine("dev=" + deviceType);
            else if (command == "app_ver")
                WriteLine("app_ver: V1.0.0");
            else if (command == "boot_ver")
                WriteLine("boot_ver: V1.0.0");
            else if (command == "pcb_rev")
                WriteLine("pcb_rev: A");
            else if (command == "bt config get")
            {
                if (storedConfig == null)
                    WriteLine("No valid bluetooth config file present");
                else
                    port.Write(storedConfig, 0, storedConfig.Length);
            }
            else if (command == "bt config default")
            {
                storedConfig = null;
                WriteLine("SUCCESS");
            }
            else if (command.StartsWith("xmodem set filename "))
                WriteLine("filename: " + command.Substring("xmodem set filename ".Length));
            else if (command.StartsWith("xmodem set filesize ") && int.TryParse(command.Substring("xmodem set filesize ".Length), out int fileSize))
            {
                announcedFileSize = fileSize;
                WriteLine("filesize: " + fileSize);
            }
            else if (command == "xmodem u c" || command == "xmodem u f")
                ReceiveFile(true);
            else if (command == "xmodem u p" || command == "xmodem u a")
                ReceiveFile(false);
            else if (command == "reset")
                WriteLine("Resetting");
            else
                WriteLine("ERROR: unknown command " + command);
        }

        private static void WriteLine(string text)
        {
            Console.WriteLine("< " + text);
            port.Write(text + "\r\n");
        }

        private static void ReceiveFile(bool isConfig)
        {
            WriteLine("Start XMODEM file send now");
            byte[] file;
            try
            {
                file = ReceiveXmodem();
            }
            finally
            {
                port.ReadTimeout = SerialPort.InfiniteTimeout;
            }

            if (file == null)
            {
                WriteLine("ERROR: file transfer failed");
                return;
            }

            if (isConfig)
            {
                int length = file.Length;
                if (announcedFileSize >= 0 && announcedFileSize <= file.Length)
                    length = announcedFileSize;
                else
                    while (length > 0 && file[length - 1] == PADDING)
                        length--;
                storedConfig = file.Take(length).ToArray();
                announcedFileSize = -1;
                WriteLine("Configuration received: " + length + " bytes");
            }
            else
            {
                firmwareUploads++;
                bootloaderMode = false;
                WriteLine("Firmware " + firmwareUploads + " received: " + file.Length + " bytes");
            }
        }

        /// <summary>
        /// Asks for CRC mode with 'C' about once a second until the first block comes, then ACKs
        /// every good block, NAKs a bad or incomplete one and ACKs EOT. Returns the received bytes,
        /// padding included, or null when the transfer fails.
        /// </summary>
        private static byte[] ReceiveXmodem()
        {
            MemoryStream file = new MemoryStream();
            byte expectedBlock = 1;
            bool started = false;
            int errors = 0;
            port.ReadTimeout = 1000;

            while (true)
            {
                if (started == false)
                    port.Write(new byte[] { (byte)'C' }, 0, 1);

                int header;
                try
                {
                    header = port.ReadByte();
                }
                catch (TimeoutException)
                {
                    errors++;
                    if (errors > (started ? MAX_ERRORS : SECONDS_TO_WAIT_FOR_SENDER))
                        return null;
                    if (started)
                        Reply(NAK);
                    continue;
                }

                if (header == EOT)
                {
                    Reply(ACK);
                    return file.ToArray();
                }
                if (header == CAN)
                    return null;
                if (header != STX && header != SOH)
                    continue;

                started = true;
                int size = header == STX ? 1024 : 128;
                byte[] block = ReadExactly(2 + size + 2);
                bool good = block != null
                    && (byte)(block[0] + block[1]) == 255
                    && Crc16(block, 2, size) == ((block[2 + size] << 8) | block[3 + size]);
                if (good == false)
                {
                    errors++;
                    if (errors > MAX_ERRORS)
                        return null;
                    port.DiscardInBuffer();
                    Reply(NAK);
                }
                else if (block[0] == expectedBlock)
                {
                    file.Write(block, 2, size);
                    expectedBlock++;
                    errors = 0;
                    Reply(ACK);
                }
                else if (block[0] == (byte)(expectedBlock - 1))
                    Reply(ACK); // The sender missed our ACK and sent the stored block again.
                else
                {
                    Reply(CAN);
                    return null;
                }
            }
        }

        private static byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            try
            {
                while (offset < count)
                    offset += port.Read(buffer, offset, count - offset);
            }
            catch (TimeoutException)
            {
                return null;
            }
            return buffer;
        }

        private static void Reply(byte answer)
        {
            port.Write(new byte[] { answer }, 0, 1);
        }

        private static int Crc16(byte[] data, int offset, int count)
        {
            int crc = 0;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i] << 8;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
            }
            return crc;
        }
    }
}
