/*
 * Turns the last pedal data packet of one pedal into sampled arrays of tangential force, radial
 * force and pedal angle for plotting, and keeps the chosen plot style. SetData stores the packet
 * and recomputes the arrays. The plot style is read from the default ride settings in the
 * constructor and written back when the view unloads.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Device.PedalData;
using System;
using EvriNia.Properties;

namespace EvriNia.Training.PedalData
{
    public class AdvancedPedalDataPlotViewModel : ViewModelBase
    {
        private const double VECTOR_SCALE = 0.05;

        private dravivioPedalDataPacket lastPacket;
        private bool lastPacketValid;
        private AdvancedPedalDataPlotStyle plotStyle;
        private RideSettings rideSettings = RideSettings.Default;

        public int Count { get; } = 32;

        public AdvancedPedalDataPlotViewModel()
        {
            LoadPlotStyle();
        }

        public double[] TangentialForce { get; private set; }

        public double[] RadialForce { get; private set; }

        public double[] PedalAngle { get; private set; }

        public AdvancedPedalDataPlotStyle PlotStyle
        {
            get => plotStyle;
            set
            {
                if (plotStyle == value)
                    return;

                plotStyle = value;
                NotifyOfPropertyChange(nameof(PlotStyle));
            }
        }

        public void SetData(dravivioPedalDataPacket packet)
        {
            lastPacket = packet;
            // A null packet counts as invalid, so Recompute clears the arrays instead of reading
            // it.
            lastPacketValid = packet != null && packet.IsValid;
            Recompute();
        }

        protected override void DoUnload()
        {
            base.DoUnload();
            SavePlotStyle();
        }

        private void Recompute()
        {
            if (!lastPacketValid)
            {
                // If the arrays are already cleared, an invalid packet changes nothing and raises
                // no notification.
                if (TangentialForce == null)
                    return;

                TangentialForce = null;
                RadialForce = null;
                PedalAngle = null;
            }
            else
            {
                // The start crank angle is cut to an integer, reduced modulo 360 and turned into
                // the phase passed to each transform; 370.6 becomes 370, then 10. A negative angle
                // stays negative, since C# % keeps the sign of the dividend: -30 gives -30.
                var angle = MathHelper.DegToRad(((int)lastPacket.Info.CrankAngleStart) % 360);
                TangentialForce = lastPacket.TangentialForce.TransformCoeffs(angle, Count);
                RadialForce = lastPacket.RadialForce.TransformCoeffs(angle, Count);
                // The pedal angle uses half as many samples as the forces: 16 instead of 32.
                PedalAngle = lastPacket.PedalAngle.TransformCoeffs(angle, Count / 2);
            }

            // Only a TangentialForce change is announced, also when all three arrays are cleared.
            NotifyOfPropertyChange(() => TangentialForce);
        }

        private void LoadPlotStyle()
        {
            int jsonValue = rideSettings.AdvancedPedalDataPlotStyle;
            // The stored integer is accepted only if it is a defined value of the plot-style enum;
            // otherwise the field keeps its default value. It is assigned to the field directly,
            // so no change notification is raised during construction.
            if (Enum.IsDefined(plotStyle.GetType(), jsonValue))
                plotStyle = (AdvancedPedalDataPlotStyle)jsonValue;
        }

        private void SavePlotStyle()
        {
            rideSettings.AdvancedPedalDataPlotStyle = (int)plotStyle;
            rideSettings.SaveQuietly();
        }
    }
}
