/*
 * Links a route category to its list of route overviews. It also offers an XML form that stores
 * the category with its route IDs as one semicolon-joined string.
 */
using System.Linq;
using System.Xml.Serialization;
using alroVel.Category;
using alroVel.User;

namespace alroVel.Route
{
    [XmlRoot("RouteCategory")]
    public class dravivioCategoryRoutesSerializable
    {
        public dravivioCategoryRoutesSerializable(dravivioCategoryRoutes categoryRoutes)
        {
            Preconditions.CheckArgumentNotNull(categoryRoutes);
            Category = categoryRoutes.Category;
            // IDs are sorted, so routes 7, 3 and 5 are written as "3;5;7" through RouteIdsString,
            // whose setter parses the text back into RouteIds.
            RouteIds = categoryRoutes.Routes.Select(r => r.ID).OrderBy(i => i).ToArray();
        }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object before
        /// setting its properties.
        /// </summary>
        public dravivioCategoryRoutesSerializable()
        {
        }

        public alroVel.Category.dravivioCategory Category { get; set; }

        [XmlIgnore]
        public int[] RouteIds { get; set; }

        [XmlElement("RouteIds")]
        public string RouteIdsString
        {
            get { return ArrayToStringHelper.JoinInts(";", RouteIds); }
            set
            {
                RouteIds = ArrayToStringHelper.ParseInts(";", value);
            }
        }
    }

    public class dravivioCategoryRoutes
    {
        public alroVel.Category.dravivioCategory Category { get; set; }
        public dravivioRouteOverviewList Routes { get; private set; }
        //CTOR

        public dravivioCategoryRoutes(alroVel.Category.dravivioCategory category, dravivioUser owner, dravivioRouteOverviewCache routeCache)
        {
            Preconditions.CheckArgumentNotNull(category, "category");
            this.Category = category;
            // Routes can only be set here; the list is built for the owner from the category's Id
            // and the route cache.
            Routes = new dravivioRouteOverviewList(owner, category.Id, routeCache);
        }

        public const int ID_POPULAR = 1;
        public const int ID_CREATED = 2;
        public const int ID_FAVOURITES = 3;
        public const int ID_AR_ROUTES = 19;
    }
}
