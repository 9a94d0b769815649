/*
 * Drives a BLE trainer controller: it filters recorded values, turns button notifications into
 * remote-control events, and writes target power and display speed. Every incoming notification
 * runs the session logic in ReceiveData. That logic reads the session key and sends one
 * AES-encrypted initial command built from it. It rereads the key more than 10 seconds after the
 * last successful read, and otherwise pushes target power or speed at most once per second.
 * StartCommand only stores targetPower and displaySpeed, and SendTargetPower picks them up on
 * later notifications. A changed key clears initialCommand, so the encrypted command is sent again
 * before further power or speed writes.
 */
using Kinetic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using alroVel.Device.Command;

namespace alroVel.Device.BLE
{
    public class KettlerBleController : BleDeviceController, dravivioIDeviceRemoteControl
    {
        private readonly byte[] KETTLER_SECRET = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Set once the encrypted initial command has been written for the current session key. It
        /// is cleared on disconnect and when a new key is seen, and SendTargetPower runs only while
        /// it is set.
        /// </summary>
        private bool initialCommand = false;
        /// <summary>
        /// Guards SendInitialCommand against overlapping writes. It is checked and set under
        /// lock(this), and the background write task clears it whether or not the write succeeds.
        /// </summary>
        private bool commandRunning = false;

        /// <summary>
        /// Bytes read from the session-key characteristic, null until a read succeeds. Its first
        /// two bytes feed the initial command and are what the 10-second recheck compares.
        /// </summary>
        private byte[] session_key = null;
        /// <summary>
        /// Passed as the second argument to every session-key read. It is true at start and after a
        /// successful read, and false after a failed read.
        /// </summary>
        private bool session_clear = true;
        private Random random = new Random();

        /// <summary>
        /// Set by SetDislaySpeed and written, scaled by 36, in SendSpeedValue.
        /// </summary>
        private float displaySpeed = 0f;
        /// <summary>
        /// Target watts, default 100, sent by SendTargetPower as a little-endian 16-bit value.
        /// </summary>
        private int targetPower = 100;

        /// <summary>
        /// Throttle stamp for SendInitialCommand. It is set both when a key is read and when the
        /// command is sent, so the first send waits at least 5 seconds after the key read.
        /// </summary>
        private DateTime lastSecretSet = DateTime.MinValue;
        /// <summary>
        /// Throttle stamp for SendTargetPower. A button notification resets it to MinValue so the
        /// next write goes out without waiting.
        /// </summary>
        private DateTime lastTargetSend = DateTime.MinValue;
        /// <summary>
        /// Time of the last successful session-key read; it drives the 10-second recheck in
        /// ReceiveData.
        /// </summary>
        private DateTime lastSessionCheck = DateTime.MinValue;

        /// <summary>
        /// Counter that makes SendTargetPower alternate between the power and speed
        /// characteristics.
        /// </summary>
        private int sendType = 0;

        public KettlerBleController(BleDeviceBase device) : base(device)
        {

        }



        protected override void RecordData(dravivioAttributeValue[] values, ReaderSource source)
        {
            // Drops every Speed value and any Power value below 10 before recording. For example,
            // Power 8 is discarded and Power 12 passes; all other attributes reach the base
            // unchanged.
            base.RecordData(values.Where(x => x.Attribute != dravivioAttribute.Speed && !(x.Attribute == dravivioAttribute.Power && x.Value < 10)).ToArray(), source);
        }

        override public dravivioDeviceCommandType[] GetSupportedCommands()
        {
            var cmds = new List<dravivioDeviceCommandType>();
            cmds.AddRange(base.GetSupportedCommands());
            cmds.AddRange(new dravivioDeviceCommandType[] {
                dravivioDeviceCommandType.SetPower,
                dravivioDeviceCommandType.GetResistanceControlType,
                dravivioDeviceCommandType.SupportGearing,
                dravivioDeviceCommandType.SetDislaySpeed
            }
            );


            return cmds.ToArray();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            // Returns false if the base rejects the command. The cases below return false only for
            // a null parameter or for SetSlope, and types with no case here still return true.
            if (!base.StartCommand(cmd))
            {
                return false;
            }
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetPower:
                    if (cmd.Parameter == null)
                    {
                        return false;
                    }
                    // Only stores the value. SendTargetPower writes it on a later notification, on
                    // alternating one-second slots.
                    if (targetPower != ((int)cmd.Parameter))
                    {
                        targetPower = (int)cmd.Parameter;
                    }
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
                case dravivioDeviceCommandType.SetDislaySpeed:
                    // Stores the speed without finishing the command; the cast requires a boxed
                    // float parameter.
                    displaySpeed = (float)cmd.Parameter;
                    break;
                case dravivioDeviceCommandType.SetSlope:
                    // Slope control is refused by returning false.
                    return false;
                case dravivioDeviceCommandType.GetResistanceControlType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, dravivioDeviceTrainerControlMode.PowerControl));
                    break;
                case dravivioDeviceCommandType.SetResistanceControlType:
                    if (cmd.Parameter == null)
                    {
                        return false;
                    }
                    // Only PowerControl succeeds. Any other mode finishes with a false result
                    // while StartCommand still returns true.
                    if((dravivioDeviceTrainerControlMode)cmd.Parameter != dravivioDeviceTrainerControlMode.PowerControl)
                    {
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(false));
                    }
                    else
                    {
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    }
                    
                    break;
                case dravivioDeviceCommandType.SupportGearing:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<bool>(true, true));
                    break;
            }

            return true;
        }

        public override void DeviceDisconnected()
        {
            base.DeviceDisconnected();
            // Clears session state so the first notification after reconnecting reads a fresh key
            // and resends the initial command.
            initialCommand = false;
            session_key = null;
            session_clear = true;
            lastSecretSet = DateTime.MinValue;
            lastSecretSet = DateTime.MinValue;
        }

        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            base.ReceiveData(characteristic, data);

            // Button notification; the decoding below reads bytes 0 to 5, so the payload must hold
            // at least six bytes.
            if (characteristic == BleApi.GUID_CHAR_KETTLER_Buttons)
            {

                if (onRemoteControlAction != null)
                {

                    // Values below 127 fire that many Right actions; for example, 3 fires three.
                    if (data[0] < 127)
                    {
                        for (int _i = 0; _i < data[0]; _i++)
                        {
                            onRemoteControlAction.Call(this, RemoteControlActionType.Right);
                        }
                    }
                    else
                    {
                        // Values from 127 up count down from 0xFF and fire 256 minus the value
                        // Left actions; for example, 0xFE fires two and 0xFF fires one.
                        for (int _i = 0xFF; _i >= data[0]; _i--)
                        {
                            onRemoteControlAction.Call(this, RemoteControlActionType.Left);
                        }
                    }

                    // Bytes 1, 2 and 3 fire Middle, LeftLong and RightLong that many times each.
                    for (int _i = 0; _i < data[1]; _i++)
                    {
                        onRemoteControlAction.Call(this, RemoteControlActionType.Middle);
                    }

                    for (int _i = 0; _i < data[2]; _i++)
                    {
                        onRemoteControlAction.Call(this, RemoteControlActionType.LeftLong);
                    }

                    for (int _i = 0; _i < data[3]; _i++)
                    {
                        onRemoteControlAction.Call(this, RemoteControlActionType.RightLong);
                    }

                    // Bytes 4 and 5 each fire at most one step: Right when below 127, Left
                    // otherwise, and nothing when zero.
                    if (data[4] != 0)
                    {
                        if (data[4] < 127)
                        {
                            onRemoteControlAction.Call(this, RemoteControlActionType.Right);
                        }
                        else
                        {
                            onRemoteControlAction.Call(this, RemoteControlActionType.Left);
                        }

                    }

                    if (data[5] != 0)
                    {
                        if (data[5] < 127)
                        {
                            onRemoteControlAction.Call(this, RemoteControlActionType.Right);
                        }
                        else
                        {
                            onRemoteControlAction.Call(this, RemoteControlActionType.Left);
                        }

                    }

                    // Lets the next SendTargetPower call bypass its one-second throttle.
                    lastTargetSend = DateTime.MinValue;
                }

            }


            // get session key
            if (session_key == null)
            {

                // Retried on each notification until a read returns data. Success stamps both
                // timers and sets session_clear, while failure clears it for the next attempt.
                session_key = WaitForCharacteristicData(BleApi.GUID_CHAR_KETTLER_Session_Key, session_clear);
                if (session_key != null)
                {
                    lastSecretSet = DateTime.Now;
                    lastSessionCheck = DateTime.Now;

                    session_clear = true;
                }
                else
                {
                    session_clear = false;
                }
            }


            // Attempted on every notification until the write succeeds; SendInitialCommand applies
            // its own 5-second and in-flight checks.
            if (!initialCommand)
            {
                if (session_key != null)
                {
                    SendInitialCommand();
                }
            }

            // Check if new
            if (DateTime.Now.Subtract(lastSessionCheck).TotalSeconds > 10)
            {
                var new_k = WaitForCharacteristicData(BleApi.GUID_CHAR_KETTLER_Session_Key, session_clear);
                session_clear = false;
                if (new_k != null)
                {
                    lastSessionCheck = DateTime.Now;
                    session_clear = true;

                    // A change in either of the first two bytes counts as a new session. The key
                    // is replaced, initialCommand is cleared, and the method returns so the
                    // initial command is redone before power is sent. Matching bytes only refresh
                    // the timer.
                    if (session_key == null || session_key[0] != new_k[0] || session_key[1] != new_k[1])
                    {
                        session_key = new_k;
                        initialCommand = false;
                        return;
                    }
                }
            }
            else if (initialCommand)
            {
                // Reached only when no recheck is due and the initial command has been written.
                SendTargetPower();
            }
        }

        byte[] encrypt(byte[] input, byte[] key)
        {
            // AES with a 128-bit key in ECB mode and PKCS7 padding, so the key must be 16 bytes.
            // The 6-byte input used here pads to one block, giving 16 bytes of output, and ECB
            // ignores the IV.
            var _aes = new AesManaged();
            _aes.KeySize = 128;
            _aes.Key = key;
            _aes.BlockSize = 128;
            _aes.Mode = CipherMode.ECB;
            _aes.Padding = PaddingMode.PKCS7;
            return _aes.CreateEncryptor(_aes.Key, _aes.IV).TransformFinalBlock(input, 0, input.Length);
        }

        private void SendInitialCommand()
        {

            // At most one attempt per 5 seconds since the last key read or send.
            if (DateTime.Now.Subtract(lastSecretSet).TotalSeconds < 5)
            {
                return;
            }

            // Check-and-set under the lock, so two notifications cannot start overlapping writes.
            lock (this)
            {
                if (commandRunning)
                {
                    return;
                }
                commandRunning = true;
            }

            lastSecretSet = DateTime.Now;
            // Plain block: 0x00, 0x01, then the first two session-key bytes in swapped order, then
            // two random bytes. Random.Next(0, 255) yields 0 to 254.
            byte[] k_plain = new byte[6];
            k_plain[0] = 0x00;
            k_plain[1] = 0x01;
            k_plain[2] = session_key[1];
            k_plain[3] = session_key[0];
            k_plain[4] = (byte)random.Next(0, 255);
            k_plain[5] = (byte)random.Next(0, 255);

            var data = encrypt(k_plain, KETTLER_SECRET);

            // The write runs off the calling thread without response. initialCommand is set only
            // when the write reports success, and commandRunning is released in both outcomes.
            Task.Run(() =>
            {

                if (!Device.WriteCharacteristicData(BleApi.GUID_CHAR_KETTLER_Secured_Command, data, withResponse: false))
                {
                    commandRunning = false;
                    return;

                }


                commandRunning = false;
                initialCommand = true;
                return;
            });
        }

        /// <summary>
        /// Send Speed Value
        /// </summary>
        private void SendSpeedValue()
        {
            // Multiplies displaySpeed by 36 and truncates, then writes the result as two
            // little-endian bytes. For example, 8.5 gives 306, sent as 0x32 0x01; bits above 16
            // are lost.
            int shit = (int)(displaySpeed * 36);
            byte[] data = new byte[2];
            data[0] = (byte)(shit & 0xFF);
            data[1] = (byte)((shit >> 8) & 0xFF);
            Device.WriteCharacteristicData(BleApi.GUID_CHAR_KETTLER_Speed, data);
        }

        private void SendTargetPower()
        {
            // At most one write per second.
            if (DateTime.Now.Subtract(lastTargetSend).TotalSeconds < 1)
            {
                return;
            }
            lastTargetSend = DateTime.Now;


            // Incremented before the test, so the first call (1) sends target power, the second
            // sends speed, and so on. Each value is refreshed about every two seconds.
            sendType++;

            if (sendType % 2 == 0)
            {
                SendSpeedValue();
            }
            else
            {
                byte[] data = new byte[2];
                // Little-endian 16-bit watts; for example, 300 becomes 0x2C 0x01.
                data[0] = (byte)(targetPower & 0xFF);
                data[1] = (byte)((targetPower >> 8) & 0xFF);


                Device.WriteCharacteristicData(BleApi.GUID_CHAR_KETTLER_Target_Power, data);
            }

        }

        /// <summary>
        /// Subscribers are added to the weak event that the button handler in ReceiveData calls.
        /// </summary>
        public event RemoteControlAction OnRemoteControlAction
        {
            add { onRemoteControlAction += value; }
            remove { onRemoteControlAction -= value; }
        }

        protected dravivioWeakEvent<RemoteControlAction> onRemoteControlAction = new dravivioWeakEvent<RemoteControlAction>();
    }

}
