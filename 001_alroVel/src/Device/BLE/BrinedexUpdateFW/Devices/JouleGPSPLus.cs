/*
 * Adapts the base updater to Joule GPS Plus. Entering DFU mode is a single mode byte written to
 * the JouleGPSTx characteristic. MCU images use the device's own page protocol, while other
 * firmware types go to the base radio DFU path. WriteFirmware sends an init message, then each
 * 256-byte page, then a 16-bit byte-sum checksum, each time waiting on rxFirmware for a reply that
 * the control-point helpers validate. sendFirmware splits every message into 20-byte bootloader
 * packets and clears mReceiveBuffer first, so each rxFirmware call sees only the reply to the
 * message just sent.
 */
using static alroVel.Device.BLE.BrinedexUpdateFW.FWService;
using alroVel.Device.BLE.BrinedexUpdateFW.IntelHex;
using alroVel.Device.BLE.BrinedexUpdateFW.Service;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.Linq;

namespace alroVel.Device.BLE.BrinedexUpdateFW.Devices
{

    /// <summary>
    /// Joule GPS with API style of TalroDor
    /// </summary>
    public class JouleGpsPlus : BrinedexDevice
    {
        public const int JouleGpsPlusDfuModeRadio = 0x02;
        public const int JouleGpsPlusDfuModeMcu = 0x03;

        private const int PAGE_DATA_SIZE = 256;

        private const int MIN_IMAGE_KB = 40;
        private const int MAX_IMAGE_KB = 1024;
        private const double MIN_FIRMWARE_FOR_BOOTLOADER = 22.019;

        public JouleGpsPlus(BleDeviceBase bleDevice) : base(bleDevice)
        {
            this.ProductName = "JouleGPSPLus";
        }

        public override void resetMcuDfu()
        {
            // Sent with response requested, unlike the update messages.
            sendFirmware(JouleGpsPlusControlPoint.reset(), true);
        }

        public override bool sendRadioDfuCommand()
        {
            return sendDfuCommand(JouleGpsPlusDfuModeRadio);
        }

        public override bool sendMcuDfuCommand()
        {
            return sendDfuCommand(JouleGpsPlusDfuModeMcu);
        }

        protected bool sendDfuCommand(byte mode)
        {
            WriteData(JouleGpsPlusControlPoint.switchToDfu(mode), BleApi.GUID_CHAR_JouleGPSTx, false);

            return true;
        }

        /// <summary>
        /// The CommandEnum path returns false here; DFU mode is entered through the byte overload
        /// instead.
        /// </summary>
        protected override bool sendDfuCommand(CommandEnum command)
        {
            return false;
        }

        public override async Task<bool> WriteFirmware(IntelHexData firmwareImage, FirmwareType firmwareType)
        {
            if(firmwareType != FirmwareType.MCU)
            {
                return await base.WriteFirmware(firmwareImage, firmwareType);
            }

            return await Task.Run<bool>(() =>
            {
                byte[] image = null;
                byte[] controlMessage = null;
                int totalPacketCount = 0;
                int checksum = 0;
                double progress = 0;
                bool ok = false;
               
                // Only a single-block image is accepted. Otherwise image stays null, and after the
                // init message is sent the method returns false.
                if (firmwareImage != null && firmwareImage.Blocks != null && firmwareImage.Blocks.Length == 1)
                {
                    // pad with 0 to fit JGPSPlus
                    image = JouleGpsPlusControlPoint.resizeFirmwareImage(firmwareImage.Blocks[0].Data);
                }

                var timerStart = DateTime.Now;
               
                controlMessage = JouleGpsPlusControlPoint.firmwareUpdateInit();
                sendFirmware(controlMessage, false);
                // The init reply is checked against the first two bytes of the init message read
                // little-endian, e.g. bytes 0x34 and 0x12 give 0x12 * 256 + 0x34 = 0x1234.
                if (image != null && JouleGpsPlusControlPoint.commandResponseValid(this.rxFirmware(false), (controlMessage[0] + (controlMessage[1] * PAGE_DATA_SIZE))))
                {
                    ok = true;
                    // Integer division: a 1024-byte image gives 4 pages, and any bytes beyond the
                    // last whole page are not sent.
                    totalPacketCount = image.Length / PAGE_DATA_SIZE;
                    
                    // Stops at the first page whose reply fails validation.
                    for (int i = 0; (i < totalPacketCount) && ok; i++)
                    {
                        controlMessage = JouleGpsPlusControlPoint.firmwarePage(image, i, PAGE_DATA_SIZE, totalPacketCount);
                        sendFirmware(controlMessage, false);

                        ok = JouleGpsPlusControlPoint.firmwareResponseValid(this.rxFirmware(false), i);

                        // Progress is i / total, so it reaches (n-1)/n rather than 1, e.g. 0.75
                        // for 4 pages.
                        progress = ((double)i / (double)totalPacketCount);
                        {
                            CallEvent(_OnWriteProgressChanged, (float)progress);
                        }
                    }

                   
                   
                    if (ok)
                    {
                        // Firmware Check
                        checksum = 0;
                        // Sum of all image bytes kept to 16 bits, e.g. 300 bytes of 0xFF give
                        // 76500 & 0xFFFF = 10964.
                        for (int index = 0; index < image.Length; ++index)
                        {
                            byte val = image[index];
                            checksum = (checksum + val) & 0xFFFF;
                        }
                    
                        controlMessage = JouleGpsPlusControlPoint.firmwareChecksum(checksum, totalPacketCount);
                        sendFirmware(controlMessage, false);
                        // The checksum reply is validated with 65535 in place of a page index.
                        ok = JouleGpsPlusControlPoint.firmwareResponseValid(this.rxFirmware(false), 65535);
                    }

                }

                return ok;
            });
        }

        /// <summary>
        /// Splits a message into 20-byte packets: one length byte (at most 19) with bit 0x80 set on
        /// the last packet, then the payload, then zero padding. For example, 45 bytes go out as
        /// 19, 19 and 7 bytes with headers 0x13, 0x13 and 0x87.
        /// </summary>
        private void sendFirmware(byte[] data, bool wResponse = false)
        {
            int index = 0, size = 0, sizeToSent = 0;
            List<byte> pktBytes = new List<byte>();

            bool okWhenWResponse = false;
            this.mReceiveBuffer = null;

            // okWhenWResponse forces at least one pass, so an empty message still sends a single
            // packet with header 0x80 followed by zeros.
            while ((index < data.Length) || (okWhenWResponse == false))
            {
                pktBytes.Clear();
                size = data.Length - index;

                if (size > 19)
                {
                    size = 19;
                }

                sizeToSent = size;

                if ((index + size) >= data.Length)
                {
                    sizeToSent = sizeToSent | 0x80;
                }

                pktBytes.Add((byte)sizeToSent);
                pktBytes.AddRange(data.Skip(index).Take(size));

                // Pad Messages with 0x00
                for (int i = pktBytes.Count; i < 20; i++)
                {
                    pktBytes.Add(0x00);
                }

                this.WriteData(pktBytes.ToArray(), BleApi.GUID_CHAR_TALRODOR_BOOTLOADER, wResponse);

                okWhenWResponse = true;
                index += size;
            }

        }

    }
}
