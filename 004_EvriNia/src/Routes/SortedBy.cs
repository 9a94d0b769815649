/*
 * Route sort orders; only the first four carry VTRepresentation attributes pointing at Resources
 * keys, and the rest have none.
 */
using EvriNia.ComponentModel;

namespace EvriNia.Routes
{
    public enum SortedBy
    {
        [VTRepresentation(typeof(Resources), "txtSortByName")]
        Name = 0,
        [VTRepresentation(typeof(Resources), "txtSortByDistance")]
        Distance = 1,
        [VTRepresentation(typeof(Resources), "txtSortByRating")]
        Rating = 2,
        [VTRepresentation(typeof(Resources), "txtSortByAuthor")]
        Author = 3,
        Date = 4,
        TypeOfActivity = 5,
        Duration = 6,
        TSS = 7
    }
}
