/*
 * Asynchronously fetches one page of items starting at an offset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriNia.Helper.DataVirtualization
{
    public interface IItemsProvider<T>
    {
        Task<IList<T>> FetchRange(int offset, int pageSize);
    }
}
