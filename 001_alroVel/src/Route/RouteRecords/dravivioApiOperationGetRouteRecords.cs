/*
 * Requests one page of records for a route from the /route/records endpoint and turns the JSON
 * reply into dravivioRouteRecord objects. SetUpParameters sends the route id, limit and offset as
 * query parameters. After them it adds the Filter's optional user name and at most one sort order.
 */
#region

using System;
using System.Collections.Generic;
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;
using Newtonsoft.Json.Linq;

#endregion

namespace alroVel.Route.RouteRecords
{
	public class dravivioApiOperationGetRouteRecords : dravivioApiOperation<List<dravivioRouteRecord>>
	{
		public class Filter : IEquatable<Filter>
		{
			public Filter()
			{
			}

			public string UserName { get; set; }

			public bool? SortUserName { get; set; }

			public bool? SortDuration { get; set; }

			public Tuple<string, string> GetOrder()
			{
				// SortUserName wins over SortDuration, so only one ordering is sent. With
				// SortUserName null and SortDuration false the result is ("duration", "desc").
				// With both null, no order parameters are added.
				if (SortUserName != null)
					return Tuple.Create("username", GetOrderDir(SortUserName.Value));
				if (SortDuration != null)
					return Tuple.Create("duration", GetOrderDir(SortDuration.Value));
				return null;
			}

			private string GetOrderDir(bool asc)
			{
				return asc ? "asc" : "desc";
			}

			public void Update(Filter o)
			{
				dravivioUpdateHelper.UpdateFromObject(this, o);
			}

			public override bool Equals(object obj)
			{
				if (obj == null)
					return false;
				if (ReferenceEquals(this, obj))
					return true;
				return Equals(obj as Filter);
			}

			public override int GetHashCode()
			{
				// Null properties add nothing to the hash; this stays consistent with Equals,
				// because equal filters have the same nulls.
				var prime = 17;

				if (UserName != null)
					prime = prime*31 + UserName.GetHashCode();
				if (SortUserName != null)
					prime = prime*31 + SortUserName.GetHashCode();
				if (SortDuration != null)
					prime = prime*31 + SortDuration.GetHashCode();

				return prime;
			}

			public bool Equals(Filter o)
			{
				if (o == null)
					return false;
				return UserName == o.UserName
				       && SortUserName == o.SortUserName
				       && SortDuration == o.SortDuration;
			}
		}

		private readonly int limit;
		private readonly int offset;
		private readonly Filter _filter;
		private int routeID = -1;

		public dravivioApiOperationGetRouteRecords(dravivioUser loggedUser, int routeID,
			Filter filter, int limit, int offset) : base(loggedUser)
		{
			// A filter is required; an empty Filter means no user name and no ordering.
			Preconditions.CheckNotNull(filter, "filter");
			this.routeID = routeID;
			this.offset = offset;
			this.limit = limit;
			_filter = filter;
		}

		protected override string MethodUri
		{
			get { return "/route/records"; }
		}

		protected override void SetUpParameters()
		{
			parameters.Add(new QueryParameter("routeid", routeID + ""));
			parameters.Add(new QueryParameter("limit", limit + ""));
			parameters.Add(new QueryParameter("offset", offset + ""));

			// An empty user name is left out rather than sent as an empty parameter.
			if (!string.IsNullOrEmpty(_filter.UserName))
			{
				parameters.Add(new QueryParameter("username", _filter.UserName));
			}

			var order = _filter.GetOrder();
			if (order != null)
			{
				parameters.Add(new QueryParameter("orderby", order.Item1));
				parameters.Add(new QueryParameter("orderdir", order.Item2));
			}
		}

		protected override List<dravivioRouteRecord> ParseResultArray(JArray jsonArray)
		{
			return dravivioJsonConvertor.ParseList(jsonArray, dravivioRouteRecord.CreateFromApiResult);
		}

		protected override List<dravivioRouteRecord> ParseResult(JToken json)
		{
			if (json == null || !json.HasValues) // no result - server does not know about us (Can happen when activity was not completed and was only recoreded before) or no records found
				return ParseResultArray(null);
			return base.ParseResult(json);
		}
	}
}
