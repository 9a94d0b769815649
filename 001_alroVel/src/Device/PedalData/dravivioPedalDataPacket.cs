/*
 * Parses one block of advanced pedal data into an info packet and up to three coefficient packets,
 * for tangential force, radial force and pedal angle. The public constructor takes a BLE packet's
 * Data and Time, while Parse stamps raw bytes with the current time. Both go through the private
 * constructor, which checks the length and the leading type byte, then cuts the rest into 20 byte
 * blocks and assigns each block by its type. IsValid then reports whether the result is complete
 * and recent enough to use.
 */
using System;
using System.Linq;

namespace alroVel.Device.PedalData
{
    public enum dravivioPedalDataPacketType
    { 
        Info = 0,
        TangentialForce = 0x11,
        RadialForce = 0x12,
        PedalAngle = 0x14
    }

    /// <summary>
    /// One revolution of advanced pedal data: the info packet and the force and angle curves as Fourier coefficients.
    /// Raw layout: a 13 byte info packet followed by 20 byte coefficient packets, each starting with its type.
    /// </summary>
    public class dravivioPedalDataPacket
    {
        public const int INFO_LENGTH = 13;
        public const int COEFFICIENTS_LENGTH = 20;

        public dravivioPedalDataInfoPacket Info { get; set; }

        public dravivioPedalDataCoefficientsPacket TangentialForce { get; set; }

        public dravivioPedalDataCoefficientsPacket RadialForce { get; set; }

        public dravivioPedalDataCoefficientsPacket PedalAngle { get; set; }

        public DateTime Time { get; private set; }

        /// <summary>
        /// False when the packet is too old to show.
        /// </summary>
        public bool IsValid
        {
            // Pedal angle is optional. The packet counts as valid only when it has info,
            // tangential and radial parts and its age is below the shared attribute validity
            // window.
            get { return Info != null && TangentialForce != null && RadialForce != null && DateTime.Now.Subtract(Time) < dravivioDeviceAttributeValue.VALID_TIME; }
        }

        public dravivioPedalDataPacket(dravivioBlePedalDataPacket blePacket) : this(blePacket.Data, blePacket.Time)
        {
        }

        private dravivioPedalDataPacket(byte[] data, DateTime time)
        {
            Time = time;
            // Example: 13 bytes (info only), 33 bytes and 73 bytes (info plus three blocks) pass,
            // but 40 fails because 27 is not a multiple of 20. A null array also fails here, and
            // its length then prints as empty in the message.
            if (data == null || data.Length < INFO_LENGTH || (data.Length - INFO_LENGTH) % COEFFICIENTS_LENGTH != 0)
            {
                throw new dravivioPedalDataParseException($"wrong length of pedal data {data?.Length}");
            }
            // Only the first block's type is checked here; every later block is checked by the
            // switch below.
            if (data[0] != (byte)dravivioPedalDataPacketType.Info)
            {
                throw new dravivioPedalDataParseException("pedal data does not start with the info packet");
            }
            Info = new dravivioPedalDataInfoPacket(data.Take(INFO_LENGTH).ToArray());
            // i starts at 13 and steps by 20, so for 73 bytes the blocks start at 13, 33 and 53.
            for (int i = INFO_LENGTH; i < data.Length; i += COEFFICIENTS_LENGTH)
            {
                var coeffs = new dravivioPedalDataCoefficientsPacket(data.Skip(i).Take(COEFFICIENTS_LENGTH).ToArray());
                // A repeated type overwrites the earlier block of that type. A block of type Info
                // or of any unlisted type aborts the whole parse.
                switch (coeffs.Type)
                {
                    case dravivioPedalDataPacketType.TangentialForce:
                        TangentialForce = coeffs;
                        break;
                    case dravivioPedalDataPacketType.RadialForce:
                        RadialForce = coeffs;
                        break;
                    case dravivioPedalDataPacketType.PedalAngle:
                        PedalAngle = coeffs;
                        break;
                    default:
                        throw new dravivioPedalDataParseException($"unknown pedal data packet type {coeffs.Type}");
                }
            }
        }

        public static dravivioPedalDataPacket Parse(byte[] data)
        {
            // Stamping with DateTime.Now makes IsValid measure age from the moment of parsing.
            return new dravivioPedalDataPacket(data, DateTime.Now);
        }
    }
}
