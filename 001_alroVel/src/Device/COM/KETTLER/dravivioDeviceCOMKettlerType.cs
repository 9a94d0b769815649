using alroVel.Device.Trainer;

namespace alroVel.Device.COM.KETTLER
{
    /// <summary>
    /// Members carry no explicit values, so each one's number is its position. Inserting or
    /// reordering a member shifts every later value, UNKNOWN included.
    /// </summary>
    public enum dravivioDeviceComKettlerType {
        //Kettler old
        OLD,
        //ErgoRacer depends on protocol
        ERGORACER,
        //protocol 9048
        ERGORACE,
        MARATHON,
        //protocol 1705
        BOSTON,
        RX1,
        MX1,
        XTR1,
        EX1,
        RX7,
        //mPower 751U-0009
        XROWE3,
        //protocol 26
        XTR2,
        //protocol 27
        AXIOMP2,
        //protocol 29
        DX1,
        CTR2,
        //1016
        ErgoCoach,
        //Kettler new
        //Saturn mit Profilen
        X7,
        SynCrossV3,
        SATURA,
        X3,
        X5,
        E5,
        E7,
        X1,
        ELYX5,
        ELYX7,
        E3,
        //Kettler UNIX
        EXT7,
        SATURA_EXT,
        UNIX_E,
        UNKNOWN
    }
}
