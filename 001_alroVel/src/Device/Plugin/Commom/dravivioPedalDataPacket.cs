namespace alroVel.Device.PedalData
{
    public enum dravivioPedalDataPacketType
    { 
        Info = 0,
        TangentialForce = 0x11,
        RadialForce = 0x12,
        PedalAngle = 0x14
    }
}
