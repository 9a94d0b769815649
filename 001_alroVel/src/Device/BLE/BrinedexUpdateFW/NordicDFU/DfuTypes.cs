namespace alroVel.Device.BLE.BrinedexUpdateFW.NordicDFU
{
    /// <summary>
    /// The image types of Nordic's (legacy) DFU: the value the Start DFU request carries.
    /// </summary>
    public enum DfuFirmwareTypes : byte
    {
        /// <summary>
        /// Each value is the image type the Start DFU request carries, as named.
        /// </summary>
        SOFTDEVICE = 1,
        BOOTLOADER = 2,
        SOFTDEVICE_AND_BOOTLOADER = 3,
        APPLICATION = 4
    }

    /// <summary>
    /// The op codes of the DFU control point: requests, the response and the packet receipt notification.
    /// </summary>
    public enum DfuOperations : byte
    {
        START_DFU_REQUEST = 1,
        INITIALIZE_DFU_PARAMETERS_REQUEST = 2,
        RECEIVE_FIRMWARE_IMAGE_REQUEST = 3,
        VALIDATE_FIRMWARE_REQUEST = 4,
        ACTIVATE_IMAGE_RESET_REQUEST = 5,
        RESET = 6,
        PACKET_RECEIVED_NOTITICATION_REQUEST = 8,
        /// <summary>
        /// The op code of an answer to a request; DFUResponse.responseCode holds it.
        /// </summary>
        RESPONSE = 0x10,
        PACKET_RECEIVED_NOTIFICATION = 0x11
    }

    /// <summary>
    /// The result of a request in the control point's response.
    /// </summary>
    public enum DfuOperationStatus : byte
    {
        /// <summary>
        /// Success is 1 here, while the MSP430 and Joule GPS+ answers use 0 for success.
        /// </summary>
        OPERATION_SUCCESSFUL_RESPONSE = 1,
        OPERATION_INVALID_RESPONSE = 2,
        OPERATION_NOT_SUPPORTED_RESPONSE = 3,
        DATA_SIZE_EXCEEDS_LIMIT_RESPONSE = 4,
        CRC_ERROR_RESPONSE = 5,
        OPERATION_FAILED_RESPONSE = 6
    }

    /// <summary>
    /// A notification of the control point: response op code, the request it answers and its status.
    /// </summary>
    public struct DFUResponse
    {
        /// <summary>
        /// Compared with DfuOperations, the request's DfuOperations value and DfuOperationStatus,
        /// in this order.
        /// </summary>
        public byte responseCode;
        public byte requestedCode;
        public byte responseStatus;
    }
}
