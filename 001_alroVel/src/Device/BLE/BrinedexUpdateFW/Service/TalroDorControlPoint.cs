using System;

namespace alroVel.Device.BLE.BrinedexUpdateFW.Service
{
    /// <summary>
    /// Commands of the TalroDor control point; the value is the command code the device echoes in its answer.
    /// </summary>
    public enum CommandEnum
    {
        GetBDA = 0xF9,
        Bootloader_RadioDFU = 0xFA,
        Bootloader_Host = 0xFB
    }

    public class ControlPointMessage
    {
        public byte[] packet;
    }

    /// <summary>
    /// Messages of the TalroDor control point: request type (1 byte), payload length (1 byte), command code (uint16) and
    /// the payload. The answer has the same layout with the code of the command it answers.
    /// </summary>
    public static class TalroDorControlPoint
    {
        public const byte REQUEST = 0x01;

        public static ControlPointMessage controlPointCommand(CommandEnum command, byte[] payload)
        {
            // A null payload is sent as an empty one with length 0.
            payload = payload ?? new byte[0];
            var packet = new byte[4 + payload.Length];
            packet[0] = REQUEST;
            // The payload length takes one byte, so a payload must be at most 255 bytes.
            packet[1] = (byte)payload.Length;
            // The code goes little-endian: Bootloader_Host 0xFB gives FB 00.
            packet[2] = (byte)((int)command & 0xff);
            packet[3] = (byte)((int)command >> 8);
            Array.Copy(payload, 0, packet, 4, payload.Length);
            return new ControlPointMessage { packet = packet };
        }

        /// <summary>
        /// Restarts the device with the given address into its bootloader.
        /// </summary>
        public static ControlPointMessage bootloaderCommand(byte[] bda, CommandEnum command)
        {
            // The device address is the command's payload.
            return controlPointCommand(command, bda);
        }
    }
}
