namespace EvriNia.Routes
{
    public enum DefaultViewMode
    {
        Details = 0,
        Table = 1,
        Map = 2
    }
}
