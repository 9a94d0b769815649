/*
 * Energy conversion between joules and kilojoules, scaling through joules, alongside the
 * unit-system and unit enums.
 */
namespace Assets.Scripts.Utils.Units
{
    // Same values as the desktop's unit system.
    public enum UnitSystem
    {
        Metric = 0,
        English = 1
    }

    public enum Unit
    {
        Joule,
        Kilojoule
    }

    public static class UnitConverter
    {
        public static double ConvertEnergy(double value, Unit from, Unit to)
        {
            // E.g. 2.5 kJ to J: 2.5 * 1000 / 1 = 2500.
            return value * Joules(from) / Joules(to);
        }

        private static double Joules(Unit unit)
        {
            return unit == Unit.Kilojoule ? 1000d : 1d;
        }
    }
}
