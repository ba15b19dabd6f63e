/*
 * The XMODEM uploads of SendConfigToDevice and UpdateFirmware, driven over a serial line pair as
 * the program drives them: against the device stand-in, and against a peer that the test plays
 * itself for the error paths.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Bluetooth_Control_Software.Tests
{
    public class TransferTests
    {
        private const string PROMPT = "Start XMODEM file send now";
        /// <summary>
        /// These are the XMODEM control bytes. STX opens a 1024-byte block, EOT ends the transfer,
        /// ACK and NAK accept or reject a block, and CAN cancels.
        /// </summary>
        private const byte STX = 0x02, EOT = 0x04, ACK = 0x06, NAK = 0x15, CAN = 0x18;

        [Fact]
        public void SendConfiguration_DeviceStoresTheFileAndAnswersItBack()
        {
            string config = "# Bluetooth configuration\r\n" +
                            "# Device: Bluetooth Wall Panel\r\n" +
                            "CONFIG_VERSION=1.0.0\r\nBT_NAME=\"Lounge\"\r\nBT_ENABLED=TRUE\r\nPIN_ENABLED=TRUE\r\n" +
                            "PIN=2626\r\nPHONE_ENABLED=FALSE\r\nPAIRING_TIMEOUT_ENABLED=TRUE\r\nTIMEOUT_PERIOD=60\r\n" +
                            "PAIRING_MODE=7\r\nSTEREO_ENABLED=TRUE\r\n";
            // The text is pure ASCII, so the byte count sent as filesize equals the character
            // count that the final read-back compares against.
            byte[] file = Encoding.ASCII.GetBytes(config);

            using (SerialLinePair pair = new SerialLinePair())
            {
                pair.StartDevice("WPBT");
                using (SerialPort port = pair.OpenProgramEnd())
                {
                    // The filename and filesize must be set before the upload starts. Each answer
                    // is checked by its first line, which begins with the setting's name.
                    Assert.StartsWith("filename", Command(port, "xmodem set filename bt.cfg"));
                    Assert.StartsWith("filesize", Command(port, "xmodem set filesize " + file.Length));

                    XMODEM_FullDotNET x = Upload(port, "xmodem u f", file);

                    Assert.Equal(file.Length, x.TotalUserDataBytesSent);
                    // Passing null sends nothing and only collects the line the device prints once
                    // the transfer ends.
                    Assert.DoesNotContain("ERROR", ReadUntil(port, null, reply => reply.Contains("\n")));
                    // The read stops as soon as enough characters arrive, so equality also fails
                    // if the device answers back a shorter, longer or altered file.
                    Assert.Equal(config, ReadUntil(port, "bt config get", reply => reply.Length >= config.Length));
                }
            }
        }

        [Fact]
        public void FirmwareUpload_BlockNumbersWrapPast255AndEveryByteIsAcknowledged()
        {
            // 262144 bytes make 256 blocks of 1024. Numbering starts at 1 and is kept in one byte,
            // so the last block carries number 0. The fixed seed makes the data the same on every
            // run.
            byte[] firmware = new byte[262144];
            new Random(7).NextBytes(firmware);

            using (SerialLinePair pair = new SerialLinePair())
            {
                pair.StartDevice("WPBT_EU");
                using (SerialPort port = pair.OpenProgramEnd())
                {
                    XMODEM_FullDotNET x = Upload(port, "xmodem u a", firmware);

                    Assert.Equal(firmware.Length, x.TotalUserDataBytesSent);
                    string afterTransfer = ReadUntil(port, null, reply => reply.Contains("\n"));
                    Assert.Contains("received: 262144 bytes", afterTransfer);
                    Assert.DoesNotContain("ERROR", afterTransfer);
                }
            }
        }

        [Fact]
        public void SilentPeer_SenderGivesUpWithoutThrowingAndReportsFewerBytes()
        {
            // No device is started, so nothing answers the sender. The 3000 bytes would need three
            // blocks: 1024, 1024 and 952.
            byte[] file = new byte[3000];

            using (SerialLinePair pair = new SerialLinePair())
            using (SerialPort port = pair.OpenProgramEnd())
            {
                Stopwatch stopWatch = Stopwatch.StartNew();
                XMODEM_FullDotNET x = Transfer(port, file);

                // The sender must give up within 12 seconds instead of waiting forever for a
                // receiver.
                Assert.True(stopWatch.Elapsed < TimeSpan.FromSeconds(3 * 4), "took " + stopWatch.Elapsed);
                // The failure shows up only as a short byte count, since Transfer would have
                // thrown otherwise.
                Assert.True(x.TotalUserDataBytesSent < file.Length);
            }
        }

        [Fact]
        public async Task NakedBlock_IsSentAgainUnchangedThenCounted()
        {
            byte[] file = Enumerable.Range(0, 1024).Select(i => (byte)i).ToArray();

            using (SerialLinePair pair = new SerialLinePair())
            using (SerialPort peer = pair.OpenPeer())
            using (SerialPort port = pair.OpenProgramEnd())
            {
                // The task plays a 1K receiver. "C" asks for CRC mode, and 1029 is one block: STX,
                // block number, its complement, 1024 data bytes and a two-byte CRC. The first copy
                // is refused with NAK, the resend is accepted, and the EOT is acknowledged.
                Task<byte[][]> receiver = Task.Run(() =>
                {
                    peer.Write("C");
                    byte[] first = ReadBytes(peer, 1029);
                    peer.Write(new[] { NAK }, 0, 1);
                    byte[] second = ReadBytes(peer, 1029);
                    peer.Write(new[] { ACK }, 0, 1);
                    byte[] end = ReadBytes(peer, 1);
                    peer.Write(new[] { ACK }, 0, 1);
                    return new[] { first, second, end };
                });

                XMODEM_FullDotNET x = Transfer(port, file);
                byte[][] seen = await receiver;

                // The header of block 1 carries the complement 255 − 1 = 254.
                Assert.Equal(new byte[] { STX, 1, 254 }, seen[0].Take(3));
                Assert.Equal(file, seen[0].Skip(3).Take(1024));
                // The resent block, CRC included, must match the first copy byte for byte.
                Assert.Equal(seen[0], seen[1]);
                Assert.Equal(new[] { EOT }, seen[2]);
                // The block was sent twice but is counted once, after its ACK.
                Assert.Equal(1024, x.TotalUserDataBytesSent);
            }
        }

        [Fact]
        public async Task CancelledTransfer_StopsAtOnceAndSendsNothingMore()
        {
            // 2500 bytes need three blocks, and the peer cancels after the first.
            byte[] file = new byte[2500];

            using (SerialLinePair pair = new SerialLinePair())
            using (SerialPort peer = pair.OpenPeer())
            using (SerialPort port = pair.OpenProgramEnd())
            {
                Task receiver = Task.Run(() =>
                {
                    peer.Write("C");
                    ReadBytes(peer, 1029);
                    peer.Write(new[] { CAN }, 0, 1);
                });

                Stopwatch stopWatch = Stopwatch.StartNew();
                XMODEM_FullDotNET x = Transfer(port, file);
                await receiver;

                Assert.True(stopWatch.Elapsed < TimeSpan.FromSeconds(4), "took " + stopWatch.Elapsed);
                // The first block was answered with CAN rather than ACK, so no bytes count as
                // sent.
                Assert.Equal(0, x.TotalUserDataBytesSent);
                // The pause gives any late write time to reach the peer before the test checks
                // that nothing more arrived.
                Thread.Sleep(300);
                Assert.Equal(0, peer.BytesToRead);
            }
        }

        /// <summary>
        /// The upload of SendConfigToDevice and UpdateFirmware: the start command, the wait of up
        /// to 20 × 200 ms for the device's prompt, then the transfer.
        /// </summary>
        private static XMODEM_FullDotNET Upload(SerialPort port, string startCommand, byte[] file)
        {
            // Old input is cleared so an earlier reply cannot be taken for the prompt.
            port.DiscardInBuffer();
            port.DiscardOutBuffer();
            port.Write(startCommand + "\r\n");
            string x_buff = "";
            int counter = 20;
            while (counter-- > 0)
            {
                Thread.Sleep(200);
                x_buff += port.ReadExisting();
                if (x_buff.Contains(PROMPT))
                    break;
            }
            // The test fails here with the collected text if the prompt never came, instead of
            // inside the transfer.
            Assert.Contains(PROMPT, x_buff);
            return Transfer(port, file);
        }

        private static XMODEM_FullDotNET Transfer(SerialPort port, byte[] file)
        {
            XMODEM_FullDotNET x = new XMODEM_FullDotNET(port, XMODEM_FullDotNET.Variants.XModem1K, 26, 4);
            // The order matters: Send starts the session, the data goes in as 1024-byte pieces,
            // and EndFile finishes it.
            x.Send(null);
            foreach (byte[] slice in Slice.Slices(file, 1024))
                x.AddToOutboundPacket(slice);
            x.EndFile();
            return x;
        }

        /// <summary>
        /// Writes a command as ProcessCommand_serial does and returns the first line of the answer.
        /// </summary>
        private static string Command(SerialPort port, string command)
        {
            // Only the text before the first CR or LF is returned.
            return ReadUntil(port, command, reply => reply.Contains("\n")).Split('\r', '\n')[0];
        }

        private static string ReadUntil(SerialPort port, string command, Func<string, bool> complete)
        {
            if (command != null)
            {
                port.DiscardInBuffer();
                port.Write(command + "\r\n");
            }
            string reply = "";
            Stopwatch stopWatch = Stopwatch.StartNew();
            // The loop gives up after 5 seconds and returns whatever has arrived. An incomplete
            // reply then fails the caller's assertion instead of hanging the test.
            while (!complete(reply) && stopWatch.Elapsed < TimeSpan.FromSeconds(5))
            {
                Thread.Sleep(100);
                reply += port.ReadExisting();
            }
            return reply;
        }

        private static byte[] ReadBytes(SerialPort port, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            // Read may return fewer bytes than asked for, so it is called again until the whole
            // count is in.
            while (offset < count)
                offset += port.Read(buffer, offset, count - offset);
            return buffer;
        }
    }
}
