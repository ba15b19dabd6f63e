/*
 * XMODEM-1K sender for the firmware and configuration uploads. The device answers the start
 * command with "Start XMODEM file send now" and then asks for CRC mode by sending 'C' about once a
 * second. Send waits for that 'C'; AddToOutboundPacket queues bytes and sends every full 1024-byte
 * block; EndFile sends the rest as a last block filled with the padding byte, then EOT. A block is
 * STX, block number (from 1, wrapping past 255 to 0), its complement, 1024 data bytes and the
 * CRC-16 (polynomial 0x1021, initial 0) high byte first. A failed transfer (no 'C', retries used
 * up, CAN, a port error) does not throw: it stops, later calls return at once, and
 * TotalUserDataBytesSent stays below the file length, which the callers compare.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace Bluetooth_Control_Software
{
    public class XMODEM_FullDotNET
    {
        /// <summary>
        /// The program only sends 1024-byte blocks with a CRC.
        /// </summary>
        public enum Variants
        {
            XModem1K
        }

        private const byte STX = 0x02;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte CAN = 0x18;
        private const byte CRC_MODE_REQUEST = (byte)'C';
        private const int BLOCK_SIZE = 1024;
        private const int MAX_TRIES = 10;

        private readonly SerialPort port;
        private readonly byte paddingByte;
        private readonly int timeoutMilliseconds;
        private readonly List<byte> outboundPacket = new List<byte>();
        private byte blockNumber = 1;
        private bool transferFailed = false;

        /// <summary>
        /// User bytes of acknowledged blocks; the padding of the last block is not counted.
        /// </summary>
        public int TotalUserDataBytesSent { get; private set; }

        public XMODEM_FullDotNET(SerialPort port, Variants variant, byte paddingByte, int timeoutSeconds)
        {
            this.port = port;
            this.paddingByte = paddingByte;
            this.timeoutMilliseconds = timeoutSeconds * 1000;
        }

        /// <summary>
        /// Waits for the receiver's 'C'; the caller's prompt loop may already have read the first
        /// one, so this waits for the next. Data given here is queued like AddToOutboundPacket.
        /// </summary>
        public void Send(byte[] data)
        {
            if (transferFailed)
                return;

            try
            {
                if (WaitFor(CRC_MODE_REQUEST) != CRC_MODE_REQUEST)
                    transferFailed = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                transferFailed = true;
            }

            if (data != null)
                AddToOutboundPacket(data);
        }

        public void AddToOutboundPacket(byte[] data)
        {
            if (transferFailed)
                return;

            outboundPacket.AddRange(data);
            while (outboundPacket.Count >= BLOCK_SIZE && transferFailed == false)
            {
                SendBlock(outboundPacket.GetRange(0, BLOCK_SIZE).ToArray(), BLOCK_SIZE);
                outboundPacket.RemoveRange(0, BLOCK_SIZE);
            }
        }

        public void EndFile()
        {
            if (transferFailed)
                return;

            if (outboundPacket.Count > 0)
            {
                int userBytes = outboundPacket.Count;
                while (outboundPacket.Count < BLOCK_SIZE)
                    outboundPacket.Add(paddingByte);
                SendBlock(outboundPacket.ToArray(), userBytes);
                outboundPacket.Clear();
            }

            if (transferFailed == false)
                SendUntilAcknowledged(new byte[] { EOT });
        }

        private void SendBlock(byte[] data, int userBytes)
        {
            byte[] packet = new byte[3 + BLOCK_SIZE + 2];
            packet[0] = STX;
            packet[1] = blockNumber;
            packet[2] = (byte)(255 - blockNumber);
            Array.Copy(data, 0, packet, 3, BLOCK_SIZE);
            ushort crc = Crc16(data);
            packet[3 + BLOCK_SIZE] = (byte)(crc >> 8);
            packet[4 + BLOCK_SIZE] = (byte)crc;

            if (SendUntilAcknowledged(packet))
            {
                // The byte wraps from 255 to 0, as the block number does on the line.
                blockNumber++;
                TotalUserDataBytesSent += userBytes;
            }
        }

        /// <summary>
        /// Writes the packet again after a NAK or a timeout, up to MAX_TRIES times. CAN, the last
        /// try going unanswered or a port error ends the transfer.
        /// </summary>
        private bool SendUntilAcknowledged(byte[] packet)
        {
            try
            {
                for (int tries = 0; tries < MAX_TRIES; tries++)
                {
                    port.Write(packet, 0, packet.Length);
                    int answer = WaitFor(ACK, NAK, CAN);
                    if (answer == ACK)
                        return true;
                    if (answer == CAN)
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            transferFailed = true;
            return false;
        }

        /// <summary>
        /// Returns the first of the wanted bytes that arrives within the timeout, or -1. Other
        /// bytes, such as further 'C's, are skipped.
        /// </summary>
        private int WaitFor(params byte[] wanted)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            while (stopWatch.ElapsedMilliseconds < timeoutMilliseconds)
            {
                if (port.BytesToRead > 0)
                {
                    int received = port.ReadByte();
                    if (Array.IndexOf(wanted, (byte)received) >= 0)
                        return received;
                }
                else
                    Thread.Sleep(1);
            }
            return -1;
        }

        private static ushort Crc16(byte[] data)
        {
            ushort crc = 0;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }
    }
}
