/*
 * Builds and writes the individual DFU requests. Control-point commands are short byte arrays that
 * begin with an operation code, while sizes and init data go to the packet characteristic.
 * startDFU stores the firmware type that writeFileSize uses to pick the size slot, so startDFU
 * must come first. The device's answers arrive through the caller's notification handler.
 */
using System.Linq;


namespace alroVel.Device.BLE.BrinedexUpdateFW.NordicDFU
{
    /// <summary>
    /// calls DFU requests on the BLE device based on DFU requests specification
    /// </summary>
    public class DFUOperationsDetails
    {
        #region  Properties

        public BleDeviceBase bluetoothPeripheral { get; private set; }

        /// <summary>
        /// Set only by startDFU and read by writeFileSize.
        /// </summary>
        public DfuFirmwareTypes dfuFirmwareType { get; private set; }

        #endregion

        #region Constructor

        public DFUOperationsDetails(BleDeviceBase dev)
        {
            bluetoothPeripheral = dev;
        }

        #endregion

        /// <summary>
        /// starts a firmware upload
        /// </summary>
        public bool startDFU(DfuFirmwareTypes firmwareType)
        {
            dfuFirmwareType = firmwareType;

            // Two bytes: the start opcode followed by the firmware type value.
            byte[] output = { (byte)DfuOperations.START_DFU_REQUEST, (byte)firmwareType };


            // The write result is returned so that DFUOperations can retry once.
            return bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_ControlPoint, output, true, true);
        }

        public bool startOldDFU()
        {

            // The older start request is the opcode alone, with no type byte.
            byte[] output = { (byte)DfuOperations.START_DFU_REQUEST };

            return bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_ControlPoint, output, true, true);
        }



        /// <summary>
        /// Writes the File Size of a Firmware zip file
        /// </summary>
        public void writeFileSize(uint firmwareSize)
        {
            // Three little-endian 32-bit sizes in softdevice, bootloader, application order, 12
            // bytes in all. For example, an application of 0x1234 bytes gives eight zero bytes,
            // then 34 12 00 00. An unmatched type leaves all three sizes at zero.
            uint[] intArray = new uint[3];

            switch (dfuFirmwareType)
            {
                case DfuFirmwareTypes.SOFTDEVICE:
                    intArray[0] = firmwareSize;
                    intArray[1] = 0;
                    intArray[2] = 0;
                    break;

                case DfuFirmwareTypes.BOOTLOADER:
                    intArray[0] = 0;
                    intArray[1] = firmwareSize;
                    intArray[2] = 0;
                    break;

                case DfuFirmwareTypes.APPLICATION:
                    intArray[0] = 0;
                    intArray[1] = 0;
                    intArray[2] = firmwareSize;
                    break;
            }



            // Packet-characteristic writes here use the overload without the two flags that the
            // control-point writes pass.
            bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_Packet, Utility.GetBytes(intArray));
        }

        /// <summary>
        /// Fills the softdevice and bootloader slots together, with the application slot at zero.
        /// </summary>
        public void writeFilesSizes(uint softdeviceSize, uint bootloaderSize)
        {
            uint[] intArray = new uint[3];

            intArray[0] = softdeviceSize;
            intArray[1] = bootloaderSize;
            intArray[2] = 0;





            bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_Packet, Utility.GetBytes(intArray));
        }




        public void writeFileSizeForOldDFU(uint firmwareSize)
        {
            // The older DFU takes a single 4-byte little-endian size.
            bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_Packet, Utility.GetBytes(new uint[1] {firmwareSize}));
         }



        /// <summary>
        /// Send the Reset and start into DFU mode request
        /// </summary>
        public void resetAppToDFUMode()
        {
            // Uses the same start opcode as startDFU, but with a fixed 0x04 in place of a
            // DfuFirmwareTypes value.
            byte[] output = { (byte)DfuOperations.START_DFU_REQUEST, 0x04 };
            bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_ControlPoint, output, true, true);

        }

        public void getDfuVersion()
        {


            // Only requests the read. The value arrives through BleDataReceived in DFUOperations.
            bluetoothPeripheral.ReadCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_Version);
        }


        public bool enablePacketNotification()
        {
            // The opcode, then PACKETS_NOTIFICATION_INTERVAL in the second byte and zero in the
            // third. This matches the number of packets FileOperations sends per notification.
            byte[] output = { (byte)DfuOperations.PACKET_RECEIVED_NOTITICATION_REQUEST, (byte)Utility.PACKETS_NOTIFICATION_INTERVAL, 0 };


            return bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_ControlPoint, output, true, true);
        }

        public bool receiveFirmwareImage()
        {
            byte[] output = { (byte)DfuOperations.RECEIVE_FIRMWARE_IMAGE_REQUEST };


            return bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_ControlPoint, output, true, true);
        }

        public void validateFirmware()
        {
            byte[] output = { (byte)DfuOperations.VALIDATE_FIRMWARE_REQUEST };

            bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_ControlPoint, output, true, true);
        }

        public void activateAndReset()
        {
            byte[] output = { (byte)DfuOperations.ACTIVATE_IMAGE_RESET_REQUEST };

            bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_ControlPoint, output, true, true);
        }

        /// <summary>
        /// reset
        /// </summary>
        public void resetSystem()
        {
            byte[] output = { (byte)DfuOperations.RESET };


            bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_ControlPoint, output, true, true);
        }

        /// <summary>
        /// Splits the data into 20-byte chunks, so 45 bytes gives chunks of 20, 20 and 5. The
        /// chunks are written to the packet characteristic between a control-point
        /// INITIALIZE_DFU_PARAMETERS_REQUEST with 0x00 and one with 0x01.
        /// </summary>
        public void sendInitPacket(byte[] fileData)
        {
            //write init packets start <0,0>    
            double toal = fileData.Length / 20.0;
            int packetTotal = 0;
            // A ceiling without Math.Ceiling: 2.25 becomes 3, while 2.0 stays 2.
            if ((int)toal < toal)
            {
                packetTotal = (int)toal + 1;
            }
            else
            {
                packetTotal = (int)toal;
            }


            int lastPacketsize = fileData.Length % 20;
            if (lastPacketsize == 0)
                lastPacketsize = 20;


            byte[] data = new byte[] { (byte)DfuOperations.INITIALIZE_DFU_PARAMETERS_REQUEST, 0x00 };
            bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_ControlPoint, data, true, true);
            byte[] buffer = null;
            for (int i = 0; i < packetTotal - 1; i++)
            {
                buffer = fileData.Skip(i * 20).Take(20).ToArray();
                // Packet writes pass false as the first flag, unlike the control-point writes.
                bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_Packet, buffer, false, true);
            }


            // For empty data, the loop does not run and this write sends an empty chunk.
            buffer = fileData.Skip((packetTotal - 1) * 20).Take((int)lastPacketsize).ToArray();
            bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_Packet, buffer, false, true);
            byte[] end = new byte[] { (byte)DfuOperations.INITIALIZE_DFU_PARAMETERS_REQUEST, 0x01 };

            bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_ControlPoint, end, true, true);
        }
    }
}
