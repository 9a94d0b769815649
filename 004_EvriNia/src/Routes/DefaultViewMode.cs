/*
 * Route list view modes; Details, Thumbnail and Graphical share value 0.
 */
namespace EvriNia.Routes
{
    public enum DefaultViewMode
    {
        Details = 0,
        Thumbnail = Details,
        Graphical = Details,
        Table = 1,
        Map = 2
    }
}
