/*
 * Holds one route's geometry and video points, its overview, split results and record times, and
 * takes part in synchronization as a detail object. The constructor turns notification off on both
 * point collections and subscribes to the split list, so that any save of the splits saves the
 * whole route without synchronizing. OverView and Owner are write-once: a second non-null
 * assignment throws. UpdateFromObject replaces the points wholesale from another route and updates
 * the existing overview in place. SetGpsFromGeometryPoints copies the first usable coordinate into
 * the overview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Xml.Serialization;
using alroVel.Api;
using alroVel.Route.RoutePoint;
using alroVel.Route.SplitResult;
using alroVel.Synchronization;
using alroVel.User;
using log4net;
using Newtonsoft.Json.Linq;
namespace alroVel.Route
{
	public class dravivioRoute : dravivioSynchronizationIdObject
	{
		#region private data

		// route data
		private readonly dravivioCollectionNotificator<dravivioRouteGeometryPoint> geometryPoints = new dravivioCollectionNotificator<dravivioRouteGeometryPoint>();
		private readonly dravivioCollectionNotificator<dravivioRouteVideoPoint> videoPoints = new dravivioCollectionNotificator<dravivioRouteVideoPoint>();
		
		private dravivioRouteOverview overview;
		private dravivioRouteSplitResultList _splits;

		// routes owner data
		private dravivioUser _owner;

		private TimeSpan overallRecordTime = TimeSpan.Zero;
		private TimeSpan userRecordTime = TimeSpan.Zero;

		#endregion

		/// <summary>
		/// Route.
		/// </summary>
		public dravivioRoute()
		{
			geometryPoints.IsNotifying = false;
			videoPoints.IsNotifying = false;
			_splits = new dravivioRouteSplitResultList(this);
			// The splits are serialized inside the route, so they are persisted by saving the
			// route itself rather than on their own.
			_splits.onSave += Splits_OnSave;
		}

		public dravivioRoute(dravivioRouteOverview overview) : this()
		{
			// The route takes its Id from the overview, so the route and its overview share one
			// identity; passing a null overview throws here.
			this.Id = overview.ID;
			this.overview = overview;
		}

		/// <summary>
		/// Route's Overview.
		/// </summary>
		[XmlElement]
		[dravivioSynchronizationMark(false)]
		public dravivioRouteOverview OverView
		{
			get { return overview; }
			set
			{
				// Once an overview is set it cannot be replaced; later changes must go through the
				// existing instance.
				if(this.overview != null)
					throw new InvalidOperationException("Cannot rewrite OverView. Use UpdateFromObject of currect overview instead.");

				this.overview = value;
			}
		}

		/// <summary>
		/// Fastest time on route.
		/// </summary>
		public TimeSpan OverallRecordTime
		{
			get { return overallRecordTime; }
			set { overallRecordTime = value; }
		}

		/// <summary>
		/// User's fastest time on route.
		/// </summary>
		public TimeSpan UserRecordTime
		{
			get { return userRecordTime; }
			set { userRecordTime = value; }
		}

		[dravivioSynchronizationMark(false)]
		public dravivioCollectionNotificator<dravivioRouteVideoPoint> VideoPoints
		{
			get { return videoPoints; }
		}

		[dravivioSynchronizationMark(false)]
		public dravivioCollectionNotificator<dravivioRouteGeometryPoint> GeometryPoints
		{
			get { return geometryPoints; }
		}

		[dravivioSynchronizationMark(false)]
		[XmlArray]
		public dravivioRouteSplitResultList Splits
		{
			get { return _splits; }
		}

		[XmlIgnore]
		public dravivioUserSplitResult[] Records
		{
			// The records are read from the last split in the list; with no splits this yields an
			// empty array rather than null.
			get { return this._splits.LastOrDefault()?.UserResults ?? new dravivioUserSplitResult[0];}
		}
		
		[XmlIgnore]
		[dravivioSynchronizationMark(false)]
		public dravivioUser Owner
		{
			get { return _owner; }
			set
			{
				// Same write-once rule as OverView: the first assignment succeeds, and any later
				// one after a non-null value throws.
				if (this._owner != null)
					throw new InvalidOperationException("Cannot rewrite Owner.");

				this._owner = value;
			}
		}
		

		[XmlIgnore]
		public override dravivioISynchronizable[] SubSyncObjects => new dravivioISynchronizable[] { _splits };

		#region event handling
		private void Splits_OnSave(dravivioIStorable storageObject)
		{
			this.SaveWithoutSynchronization();
		}
		#endregion
		
		#region synchronization

		protected override bool ShouldSynchronizeSelf()
		{
			// A route created locally is never synchronized as itself; every other route falls
			// back to the base decision.
			if (CreatedLocaly)
				return false;

			return base.ShouldSynchronizeSelf();
		}

		protected override void CreateSynchronizer()
		{
			this._synchronizer = new dravivioRouteDetailSynchronizer(this);
		}

		#endregion

		public override string ToString()
		{
			if(this.overview != null)
				return this.overview.Name;

			return base.ToString();
		}

		public override void UpdateFromObject(dravivioSynchronizationObject obj)
		{
			base.UpdateFromObject(obj);

			dravivioRoute updatingRoute = obj as dravivioRoute;
			if (updatingRoute == null)
				return;

			// The points are replaced wholesale rather than merged: each collection is cleared,
			// then refilled from the other route.
			this.geometryPoints.Clear();
			this.geometryPoints.AddRange(updatingRoute.GeometryPoints);

			this.videoPoints.Clear();
			this.videoPoints.AddRange(updatingRoute.VideoPoints);

			// The overview is updated in place after the base update, and this throws if the route
			// has no overview.
			this.OverView.Update(updatingRoute.OverView);
		}

		public void SetGpsFromGeometryPoints()
		{
			Preconditions.CheckNotNull(OverView);

			
			// some route have points on coordinates 0,0 at begining
			dravivioRouteGeometryPoint firstGeometryPoint = this.geometryPoints
				.Take(100).Where(p => p.Latitude != 0d || p.Longitude != 0d)
				.FirstOrDefault();

			if (firstGeometryPoint == null)
			{
				// If no usable point is found, the overview gets NaN coordinates instead of
				// keeping its old values.
				OverView.Latitude = double.NaN;
				OverView.Longitude = double.NaN;
				return;
			}

			OverView.Latitude = firstGeometryPoint.Latitude;
			OverView.Longitude = firstGeometryPoint.Longitude;
		}
	}
}
