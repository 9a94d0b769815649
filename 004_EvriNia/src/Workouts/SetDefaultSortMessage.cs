/*
 * Message holding the SortedBy value to apply as the default sort.
 */
namespace EvriNia.Workouts
{
    public class SetDefaultSortMessage
    {
        public SortedBy SortedBy { get; private set; }

        public SetDefaultSortMessage(SortedBy sort)
        {
            this.SortedBy = sort;
        }
    }
}
