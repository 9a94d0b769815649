/*
 * Abstract base for child statistics that are fed new samples through Refresh. The XmlInclude list
 * lets XmlSerializer recognise these derived types wherever the base type is declared.
 */
namespace alroVel.Activity.Statistic
{
    [System.Xml.Serialization.XmlInclude(typeof(dravivioActivityNormalizeValue))]
    [System.Xml.Serialization.XmlInclude(typeof(dravivioActivityPeakValue))]
    [System.Xml.Serialization.XmlInclude(typeof(dravivioActivitySurge))]
    [System.Xml.Serialization.XmlInclude(typeof(dravivioActivityZoneStatistic))]
    [System.Xml.Serialization.XmlInclude(typeof(dravivioActivityAtributeStatistic))]
    public abstract class dravivioActivityStatisticItem
    {
        public virtual void Refresh(float[] newData, bool final) {}   
    }
}
