/*
 * Builds ten simulated pedal revolutions, each as one byte array: an info packet followed by
 * tangential force, radial force and pedal angle coefficient packets. These use the layout that
 * the dravivioPedalDataInfoPacket and dravivioPedalDataCoefficientsPacket constructors read back.
 */
using alroVel.Device.PedalData;
using System;
using System.Collections.Generic;
using System.IO;

namespace alroVel.Device.Mock
{
    /// <summary>
    /// Pedal data revolutions of a simulated pedal at 300 W, in the raw layout of dravivioPedalDataPacket.
    /// </summary>
    public static class dravivioDeviceMockPedalData
    {
        private const int SAMPLES = 10;

        public static List<byte[]> GetData()
        {
            var data = new List<byte[]>();
            for (int i = 0; i < SAMPLES; i++)
            {
                using (var stream = new MemoryStream())
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write((byte)dravivioPedalDataPacketType.Info);
                    // Start angles step by 36 degrees, giving 0, 36, … 324 across the ten samples.
                    writer.Write((ushort)(i * 36));
                    // Zero padding that brings the info packet to INFO_LENGTH bytes, since the
                    // type byte and the angle already take three.
                    writer.Write(new byte[dravivioPedalDataPacket.INFO_LENGTH - 3]);
                    // forces in 0.1 N, angle in 0.1 deg: a0, a1, b1, a2, b2, ...
                    WriteCoefficients(writer, dravivioPedalDataPacketType.TangentialForce, 1500 + 10 * i, 200, 1200, -300, 50);
                    WriteCoefficients(writer, dravivioPedalDataPacketType.RadialForce, 400 - 5 * i, 900, -150, 100, 80);
                    WriteCoefficients(writer, dravivioPedalDataPacketType.PedalAngle, 0, 150, 100, 20, 10);
                    data.Add(stream.ToArray());
                }
            }
            return data;
        }

        private static void WriteCoefficients(BinaryWriter writer, dravivioPedalDataPacketType type, params int[] coefficients)
        {
            writer.Write((byte)type);
            // Exponent −1 makes the reader scale every coefficient by 0.1, so sample 0's
            // tangential a0 of 1500 reads back as 150.0.
            writer.Write(unchecked((byte)(sbyte)-1));
            for (int i = 0; i < dravivioPedalDataCoefficientsPacket.COEFFICIENTS_COUNT; i++)
            {
                // Coefficients not passed are written as zero, so each packet always holds
                // COEFFICIENTS_COUNT int16 values: 2 + 18 bytes.
                writer.Write((short)(i < coefficients.Length ? coefficients[i] : 0));
            }
        }
    }
}
