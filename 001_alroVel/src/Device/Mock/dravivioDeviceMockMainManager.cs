/*
 * Adds one mock sub-manager to the main device manager. LoadManagers creates and registers it
 * after the base managers, and SubManagers appends it to the base list.
 */
using System;
using System.Collections.Generic;

namespace alroVel.Device.Mock
{
    public class dravivioDeviceMockMainManager : dravivioDeviceMainManager
    {
        public dravivioDeviceMockMainManager(dravivioDeviceMainManagerConfiguration configuration) : base(configuration)
        {

        }

        private dravivioDeviceMockManager mockManager;
        protected override void LoadManagers()
        {
            base.LoadManagers();
            this.mockManager = new dravivioDeviceMockManager();
            RegisterManager(this.mockManager);
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        public dravivioDeviceMockManager MockManager
        {
            get => this.mockManager;
            set
            {
                // Null is ignored, and assigning when a manager already exists throws. So the
                // setter can only fill an empty slot, and any assignment fails once LoadManagers
                // has run.
                if (value == null)
                {
                    return;
                }
                if (mockManager != null)
                {
                    throw new InvalidOperationException("cannot reset manager");
                }
                this.mockManager = value;
                RegisterManager(this.mockManager);
            }
        }

        public override dravivioDeviceManager[] SubManagers
        {

            get
            {
                List<dravivioDeviceManager> managerList = new List<dravivioDeviceManager>();
                managerList.AddRange(base.SubManagers);
                // The list is rebuilt on every read, so each caller gets a fresh array with the
                // mock manager last.
                if (mockManager != null)
                {
                    managerList.Add(this.mockManager);
                }
                return managerList.ToArray();
            }
        }
    }
}
