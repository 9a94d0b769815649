using System.Linq;
using alroVel.Device.Command;
using alroVel.Device.PageReader;

namespace alroVel.Device.ANT
{
    /// <summary>
    /// ANT+ fitness equipment (FE-C) trainer: its general (16) and trainer (25) pages give speed, heart rate, cadence and
    /// power; the target power (page 49) or the track slope (page 51) goes back as an acknowledged page every two seconds
    /// while the trainer sends, the user configuration (page 55) every five minutes.
    /// </summary>
    public class dravivioDeviceAntFitnessEquipment : dravivioDeviceAntPlus
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        private readonly dravivioDeviceFECReader reader = new dravivioDeviceFECReader();
        private readonly dravivioDeviceFECControl control = new dravivioDeviceFECControl();

        public dravivioDeviceAntFitnessEquipment(dravivioDeviceAntInfo info) : base(info)
        {
        }

        protected override int Period
        {
            get { return dravivioDeviceAntDefine.ANT_PERIOD_FITNESS_EQUIPMENT; }
        }

        protected override void SetSupportedCommands()
        {
            supportedCommands = dravivioDeviceFECControl.Commands;
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            return base.StartCommand(cmd) && control.StartCommand(cmd, FinishCommandWithResult);
        }

        protected override void ReceiveRawData(byte[] data, ANT_Managed_Library.ANT_Channel channel)
        {
            var values = reader.ReceiveData(data);
            if (values != null)
                RecordValues(values, ReaderSource.FTMS);

            byte[] page = control.NextPage(Settings);
            if (page != null)
                Send(channel, page);
        }

        private void Send(ANT_Managed_Library.ANT_Channel channel, byte[] page)
        {
            if (!channel.sendAcknowledgedData(page, 200))
                log.Warn($"FE-C page {page.First()} not acknowledged by {AntID}");
        }
    }
}
