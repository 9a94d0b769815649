// Stands in for the Kinetic SDK (KineticSDK, SmartControl, InRide). The SDK decodes the Kinetic trainers' power and
// configuration characteristics and builds their control-point commands; this stand-in reads and writes a plain layout
// of its own (little-endian, speeds in 0.01 km/h, times in ms, given in s) and ignores the system id the real data depends on:
//   SmartControl power data:  power (uint16, W), speed (uint16), cadence (uint8, rpm)
//   SmartControl config data: calibration state (uint8), calibration threshold speed (uint16), spin-down time (uint16)
//   InRide power data:        power, speed, cadence as above, sensor state (uint8), calibration result (uint8),
//                             last spin-down time (uint16), pro flywheel (uint8, 0 or 1)
//   commands:                 a command byte (1 ERG, 2 SIM, 3 start calibration, 4 stop calibration), then its values
using System;

namespace Kinetic
{
    public static class KineticSDK
    {
        public static string Key { get; private set; }

        public static void launch(string key)
        {
            Key = key;
        }
    }

    internal static class Command
    {
        public const byte Erg = 1;
        public const byte Simulation = 2;
        public const byte StartCalibration = 3;
        public const byte StopCalibration = 4;

        public static byte[] Build(byte command, params short[] values)
        {
            var data = new byte[1 + values.Length * 2];
            data[0] = command;
            for (int i = 0; i < values.Length; i++)
            {
                BitConverter.GetBytes(values[i]).CopyTo(data, 1 + i * 2);
            }
            return data;
        }
    }

    public static class SmartControl
    {
        public enum ControlMode
        {
            ERG,
            SIM
        }

        public enum CalibrationState
        {
            INIT,
            WARMING_UP,
            RIDER_REQUESTED,
            IN_PROGRESS,
            PASSED,
            FAILED
        }

        public class PowerData
        {
            public int power;
            public double speedKPH;
            public int cadenceRPM;
        }

        public class ConfigData
        {
            public CalibrationState calibrationState;
            public double calibrationThresholdKPH;
            public double spindownTime;
        }

        public static PowerData ProcessPowerData(byte[] data, byte[] systemID)
        {
            return new PowerData
            {
                power = BitConverter.ToUInt16(data, 0),
                speedKPH = BitConverter.ToUInt16(data, 2) / 100.0,
                cadenceRPM = data[4]
            };
        }

        public static ConfigData ProcessConfigData(byte[] data)
        {
            return new ConfigData
            {
                calibrationState = (CalibrationState)data[0],
                calibrationThresholdKPH = BitConverter.ToUInt16(data, 1) / 100.0,
                spindownTime = BitConverter.ToUInt16(data, 3) / 1000.0
            };
        }

        public static byte[] SetErgModeCommandData(ushort watts)
        {
            return Command.Build(Command.Erg, (short)watts);
        }

        /// <summary>
        /// Weight in kg (0.01), rolling and wind resistance coefficients (0.0001 and 0.01), grade in % (0.01), wind in m/s (0.01).
        /// </summary>
        public static byte[] SetSimulationModeCommandData(float weight, float rollingResistance, float windResistance, float grade, float windSpeed)
        {
            return Command.Build(Command.Simulation, (short)(weight * 100), (short)(rollingResistance * 10000),
                (short)(windResistance * 100), (short)(grade * 100), (short)(windSpeed * 100));
        }

        public static byte[] StartCalibrationCommandData(bool brakeCalibration)
        {
            return Command.Build(Command.StartCalibration, (short)(brakeCalibration ? 1 : 0));
        }

        public static byte[] StopCalibrationCommandData(bool brakeCalibration)
        {
            return Command.Build(Command.StopCalibration, (short)(brakeCalibration ? 1 : 0));
        }
    }

    public static class InRide
    {
        public enum SensorState
        {
            Idle,
            InitialSpindown,
            MeasureSpinDown,
            Measuring
        }

        public enum SensorCalibrationResult
        {
            Succesful,
            Failed_Spindown_Too_Short,
            Failed_Too_Few_Pulses,
            Failed_Too_Many_Pulses,
            Failed_Generic
        }

        public class PowerData
        {
            public int power;
            public double speedKPH;
            public int cadenceRPM;
            public SensorState state;
            public SensorCalibrationResult calibrationResult;
            public double lastSpindownResultTime;
            public bool proFlywheel;
        }

        public static PowerData ProcessPowerData(byte[] data, byte[] systemID)
        {
            return new PowerData
            {
                power = BitConverter.ToUInt16(data, 0),
                speedKPH = BitConverter.ToUInt16(data, 2) / 100.0,
                cadenceRPM = data[4],
                state = (SensorState)data[5],
                calibrationResult = (SensorCalibrationResult)data[6],
                lastSpindownResultTime = BitConverter.ToUInt16(data, 7) / 1000.0,
                proFlywheel = data[9] != 0
            };
        }

        public static byte[] StartCalibrationCommandData(byte[] systemID)
        {
            return Command.Build(Command.StartCalibration);
        }

        public static byte[] StopCalibrationCommandData(byte[] systemID)
        {
            return Command.Build(Command.StopCalibration);
        }
    }
}
