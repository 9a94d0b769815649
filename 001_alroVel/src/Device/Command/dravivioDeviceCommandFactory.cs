/*
 * Builds commands that are ready to start. Each setter wraps its argument as the typed parameter
 * of a dravivioDeviceCommand<T> with the matching command type; the resistance-mode query carries
 * no parameter.
 */
namespace alroVel.Device.Command
{
    public static class dravivioDeviceCommandFactory
    {
        public static dravivioDeviceCommand SetPower(int power)
        {
            // The power is boxed into the base parameter field and read back as int through the
            // generic Parameter.
            return new dravivioDeviceCommand<int>(dravivioDeviceCommandType.SetPower, power);
        }
        public static dravivioDeviceCommand SetSlope(float slope)
        {
            return new dravivioDeviceCommand<float>(dravivioDeviceCommandType.SetSlope, slope);
        }

        public static dravivioDeviceCommand GetResistaceControlType()
        {
            return new dravivioDeviceCommand(dravivioDeviceCommandType.GetResistanceControlType);
        }

        public static dravivioDeviceCommand SetResistaceControlType(dravivioDeviceTrainerControlMode controMode)
        {
            return new dravivioDeviceCommand<dravivioDeviceTrainerControlMode>(dravivioDeviceCommandType.SetResistanceControlType, controMode);
        }


    }
}
