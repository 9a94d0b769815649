/*
 * Gives a reader a settable circumference and a way to apply environment settings.
 */
namespace alroVel.Device.PageReader
{
    public interface IPageReaderCirmcumference
    {
        double Circumference { get; set; }
        void ApplyEnnvironmentSettings(dravivioIDeviceEnvironment settings);
    }
}
