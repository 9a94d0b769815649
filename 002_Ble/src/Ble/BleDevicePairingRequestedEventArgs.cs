/*
 * Wraps a platform pairing request for subscribers of BleDevice.PairingRequested. A deferral is
 * taken at construction, and Complete releases it, so subscribers can answer after an await.
 */
using System;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace Sydenor.Ble
{
    public class BleDevicePairingRequestedEventArgs
    {
        private readonly DevicePairingRequestedEventArgs original;
        private readonly Deferral deferal;

        public BleDevicePairingRequestedEventArgs(DevicePairingRequestedEventArgs original)
        {
            this.original = original;
            deferal = original.GetDeferral();
            // Converted by numeric value into the library's own enum.
            PairingKind = (BleDevicePairingKinds)original.PairingKind;
        }

        public string DeviceId => original.DeviceInformation.Id;
        public BleDevicePairingKinds PairingKind { get;  }
        public string Pin => original.Pin;

        public void Accept(string pin = null)
        {
            // A null or empty pin uses the parameterless Accept.
            if (String.IsNullOrEmpty(pin))
            {
                original.Accept();
            } else
            {
                original.Accept(pin);
            }
        }

        /// <summary>
        /// Completes and disposes the deferral. It should be called once, after answering.
        /// </summary>
        public void Complete()
        {
            deferal.Complete();
            deferal.Dispose();
        }
    }
}
