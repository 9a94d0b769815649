using UnityEngine;

public class RiderMath
{
    public const double DragFactor = 0.21;    // Approximate drag factor (kg/m)
    public const double g = 9.81;    // Gravitational constant (N/kg)

    //Coefficients of Rolling Resistance
    public const double Coef_RR = 0.0070;
    //Coefficients of Rolling Resistance doubling speed
    public const double RR_double_speed = 100;  //in km/h

    public RiderMath()
    {
    }

    /// <summary>
    /// Returns speed in m/s, in 0.1 steps: the first speed whose modeled power reaches the given
    /// power. For example, 79 kg on the flat needs about 60 + 210 = 270 W at 10 m/s. Zero or
    /// negative power on the flat or uphill returns 0.
    /// </summary>
    public static double Speed(double power, double slope, double weight)
    {
        double speed = 0;
        double powerForSpeed = 0;
        // For example, a slope of 5 becomes 0.05.
        slope /= 100; // route slopes are in percent

        // in order not to start with max speed
        if (slope < 0)
        {
            speed = 0.1;
            double gravity_resistance = weight * g * slope * (speed);
            double friction_resistance = (Coef_RR * (1 + (speed) / RR_double_speed) * weight * (speed) * g);
            double drag_resistance = DragFactor * ((speed) * (speed) * (speed));
            powerForSpeed = gravity_resistance + friction_resistance + drag_resistance;
        }

        while (powerForSpeed < power)
        {
            speed += 0.1;

            double gravity_resistance = weight * g * slope * (speed);
            double friction_resistance = (Coef_RR * (1 + (speed) / RR_double_speed) * weight * (speed) * g);
            double drag_resistance = DragFactor * ((speed) * (speed) * (speed));
            powerForSpeed = gravity_resistance + friction_resistance + drag_resistance;
        }

        return speed;
    }       
}
