
/*
 * Carries the sort order chosen for browsed routes; SortBy is set once in the constructor and is
 * read-only afterwards.
 */
namespace EvriNia.Routes.Messages
{
    public class SortBrowseRoutesMessage
    {
        #region Properties

        public SortedBy SortBy { get; private set; }

        #endregion

        #region Construction & Destruction

        public SortBrowseRoutesMessage(SortedBy sortBy)
        {
            this.SortBy = sortBy;
        }

        #endregion
    }
}
