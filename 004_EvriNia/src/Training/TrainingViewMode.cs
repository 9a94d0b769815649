/*
 * Layouts for the training screen: graph, video, mini or map.
 */
namespace EvriNia.Training
{
    public enum TrainingViewMode
    {
        Graph = 0,
        Video = 1,
        Mini = 2,
        Map = 3
    }
}
