/*
 * A real rider for free rides that carries an adjustable power resistance; every Initialize resets
 * it to 100 after the base rider setup.
 */
using Assets.Scripts.Messaging.Data;

public class FreeRideRealRider : RealRider, IFreeRideRider
{
    public const float DefaultPowerResistance = 100.0f;

    public FreeRideRealRider(int userID)
        : base(userID)
    {
    }

    public FreeRideRealRider(AddRiderData data) 
        : base(data)
    {
    }

    public float PowerResistance { get; set; }

    public override void Initialize(Training training)
    {
        base.Initialize(training);

        this.PowerResistance = DefaultPowerResistance;
    }
}
