/*
 * Simulates a handheld remote control that always reports Connected. From a OneTickTimer started
 * in the constructor, it raises one of five button actions, picked at random, through its event.
 */
using alroVel.Threading;
using System;

namespace alroVel.Device.Mock
{
    public class dravivioDeviceMockRemoteControl : dravivioDevice, dravivioIDeviceRemoteControl
    {
        public event RemoteControlAction OnRemoteControlAction
        {
            add { _onRemoteControlAction += value; }
            remove { _onRemoteControlAction -= value; }
        }

        protected dravivioWeakEvent<RemoteControlAction> _onRemoteControlAction;

        public override dravivioDeviceConnectionStatus ConnectionStatus
        {
            get
            {
                return dravivioDeviceConnectionStatus.Connected;
            }
        }

        /// <summary>
        /// Does nothing; ConnectionStatus stays Connected regardless.
        /// </summary>
        public override void Disconnect()
        {

        }

        public override dravivioDeviceMainType MainType
        {
            get { return dravivioDeviceMainType.Mock; }
        }

        alroVel.Threading.OneTickTimer tmrClick;
        private Random random = new Random();
        public dravivioDeviceMockRemoteControl(dravivioDeviceInfo info) : base()
        {

            // The info is stored directly in devInfo; the parameterless constructor passes null
            // here.
            this.devInfo = info;

            this.tmrClick = new OneTickTimer(this.RenderClick, 1500);
            this.tmrClick.Start(0);
        }

        protected void RenderClick(object state)
        {
            // Next(0, 5) returns 0 to 4 with equal odds, so each of Right, RightLong, Left,
            // LeftLong and Middle comes up about one time in five.
            switch (this.random.Next(0, 5))
            {
                case 0:
                    this.CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Right);
                    break;
                case 1:
                    this.CallEvent(_onRemoteControlAction, this, RemoteControlActionType.RightLong);
                    break;
                case 2:
                    this.CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Left);
                    break;
                case 3:
                    this.CallEvent(_onRemoteControlAction, this, RemoteControlActionType.LeftLong);
                    break;
                case 4:
                    this.CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Middle);
                    break;
            }
        }

        public dravivioDeviceMockRemoteControl() : this(null)
        {

        }

        public override string ToString()
        {
            return "Test RemoteControl";
        }
    }
}
