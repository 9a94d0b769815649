/*
 * Plot styles for advanced pedal data: heat map, angle or vector.
 */
namespace EvriNia.Training.PedalData
{
    public enum AdvancedPedalDataPlotStyle
    {
        HeatMap = 0,
        PedalAngle = 1,
        Vector = 2
    }
}
