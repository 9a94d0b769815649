/*
 * Lists the commands a device can be asked to carry out: setting power or slope, resistance
 * control, zeroing, crank length, roll-down calibration, and reading battery, identity and
 * sensor-location fields. It also declares the two callback shapes, one for sending a command to a
 * device and one for receiving its result.
 */
namespace alroVel.Device.Command
{
    /// <summary>
    /// Types of device commands, could be overlap with dravivioDeviceAttributeType
    /// </summary>
    public enum dravivioDeviceCommandType
    { 
        SetPower,
        SetSlope,
        GetResistanceControlType,
        SetResistanceControlType,
        SupportGearing,
        GetAutoZeroSupport,
        GetAutoZero,
        SetAutoZero,
        SetManualZeroSupport,
        SetManualZero,
        GetCrankLength,
        SetCrankLength,
        StartRollDownCalibration,
        StopRollDownCalibration,
        GetRollDownCalibrationStatus,
        GetRollDownCalibrationRequiredSpeed,
        GetRollDownCalibrationTimeToFinish,
        GetRollDownCalibrationRequiredTime,
        GetRollDownCalibrationSpeed,
        GetRollDownCalibrationFailInstruction,
        GetRollDownCalibrationType,
        GetRollDownCalibrationRollDownTime,
        GetBatteryStatus,
        GetManufacturerName,
        GetModelNumber,
        GetSerialNumber,
        GetHardwareRevision,
        GetSoftwareRevision,
        GetFirmwareRevision,
        GetPnP_ID,
        GetBDA,
        GetSensorLocation,
        SetDislaySpeed,
    }

    /// <summary>
    /// Both callbacks get the device along with the command or result, so a handler can match each
    /// answer to the device it came from.
    /// </summary>
    public delegate void dravivioDeviceCommandAction(dravivioDevice dev, dravivioDeviceCommand cmd);
    public delegate void dravivioDeviceCommandResultAction(dravivioDevice dev, dravivioDeviceCommandResult result);
}
