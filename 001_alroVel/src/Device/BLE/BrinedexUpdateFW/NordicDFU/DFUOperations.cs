/*
 * Runs a Nordic DFU firmware upload over BLE as a state machine driven by control-point
 * notifications. performDFUOnFile resets state, loads a FileOperations with the flat image, and
 * sends the start request (retried once after a second) followed by the image size.
 * processDFUResponse then advances the upload. A successful start sends the init packet or begins
 * streaming, and each receipt notification releases the next batch. A successful receive triggers
 * validation, and a successful validation activates the image and raises OnFinished. An
 * unsupported start falls back once to the older start sequence. Other failures raise onError and
 * reset the device.
 */
using System;
using System.Linq;

using System.Drawing;
using System.Threading;


using alroVel.Device.BLE.BrinedexUpdateFW.IntelHex;


namespace alroVel.Device.BLE.BrinedexUpdateFW.NordicDFU
{
    public class DFUOperations : dravivioEventRaiser
    {
        #region Members

        /// <summary>
        /// Selects which FileOperations receives receipt notifications: false streams fileRequests
        /// and true streams fileRequests2.
        /// </summary>
        private bool isStartingSecondFile = false;
        /// <summary>
        /// Set once the older start sequence has been tried, so a second unsupported response
        /// reports an error instead of retrying again.
        /// </summary>
        private bool isPerformedOldDFU = false;


        /// <summary>
        /// Captured once in the constructor. It decides whether a successful start is followed by
        /// the init packet or by streaming directly.
        /// </summary>
        private bool isVersionCharacteristicExist;

        /// <summary>
        /// Checked in the all-packets handler for the softdevice-and-bootloader type. When it is
        /// true, the second file is not started and the flag is cleared.
        /// </summary>
        private bool isOneFileForSDAndBL = false;

        DateTime startTime;

        DateTime finishTime;
        /// <summary>
        /// The last progress value as a whole percent, used to drop events that would not change
        /// that integer.
        /// </summary>
        int miLastTransferPercentage;

        /// <summary>
        /// Kept so the old-DFU fallback can process the image again. The fallback uses firmwareFile
        /// when it is set and binFileData otherwise.
        /// </summary>
        private IntelHexData firmwareFile;
        private byte[] binFileData;
        /// <summary>
        /// Overwritten from each control-point notification before dispatch, and the response
        /// handlers read it instead of taking parameters.
        /// </summary>
        DFUResponse dfuResponse;
        private byte[] firmwareFileMetaData;

        #endregion

        #region Properties

        public BleDeviceBase bluetoothPeripheral { get; set; }

        public DFUOperationsDetails dfuRequests { get; private set; }

        public FileOperations fileRequests { get; private set; }

        public FileOperations fileRequests2 { get; private set; }

        public DfuFirmwareTypes dfuFirmwareType { get; private set; }

        /// <summary>
        /// initParameters resets this to zero, and onFileOpened from either FileOperations adds to
        /// it.
        /// </summary>
        public int binFileSize { get; private set; }


        /// <summary>
        /// Whole seconds from initParameters to a successful validation.
        /// </summary>
        public int uploadTimeInSeconds { get; private set; }
        #endregion

        #region Events


        /// <summary>
        /// Carries a progress fraction from FileOperations, forwarded only when the whole percent
        /// changes.
        /// </summary>
        protected dravivioWeakEvent<GenericValueAction<float>> _onTransferPercentage;
        public event GenericValueAction<float> onTransferPercentage
        {
            add { _onTransferPercentage += value; }
            remove { _onTransferPercentage -= value; }
        }

        protected dravivioWeakEvent<GenericValueAction<string>> _onError;
        public event GenericValueAction<string> onError
        {
            add { _onError += value; }
            remove { _onError -= value; }
        }


        protected dravivioWeakEvent<Action> _onFinished;
        public event Action OnFinished
        {
            add { _onFinished += value; }
            remove { _onFinished -= value; }
        }


        #endregion

        #region Constructor

        public DFUOperations(BleDeviceBase device)
        {
            bluetoothPeripheral = device;
            dfuRequests = new DFUOperationsDetails(device);
            // Probed once here. Each start repeats the check only to decide whether to read the
            // version characteristic.
            isVersionCharacteristicExist = device.SupportCharacterictic(BleApi.GUID_CHAR_NORDIC_DFU_Version);
            // Subscribes to all data from the device, and the handler routes control-point
            // notifications into the response logic.
            bluetoothPeripheral.BleDataReceived += new BleDeviceBase.CharacteristicDataEvent(bluetoothPeripheral_OnBleDataReceived);
        }

        #endregion

        #region Event handlers

        void bluetoothPeripheral_OnBleDataReceived(BleDeviceBase device, Guid characteristic, byte[] data)
        {
            // Only control-point notifications drive the upload. Apart from the version reply,
            // data from other characteristics is ignored.
            if (characteristic == BleApi.GUID_CHAR_NORDIC_DFU_ControlPoint)
                processDFUResponse(data);

            if (characteristic == BleApi.GUID_CHAR_NORDIC_DFU_Version)
            {
                int version = 1;                
                onReadDfuVersion(version);
            }
        }

        #endregion

        #region Public Methods


        public void performDFUOnFile(IntelHexData hexFile, DfuFirmwareTypes firmwareType)
        {

            if (bluetoothPeripheral.SupportCharacterictic(BleApi.GUID_CHAR_NORDIC_DFU_Version))
                bluetoothPeripheral.ReadCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_Version);

            isPerformedOldDFU = false;

            firmwareFile = hexFile;

            initFirstFileOperations();
            isStartingSecondFile = false;

            // Starts the upload timer and zeroes binFileSize before the file is processed.
            initParameters();

            dfuFirmwareType = firmwareType;
            // Converts the hex lines to a flat image and splits it into 20-byte packets before any
            // request goes out, because the size written below comes from this step.
            fileRequests.processData(hexFile);

            // The start write is tried twice, one second apart. After a second failure, onError is
            // raised and nothing else is sent.
            if (!dfuRequests.startDFU(firmwareType))
            {
                Thread.Sleep(1000);

                if (!dfuRequests.startDFU(firmwareType))
                {
                    CallEvent(_onError, "ERROR sending DFU mode packet");
                    return;
                }
            }

            // The size goes into the slot for dfuFirmwareType within a 12-byte packet. The
            // device's answer to the start request then arrives through processDFUResponse.
            dfuRequests.writeFileSize(fileRequests.binFileSize);
            // When the characteristic exists, it is read again here in addition to the read at the
            // top of the method.
            if (isVersionCharacteristicExist)
                dfuRequests.getDfuVersion();
        }

        public void performDFUOnFile(byte[] binFile, DfuFirmwareTypes firmwareType, byte[] metadata)
        {

            if (bluetoothPeripheral.SupportCharacterictic(BleApi.GUID_CHAR_NORDIC_DFU_Version))
                bluetoothPeripheral.ReadCharacteristicData(BleApi.GUID_CHAR_NORDIC_DFU_Version);

            isPerformedOldDFU = false;

            binFileData = binFile;
            // Metadata is used only when the version characteristic exists. It is then sent as the
            // init packet after a successful start, and if it is null the upload aborts with a
            // reset.
            firmwareFileMetaData = metadata;



            initFirstFileOperations();
            isStartingSecondFile = false;

            initParameters();

            dfuFirmwareType = firmwareType;
            // The image is used as given, with no hex conversion.
            fileRequests.processData(binFile);

            if (!dfuRequests.startDFU(firmwareType))
            {
                Thread.Sleep(1000);

                if (!dfuRequests.startDFU(firmwareType))
                {
                    CallEvent(_onError, "ERROR sending DFU mode packet");
                    return;
                }
            }

            dfuRequests.writeFileSize(fileRequests.binFileSize);
            if (isVersionCharacteristicExist)
                dfuRequests.getDfuVersion();
        }





        /// <summary>
        /// Version 0 resets the device, and any other value leaves the upload running.
        /// </summary>
        private void onReadDfuVersion(int version)
        {
            if (version == 0)
            {
                dfuRequests.resetSystem();
            }
        }


        /// <summary>
        /// Fallback for a device that rejects the typed start request. Only application images are
        /// accepted, and anything else, including a null image, raises onError and resets. It
        /// rebuilds the FileOperations, then sends the one-byte start request and a 4-byte size.
        /// </summary>
        private void performOldDFUOnFile(byte[] binFile)
        {
            isPerformedOldDFU = true;
            if (binFile != null && dfuFirmwareType == DfuFirmwareTypes.APPLICATION)
            {
                initFirstFileOperations();
                initParameters();
                fileRequests.processData(binFile);
                dfuRequests.startOldDFU();
                dfuRequests.writeFileSizeForOldDFU(fileRequests.binFileSize);
            }
            else
            {
                string message = "Old DFU only supports Application upload";
                CallEvent(_onError, message);
                dfuRequests.resetSystem();
            }
        }

        /// <summary>
        /// Same as the byte overload, except that the hex lines are converted to a flat image
        /// first.
        /// </summary>
        private void performOldDFUOnFile(IntelHexData hexFile)
        {
            isPerformedOldDFU = true;
            if (hexFile != null && dfuFirmwareType == DfuFirmwareTypes.APPLICATION)
            {
                initFirstFileOperations();
                initParameters();
                fileRequests.processData(hexFile);
                dfuRequests.startOldDFU();
                dfuRequests.writeFileSizeForOldDFU(fileRequests.binFileSize);
            }
            else
            {
                string message = "Old DFU only supports Application upload";
                CallEvent(_onError, message);
                dfuRequests.resetSystem();
            }
        }

        /// <summary>
        /// Each receipt notification sends the next batch of up to PACKETS_NOTIFICATION_INTERVAL
        /// packets from the active file. Once writingPacketNumber reaches numberOfPackets, further
        /// notifications send nothing.
        /// </summary>
        private void processPacketNotification()
        {
            if (isStartingSecondFile)
            {

                if (fileRequests2.writingPacketNumber < fileRequests2.numberOfPackets)
                {
                    fileRequests2.writeNextPacket();

                }
            }
            else
            {

                if (fileRequests.writingPacketNumber < fileRequests.numberOfPackets)
                {
                    fileRequests.writeNextPacket();

                }
            }
        }

        /// <summary>
        /// Process the response from DFU
        /// </summary>
        private void processDFUResponse(byte[] data)
        {
            // The notification must hold at least three bytes, because setDFUResponseStruct
            // indexes bytes 0 to 2 and throws on shorter data.
            setDFUResponseStruct(data);

            // The first byte separates a response from a packet receipt notification, and any
            // other first byte is ignored.
            if (dfuResponse.responseCode == (byte)DfuOperations.RESPONSE)
            {
                processRequestedCode();
            }

            if (dfuResponse.responseCode == (byte)DfuOperations.PACKET_RECEIVED_NOTIFICATION)
            {

                processPacketNotification();
            }
        }

        /// <summary>
        /// parsing the response to match DFU spec
        /// </summary>
        private void setDFUResponseStruct(byte[] data)
        {
            // Byte 0 is the operation code, byte 1 the request being answered and byte 2 the
            // status. For a receipt notification, bytes 1-2 are read the same way but
            // processPacketNotification does not use them.
            dfuResponse.responseCode = data[0];
            dfuResponse.requestedCode = data[1];
            dfuResponse.responseStatus = data[2];
        }

        /// <summary>
        /// If Firmware Update fails, the System resets itselds to boot in DFU mode again
        /// </summary>
        public void cancelDFU()
        {
            // Only writes the reset request. The flags and file state here stay as they are until
            // the next performDFUOnFile.
            dfuRequests.resetSystem();
        }



        /// <summary>
        /// Reset the App to go into the bootloder mode
        /// </summary>
        public void setAppToBootloaderMode()
        {
            // Writes the start request with a fixed type byte, as built in resetAppToDFUMode.
            dfuRequests.resetAppToDFUMode();
        }

        #endregion

        #region Private Methods

        private void initParameters()
        {
            this.startTime = DateTime.Now;
            this.binFileSize = 0;
            isStartingSecondFile = false;
        }


        /// <summary>
        /// Each call creates a new instance and subscribes this object's handlers to it, replacing
        /// the previous fileRequests.
        /// </summary>
        private void initFirstFileOperations()
        {
            fileRequests = new FileOperations(bluetoothPeripheral);
            fileRequests.onAllPacketsTranferred += new GenericValueAction<FileOperations>(fileRequests_onAllPacketsTranferred);

            fileRequests.onError += new GenericValueAction<string>(fileRequests_onError);

            fileRequests.onFileOpened += new GenericValueAction<int>(fileRequests_onFileOpened);

            fileRequests.onTransferPercentage += new GenericValueAction<float>(fileRequests_onTransferPercentage);
        }


        /// <summary>
        /// Builds fileRequests2 with the same four handlers as the first file.
        /// </summary>
        private void initSecondFileOperations()
        {
            fileRequests2 = new FileOperations(bluetoothPeripheral);
            fileRequests2.onAllPacketsTranferred += new GenericValueAction<FileOperations>(fileRequests_onAllPacketsTranferred);

            fileRequests2.onError += new GenericValueAction<string>(fileRequests_onError);

            fileRequests2.onFileOpened += new GenericValueAction<int>(fileRequests_onFileOpened);

            fileRequests2.onTransferPercentage += new GenericValueAction<float>(fileRequests_onTransferPercentage);

        }

        /// <summary>
        /// The order matters. Receipt notifications are enabled and the receive request is sent
        /// before the first batch, because later batches are released only by those notifications.
        /// The two-second sleeps block whichever thread delivered the response that led here.
        /// </summary>
        private void startSendingFile()
        {
            dfuRequests.enablePacketNotification();
            Thread.Sleep(2000);

            dfuRequests.receiveFirmwareImage();
            Thread.Sleep(2000);

            fileRequests.writeNextPacket();
        }


        /// <summary>
        /// Maps a status to text for onError. Unmatched codes, including success, give "unknown
        /// Error".
        /// </summary>
        private string responseErrorMessage(DfuOperationStatus errorCode)
        {
            switch (errorCode)
            {
                case DfuOperationStatus.OPERATION_FAILED_RESPONSE:
                    return "Operation Failed";
                case DfuOperationStatus.OPERATION_INVALID_RESPONSE:
                    return "Invalid Response";
                case DfuOperationStatus.OPERATION_NOT_SUPPORTED_RESPONSE:
                    return "Operation Not Supported";
                case DfuOperationStatus.DATA_SIZE_EXCEEDS_LIMIT_RESPONSE:
                    return "Data Size Exceeds";
                case DfuOperationStatus.CRC_ERROR_RESPONSE:
                    return "CRC Error";
                default:
                    return "unknown Error";
            }
        }

        /// <summary>
        /// Responses to any other request code are ignored.
        /// </summary>
        private void processRequestedCode()
        {
            switch ((DfuOperations)dfuResponse.requestedCode)
            {
                case DfuOperations.START_DFU_REQUEST:

                    processStartDFUResponseStatus();
                    break;
                case DfuOperations.RECEIVE_FIRMWARE_IMAGE_REQUEST:

                    processReceiveFirmwareResponseStatus();
                    break;
                case DfuOperations.VALIDATE_FIRMWARE_REQUEST:

                    processValidateFirmwareResponseStatus();
                    break;
                case DfuOperations.INITIALIZE_DFU_PARAMETERS_REQUEST:

                    processInitPacketResponseStatus();
                    break;
            }
        }

        private void processStartDFUResponseStatus()
        {
            // Formatted before the status is checked, but used only on the failure branches.
            string message = string.Format("Error on StartDFU\\n Message: {0}", responseErrorMessage((DfuOperationStatus)dfuResponse.responseStatus));
            switch ((DfuOperationStatus)dfuResponse.responseStatus)
            {
                case DfuOperationStatus.OPERATION_SUCCESSFUL_RESPONSE:
                    {
                        // With a version characteristic, the init packet is sent first, and
                        // streaming waits for its successful answer in
                        // processInitPacketResponseStatus.
                        if (isVersionCharacteristicExist)
                        {
                            if (firmwareFileMetaData == null)
                            {
                               CallEvent(_onError, "No metafile in firmware file!!!");
                                dfuRequests.resetSystem();
                                return;
                            }
                            dfuRequests.sendInitPacket(firmwareFileMetaData);
                        }
                        else
                            startSendingFile();
                    }
                    break;

                case DfuOperationStatus.OPERATION_NOT_SUPPORTED_RESPONSE:
                    // Falls back at most once per performDFUOnFile call, since each start clears
                    // isPerformedOldDFU.
                    if (!isPerformedOldDFU)
                    {
                        // Uses the hex source when firmwareFile is set and the raw bytes
                        // otherwise.
                        if (firmwareFile != null)
                            performOldDFUOnFile(firmwareFile);
                        else
                            performOldDFUOnFile(binFileData);

                    }
                    else
                    {
                        CallEvent(_onError, message);
                        dfuRequests.resetSystem();
                    }
                    break;
                default:
                    CallEvent(_onError, message);
                    dfuRequests.resetSystem();
                    break;
            }
        }

        private void processInitPacketResponseStatus()
        {
            DfuOperationStatus responseStatus = (DfuOperationStatus)dfuResponse.responseStatus;
            if (responseStatus == DfuOperationStatus.OPERATION_SUCCESSFUL_RESPONSE)
            {
                startSendingFile();
            }
            else
            {
                string message = string.Format("Error on Init Packet\\n Message: {0}", responseErrorMessage(responseStatus));
                CallEvent(_onError, message);
                dfuRequests.resetSystem();
            }
        }


        private void processReceiveFirmwareResponseStatus()
        {
            DfuOperationStatus responseStatus = (DfuOperationStatus)dfuResponse.responseStatus;
            if (responseStatus == DfuOperationStatus.OPERATION_SUCCESSFUL_RESPONSE)
            {
                // A successful receive response moves on to validation, whose answer comes back
                // under VALIDATE_FIRMWARE_REQUEST.
                dfuRequests.validateFirmware();
            }
            else
            {
                string message = string.Format("Error on Receive Firmware Image\\n Message: {0}", responseErrorMessage(responseStatus));
                CallEvent(_onError, message);
                dfuRequests.resetSystem();
            }
        }

        private void processValidateFirmwareResponseStatus()
        {
            DfuOperationStatus responseStatus = (DfuOperationStatus)dfuResponse.responseStatus;
            if (responseStatus == DfuOperationStatus.OPERATION_SUCCESSFUL_RESPONSE)
            {
                // Activation is written before the time is taken and OnFinished is raised, so the
                // reported time includes that write.
                dfuRequests.activateAndReset();
                calculateDFUTime();
                CallEvent(_onFinished);
            }
            else
            {
                string message = string.Format("Error on Validate Firmware Request\\n Message: {0}", responseErrorMessage(responseStatus));
                CallEvent(_onError, message);
                dfuRequests.resetSystem();
            }
        }

        private void calculateDFUTime()
        {
            finishTime = DateTime.Now;
            // Truncated to whole seconds, so 95.8 s becomes 95.
            uploadTimeInSeconds = (int)finishTime.Subtract(startTime).TotalSeconds;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Only the softdevice-and-bootloader type goes on to a second file. The flag switches so
        /// later notifications feed fileRequests2, and its first batch is sent at once. After the
        /// second file, or for other types, this does nothing, and the upload waits for the receive
        /// response.
        /// </summary>
        void fileRequests_onAllPacketsTranferred(FileOperations value)
        {
            if (!isStartingSecondFile && dfuFirmwareType == DfuFirmwareTypes.SOFTDEVICE_AND_BOOTLOADER)
            {
                if (!isOneFileForSDAndBL)
                {
                    isStartingSecondFile = true;
                    fileRequests2.writeNextPacket();
                }
                else
                    isOneFileForSDAndBL = false;
            }
        }


        void fileRequests_onTransferPercentage(float value)
        {
            // Rounds down to a whole percent, so 0.4567 gives 45. An event is raised only when
            // that integer changes, but the raw fraction is what gets passed on.
            int percentage = (int)(value * 100);
            if (percentage != miLastTransferPercentage)
            {
                miLastTransferPercentage = percentage;
                CallEvent(_onTransferPercentage, value);
            }
        }


        void fileRequests_onFileOpened(int fileSizeOfBin)
        {
            // Adds each reported size to the total that initParameters reset.
            binFileSize += fileSizeOfBin;
        }


        void fileRequests_onError(string value)
        {
            // Forwards errors from either file to this object's onError subscribers.
            CallEvent(_onError, value);
        }

        #endregion

    }
}
