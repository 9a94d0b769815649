/*
 * Carries elapsed time, power and heart rate, all fixed at construction. UpdateCoolDownTimeMessage
 * reuses these unchanged.
 */
namespace EvriNia.Routes.Messages
{
    public class UpdateWarmUpTimeMessage
    {
        public double ElapsedTime { get; private set; }
        public double RealPower { get; private set; }
        public double HeartRate { get; private set; }

        public UpdateWarmUpTimeMessage(double elapsedTime, double realPower, double heartRate)
        {
            ElapsedTime = elapsedTime;
            RealPower = realPower;
            HeartRate = heartRate;
        }
    }

    /// <summary>
    /// As a subclass, it also passes any type check for UpdateWarmUpTimeMessage.
    /// </summary>
    public class UpdateCoolDownTimeMessage : UpdateWarmUpTimeMessage
    {
        public UpdateCoolDownTimeMessage(double time, double realPower, double heartRate) : base(time, realPower, heartRate)
        {
        }
    }
}
