/*
 * Holds one flat firmware image split into 20-byte packets and writes it to the DFU packet
 * characteristic in batches. processData sets the image, packet count and last-packet size, and
 * resets the cursor. Each writeNextPacket call then sends up to PACKETS_NOTIFICATION_INTERVAL
 * packets from writingPacketNumber, raising progress events. After the last packet it raises
 * onAllPacketsTranferred. DFUOperations calls writeNextPacket once to start and again on each
 * receipt notification.
 */
using System.Linq;

using alroVel.Device.BLE.BrinedexUpdateFW;

using alroVel.Device.BLE.BrinedexUpdateFW.IntelHex;

namespace alroVel.Device.BLE.BrinedexUpdateFW.NordicDFU
{
    public class FileOperations : dravivioEventRaiser
    {
        ///<summary>
        /// This event is fired when transfering a file
        /// </summary>
        protected dravivioWeakEvent<GenericValueAction<float>> _onTransferPercentage;
        public event GenericValueAction<float> onTransferPercentage
        {
            add { _onTransferPercentage += value; }
            remove { _onTransferPercentage -= value; }
        }

        /// <summary>
        /// This event is fired when All Packets Tranfered
        /// </summary>
        protected dravivioWeakEvent<GenericValueAction<FileOperations>> _onAllPacketsTranferred;
        public event GenericValueAction<FileOperations> onAllPacketsTranferred
        {
            add { _onAllPacketsTranferred += value; }
            remove { _onAllPacketsTranferred -= value; }
        }

        ///<summary>
        /// This event is fired when a file is opened. Returns the file size
        /// </summary>
        protected dravivioWeakEvent<GenericValueAction<int>> _onFileOpened;
        public event GenericValueAction<int> onFileOpened
        {
            add { _onFileOpened += value; }
            remove { _onFileOpened -= value; }
        }

        ///<summary>
        /// This event is fired when a DFU has encountered a problem.
        /// </summary>
        protected dravivioWeakEvent<GenericValueAction<string>> _onError;
        public event GenericValueAction<string> onError
        {
            add { _onError += value; }
            remove { _onError -= value; }
        }


        #region Public Properties


        public uint binFileSize { get; private set; }

        public byte[] binFileData { get; set; }

        public int numberOfPackets { get; private set; }

        public int bytesInLastPacket { get; set; }

        public int writingPacketNumber { get; set; }

        public BleDeviceBase bluetoothPeripheral { get; private set; }

        #endregion

        #region Constructor

        public FileOperations(BleDeviceBase dev)
        {
            bluetoothPeripheral = dev;
        }

        #endregion

        #region Public Methodss

        public void processData(byte[] binFile)
        {
            binFileData = binFile;


            // A ceiling division by 20 through a double: 45 bytes gives 2.25 and so 3 packets,
            // while 40 bytes gives exactly 2.
            double toalPackets = binFileData.Length / 20.0;



            if ((int)toalPackets < toalPackets)
            {
                numberOfPackets = (int)toalPackets + 1;
            }
            else
            {
                numberOfPackets = (int)toalPackets;
            }

            // A length that divides evenly makes the last packet a full 20 bytes. For example, 40
            // bytes gives 2 packets with 20 bytes in the last.
            bytesInLastPacket = binFileData.Length % 20;
            if (bytesInLastPacket == 0)
                bytesInLastPacket = 20;
            writingPacketNumber = 0;
            binFileSize = (uint)binFileData.Length;
        }

        public void processData(IntelHexData hexFile)
        {
            // A null result from the converter, caused by a line without a leading colon, makes
            // processData throw when it reads Length.
            processData(IntelHex2BinConverter.convert((hexFile.RawDataArray)));
        }


        public void writeNextPacket()
        {
            float transferPercentage = 0;

            byte[] buffer = null;

            for (int i = 0; i < Utility.PACKETS_NOTIFICATION_INTERVAL; i++)
            {
                // The packet at index numberOfPackets - 1 is sent with bytesInLastPacket bytes,
                // after which the cursor moves past it and the batch ends early. For a 45-byte
                // image (3 packets), a call from 0 sends packets 0 and 1 in full, then packet 2
                // with 5 bytes, and returns.
                if (writingPacketNumber > numberOfPackets - 2)
                {
                    buffer = binFileData.Skip(writingPacketNumber * Utility.PACKET_SIZE).Take(bytesInLastPacket).ToArray();
                    bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_Packet, buffer);
                    writingPacketNumber++;
                    CallEvent(_onAllPacketsTranferred, this);
                    return;
                }
                buffer = binFileData.Skip(writingPacketNumber * Utility.PACKET_SIZE).Take(Utility.PACKET_SIZE).ToArray();
                bluetoothPeripheral.WriteCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_Packet, buffer);

                // Progress uses the bytes before this packet, so packet 1 of a 45-byte image
                // reports 20/45. The last packet raises no progress event.
                transferPercentage = (writingPacketNumber * Utility.PACKET_SIZE) / (float)binFileSize;

                CallEvent(_onTransferPercentage, transferPercentage);

                writingPacketNumber++;
            }
        }

        #endregion

    }
}
