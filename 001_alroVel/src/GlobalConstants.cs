/*
 * One enum of categories; its only member, Favourites, is 3.
 */
namespace alroVel
{
    public static class GlobalConstants
    {
        public enum Categories
        {
            Favourites = 3
        }
    }
}
