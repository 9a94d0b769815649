using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace alroVel.Device.PedalData
{
    public class dravivioPedalDataParseException : Exception
    {
        public dravivioPedalDataParseException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The info packet: type (1 byte), crank angle at the start of the revolution in degrees (uint16), the rest as sent.
    /// </summary>
    public class dravivioPedalDataInfoPacket
    {
        public dravivioPedalDataInfoPacket(byte[] data)
        {
            Data = data;
            CrankAngleStart = BitConverter.ToUInt16(data, 1);
        }

        public byte[] Data { get; private set; }

        public double CrankAngleStart { get; private set; }
    }

    /// <summary>
    /// A curve over one revolution as a Fourier series: type (1 byte), decimal exponent (sbyte) and 9 int16 coefficients
    /// a0, a1, b1, ... a4, b4: value(x) = (a0 + sum(ak cos kx + bk sin kx)) * 10^exponent.
    /// </summary>
    public class dravivioPedalDataCoefficientsPacket
    {
        public const int COEFFICIENTS_COUNT = 9;

        protected dravivioPedalDataCoefficientsPacket()
        {
        }

        public dravivioPedalDataCoefficientsPacket(byte[] data)
        {
            Type = (dravivioPedalDataPacketType)data[0];
            double scale = Math.Pow(10, (sbyte)data[1]);
            Coefficients = Enumerable.Range(0, COEFFICIENTS_COUNT).Select(i => BitConverter.ToInt16(data, 2 + 2 * i) * scale).ToArray();
        }

        public dravivioPedalDataPacketType Type { get; protected set; }

        public double[] Coefficients { get; protected set; }

        /// <summary>
        /// The curve at count points evenly spread over a revolution, starting at the angle (rad).
        /// </summary>
        public virtual double[] TransformCoeffs(double angle, int count)
        {
            var result = new double[count];
            for (int i = 0; i < count; i++)
            {
                double x = angle + 2 * Math.PI * i / count;
                double value = Coefficients[0];
                for (int k = 1; 2 * k < COEFFICIENTS_COUNT; k++)
                {
                    value += Coefficients[2 * k - 1] * Math.Cos(k * x) + Coefficients[2 * k] * Math.Sin(k * x);
                }
                result[i] = value;
            }
            return result;
        }
    }

    /// <summary>
    /// A curve scaled by a factor.
    /// </summary>
    public class dravivioPedalDataCoefficientsPacketScaled : dravivioPedalDataCoefficientsPacket
    {
        public dravivioPedalDataCoefficientsPacketScaled(dravivioPedalDataCoefficientsPacket source, double scale)
        {
            Type = source.Type;
            Coefficients = source.Coefficients.Select(c => c * scale).ToArray();
        }
    }

    /// <summary>
    /// The raw packets of one revolution as received over BLE, as they are stored with the activity.
    /// </summary>
    public class dravivioBlePedalDataPacket
    {
        public dravivioBlePedalDataPacket(IEnumerable<byte[]> packets, DateTime time)
        {
            Data = packets.SelectMany(p => p).ToArray();
            Time = time;
        }

        public byte[] Data { get; private set; }

        public DateTime Time { get; private set; }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(Time.ToUniversalTime().Ticks);
            writer.Write((short)Data.Length);
            writer.Write(Data);
        }
    }
}
