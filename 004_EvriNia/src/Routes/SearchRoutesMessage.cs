/*
 * Carries a route find request, its sort key and the map flags to BrowseRoutesViewModel, and
 * rejects a null request.
 */
using alroVel.Route;
using System;

namespace EvriNia.Routes
{
	public class SearchRoutesMessage
	{
		public SortedBy SortedBy { get; private set; }
		public dravivioRouteFindRequest Request { get; private set; }
		public bool UseMap { get; private set; }
		public bool ForceMapView { get; private set; }

		public SearchRoutesMessage(SortedBy sortedBy, dravivioRouteFindRequest request, bool useMap = false, bool forceMapView = false)
		{
			if (request == null)
				throw new ArgumentNullException("request");

			SortedBy = sortedBy;
			Request = request;
			UseMap = useMap;
			ForceMapView = forceMapView;
		}
	}
}
