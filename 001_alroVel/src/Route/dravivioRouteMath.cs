/*
 * Provides geometry and physics helpers for routes made of points with latitude, longitude,
 * altitude and a cumulative distance in meters. FillDistance sets that distance from haversine
 * steps. The distance lookups for position, altitude, slope and climb assume the distance rises
 * along the list: they binary search for the pair of points around a distance, interpolate
 * linearly between them, and clamp to the end points outside the route. Nearest-point matching
 * projects onto segments in plain degree space. Other helpers convert between rider power and
 * speed, and map route distance to video time and speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Route.RoutePoint;

namespace alroVel.Route
{
    public static class dravivioRouteMath
    {
        private const double DRAG_FACTOR = 0.21;
        private const double G = 9.81;
        private const double Coef_RR = 0.007;
        /// <summary>
        /// Serves as the 100 that turns a rise-over-run ratio into a percent slope and back, and as
        /// the speed divisor in the rolling term.
        /// </summary>
        private const double RR_double_speed = 100d;
        private const double EARTH_MEAN_RADIUS = 6371000.0d;

        /// <summary>
        /// return distance in meters using haversine formula
        /// </summary>
        public static double GetDistance(double lat1, double lon1, double lat2, double lon2)
        {
            // Converts degrees to radians. Example: (0,0) to (1,0) gives a central angle of π/180
            // ≈ 0.017453, or about 111,195 m.
            lat1 = lat1 / 180 * Math.PI;
            lat2 = lat2 / 180 * Math.PI;
            lon1 = lon1 / 180 * Math.PI;
            lon2 = lon2 / 180 * Math.PI;

            double latDelta = lat2 - lat1;
            double lonDelta = lon2 - lon1;
            double a = Math.Sin(latDelta / 2) * Math.Sin(latDelta / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(lonDelta / 2) * Math.Sin(lonDelta / 2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return EARTH_MEAN_RADIUS * c;
        }

        /// <summary>
        /// returns CrossingPoint latitude,longitude and distance
        /// </summary>
        public static double GetLineDest(dravivioRouteGeometryPoint pBefore, dravivioRouteGeometryPoint pAfter, double lat, double lon, out double crsLat, out double crsLon, out double crsDest)
        {
            //ak je linka v 1 bode, dlzka je 0
            double lineLength = Math.Sqrt(Math.Pow(pBefore.Latitude - pAfter.Latitude, 2) + Math.Pow(pBefore.Longitude - pAfter.Longitude, 2));
            // The length is measured in raw degree units, not meters. Zero means both points
            // coincide, so the crossing is pBefore itself.
            if (lineLength == 0)
            {
                crsLat = pBefore.Latitude;
                crsLon = pBefore.Longitude;
                crsDest = pBefore.Distance;
                return dravivioRouteMath.GetDistance(crsLat, crsLon, lat, lon);
            }

            //vektorovy sucet, to iste ako udajovy spocitat vektor m,n a potom bod + (m,n)*t
            double koeficent = ((lat - pBefore.Latitude) * (pAfter.Latitude - pBefore.Latitude) + (lon - pBefore.Longitude) * (pAfter.Longitude - pBefore.Longitude)) / Math.Pow(lineLength, 2);
            if (koeficent <= 0) //bod nepatri do intervalu, vraciame zaciatok
            {
                crsLat = pBefore.Latitude;
                crsLon = pBefore.Longitude;
                crsDest = pBefore.Distance;
            }
            else if (koeficent >= 1)
            {
                crsLat = pAfter.Latitude;
                crsLon = pAfter.Longitude;
                crsDest = pAfter.Distance;
            }
            else
            {
                crsLat = pBefore.Latitude + koeficent * (pAfter.Latitude - pBefore.Latitude);
                crsLon = pBefore.Longitude + koeficent * (pAfter.Longitude - pBefore.Longitude);
                crsDest = pBefore.Distance + koeficent * (pAfter.Distance - pBefore.Distance);
            }
            // Returns the gap in meters between the query point and the crossing. The crossing's
            // own route distance comes back through crsDest.
            return dravivioRouteMath.GetDistance(crsLat, crsLon, lat, lon);
        }

        /// <summary>
        /// nearest chec point
        /// </summary>
        public static double GetNearestPointDistance(dravivioRoute route, double lat, double lon, out double newLat, out double newLon)
        {
            // At least two points are needed because the nearest point is always paired with a
            // neighbour to form a segment.
            if (route.GeometryPoints.Count < 2)
                throw new InvalidOperationException("route has to have at least 2 points !");

            //najblizsi bod
            double distancePoint = Double.MaxValue;
            dravivioRouteGeometryPoint nearestGeometry = null;
            for (int i = 0; i < route.GeometryPoints.Count; i++)
            {
                dravivioRouteGeometryPoint run = route.GeometryPoints[i];
                double disTest = dravivioRouteMath.GetDistance(lat, lon, run.Latitude, run.Longitude);
                // Only a strictly smaller distance replaces the current best, so on a tie the
                // earlier point is kept.
                if (disTest < distancePoint)
                {
                    nearestGeometry = run;
                    distancePoint = disTest;
                }
            }

            int index = route.GeometryPoints.IndexOf(nearestGeometry);
            // In every branch pAfter ends up holding the lower index and pBefore the higher one,
            // so the final projection runs along the route's direction.
            dravivioRouteGeometryPoint pBefore = null, pAfter = null;
            //urcuje dalsi bod na usecke
            if (index == 0) // prvy
            {
                pAfter = nearestGeometry;
                pBefore = route.GeometryPoints[index + 1];
            }
            else if (index == route.GeometryPoints.Count - 1) // posledny
            {
                pBefore = nearestGeometry;
                pAfter = route.GeometryPoints[index - 1];
            }
            else //vsetky ostatne
            {
                pBefore = route.GeometryPoints[index + 1];
                pAfter = route.GeometryPoints[index - 1];

                double dstance1 = 0, lat1 = 0, lon1 = 0;
                // Both neighbouring segments are tried and their gaps in meters compared, and the
                // closer one keeps nearestGeometry at its end. The crossing outputs of these two
                // calls are discarded.
                double dstance2 = dravivioRouteMath.GetLineDest(nearestGeometry, pBefore, lat, lon, out lat1, out lon1, out dstance1);
                double dstance3 = dravivioRouteMath.GetLineDest(pAfter, nearestGeometry, lat, lon, out lat1, out lon1, out dstance1);

                //vyber mensiu vzdialenost
                if (dstance2 < dstance3)
                    pAfter = nearestGeometry;
                else
                    pBefore = nearestGeometry;
            }
            double ladiff = 0, lodiff = 0, res = 0;
            // The crossing latitude lands in lodiff and the longitude in ladiff, and they are
            // copied to newLat and newLon in that order. res receives the crossing's route
            // distance, so the method returns a distance along the route rather than the gap to
            // the query point.
            dravivioRouteMath.GetLineDest(pAfter, pBefore, lat, lon, out lodiff, out ladiff, out res); //computer around
            newLat = lodiff;
            newLon = ladiff;
            return res;
        }

        public static void FillDistance(IList<dravivioRouteGeometryPoint> points)
        {
            if (points == null || points.Count <= 0)
                return;

            // The first point gets 0 and each later point adds the haversine step from its
            // predecessor. Example: three points 1° of latitude apart get 0, about 111,195 and
            // about 222,390 m.
            dravivioRouteGeometryPoint first = points[0];
            first.Distance = 0;

            for (int i = 1; i < points.Count; i++)
            {
                dravivioRouteGeometryPoint point = points[i];
                point.Distance = first.Distance + GetDistance(first.Latitude, first.Longitude, point.Latitude, point.Longitude);
                first = point;
            }
        }

        public static double GetSlopeValue(dravivioRouteGeometryPoint point1, dravivioRouteGeometryPoint point2)
        {
            return GetSlopeValue(point1.Distance, point2.Distance, point1.Altitude, point2.Altitude);
        }

        /// <summary>
        /// Returns a percent slope: a 5 m rise over 100 m gives 0.05·100 = 5. A flat or zero-length
        /// span gives 0, and so does a NaN or infinite ratio.
        /// </summary>
        public static double GetSlopeValue(double dist1, double dist2, double alt1, double alt2)
        {
            double add = (alt2 - alt1);
            double dAdd = (dist2 - dist1);
            if (dAdd == 0 || add == 0)
                return 0;

            double slope = add / dAdd;
            slope *= RR_double_speed;

            if (double.IsNaN(slope) || double.IsInfinity(slope))
                return 0;

            // return % slope  
            return slope;
        }

        public static double GetSlopeInDistance(IList<dravivioRouteGeometryPoint> points, double dist)
        {
            dravivioRouteGeometryPoint point1, point2;
            GetPointsAroundDistance(points, dist, out point1, out point2);

            // An empty list, a distance at or before the first point, or one past the last point
            // leaves no span to measure, so the slope is 0.
            if (point1 == null || point2 == null || point1 == point2)
                return 0;

            return GetSlopeValue(point1, point2);
        }

        public static double GetAltitudeInDistance(IList<dravivioRouteGeometryPoint> points, double dist)
        {
            dravivioRouteGeometryPoint point1, point2;
            GetPointsAroundDistance(points, dist, out point1, out point2);

            if (point1 == null || point2 == null)
                return 0;

            // Outside the route both points are the same end point, so that point's altitude is
            // returned directly. An exact hit on a point does the same.
            if (point1 == point2 || point2.Distance == dist)
                return point2.Altitude;

            // percent slope
            double rrSlope = GetSlopeValue(point1, point2) / RR_double_speed;

            // distance to point
            var dpoint = dist - point1.Distance;

            // return altitude
            return point1.Altitude + (dpoint * rrSlope);
        }

        /// <summary>
        /// On an exact hit at index i the pair is i−1 and i, or i and i at index 0. Between two
        /// points the pair is i and i+1. Before the first point or past the last, both outputs are
        /// the same end point. Both stay null for a null or empty list, so the −1 index is never
        /// used here.
        /// </summary>
        private static void GetPointsAroundDistance(IList<dravivioRouteGeometryPoint> points, double dist, out dravivioRouteGeometryPoint pointBefore, out dravivioRouteGeometryPoint pointAfter)
        {
            pointAfter = pointBefore = null;
            if (points == null || points.Count <= 0)
                return;

            int count = points.Count;
            int i = GetPointIndexInDistance(points, dist);
            pointAfter = pointBefore = points[i];
        
            // if dist is exactly same, use point before
            if (pointBefore.Distance == dist)
            {
                if (i > 0)
                    pointBefore = points[i - 1];
            }
            // pointBefore is always before, so if its not we have only one point
            else if (pointBefore.Distance < dist)
            {
                // the next point is used to calculate the direction and that direction 
                // is then used to calculate latitude and longitude etc...
                if (i < count - 1) pointAfter = points[i + 1];
            }
        } 

        /// <summary>
        /// Runs a binary search on Distance, which must be ascending. An exact hit returns the
        /// first of any equal distances. Otherwise it returns the last point below dist, 0 when
        /// dist lies before the first point, or the last index past the end. Example: distances 0,
        /// 100 and 200 with dist 150 end the loop at low = 2, which steps back to 1. An empty list
        /// gives −1.
        /// </summary>
        [VisibleForTestOnly]
        public static int GetPointIndexInDistance(IList<dravivioRouteGeometryPoint> points, double dist)
        {
            Preconditions.CheckArgumentNotNull(points, nameof(points));

            if (points.Count <= 0)
                return -1;

            int low = 0;
            int high = points.Count - 1;
            while (low <= high)
            {
                int mid = low + ((high - low) >> 1);
                int cmp = points[mid].Distance.CompareTo(dist);

                if (cmp == 0)
                {
                    // if multiple points have same distance loop down
                    while (mid > low && points[mid - 1].Distance == dist) mid--;

                    return mid;
                }

                if (cmp < 0)
                    low = mid + 1;
                else
                    high = mid - 1;
            }

            // After a miss, low is the first index above dist, so stepping back once gives the
            // point just below it.
            if (low > 0 && points[low - 1].Distance < dist)
                low--;

            return low;
        }

        public static bool GetLatLonFromDest(IList<dravivioRouteGeometryPoint> points, double dist, out double lat, out double lon, out double alt)
        {
            lat = Double.NaN;
            lon = Double.NaN;
            alt = Double.NaN;

            if (points == null || points.Count <= 0)
                return false;

            dravivioRouteGeometryPoint pointBefore, pointAfter;
            GetPointsAroundDistance(points, dist, out pointBefore, out pointAfter);

            Preconditions.CheckNotNull(pointBefore);
            Preconditions.CheckNotNull(pointAfter);

            //we have distance right on point
            if (pointBefore == pointAfter || pointAfter.Distance == dist)
            {
                lat = pointAfter.Latitude;
                lon = pointAfter.Longitude;
                alt = pointAfter.Altitude;
                return true;
            }

            // Here dist lies strictly between the two point distances, so the divisor is positive.
            // Example: 250 m between points at 0 and 1000 m gives 0.25, and latitude, longitude
            // and altitude each move a quarter of the way.
            double _1PercentRoute = (dist - pointBefore.Distance) / (pointAfter.Distance - pointBefore.Distance);

            lat = pointBefore.Latitude + (pointAfter.Latitude - pointBefore.Latitude) * _1PercentRoute;
            lon = pointBefore.Longitude + (pointAfter.Longitude - pointBefore.Longitude) * _1PercentRoute;
            alt = pointBefore.Altitude + (pointAfter.Altitude - pointBefore.Altitude) * _1PercentRoute;

            // A NaN latitude or longitude is replaced with 0, while the altitude is left as
            // computed.
            if (Double.IsNaN(lat))
                lat = 0;

            if (Double.IsNaN(lon))
                lon = 0;

            return true;
        }

        /// <summary>
        /// Performs the same lookup as a linear scan. A dist at or below 0 returns the first point,
        /// and one at or past the last distance returns the last point. Otherwise the first point
        /// at or beyond dist is interpolated with the point before it.
        /// </summary>
        public static bool GetLatLonFromDestOld(IList<dravivioRouteGeometryPoint> points, double dist, out double lat, out double lon, out double alt)
        {
            lat = Double.NaN;
            lon = Double.NaN;
            alt = Double.NaN;

            if (points == null || points.Count <= 0)
                return false;

            dravivioRouteGeometryPoint p = points[0];

            // first point
            if (dist <= 0)
            {
                lat = p.Latitude;
                lon = p.Longitude;
                alt = p.Altitude;

                return true;
            }

            // last point
            int count = points.Count;
            p = points[count - 1];
            if (dist >= p.Distance)
            {
                lat = p.Latitude;
                lon = p.Longitude;
                alt = p.Altitude;

                return true;
            }

            // ok return values between 2 points
            double dPrev = 0;

            p = points[0];
            Double pLat = p.Latitude;
            Double pLon = p.Longitude;
            double pAlt = p.Altitude;

            for (int i = 0; i < count; i++)
            {
                p = points[i];
                if (p.Distance >= dist)
                {
                    // compensate for floating point error :( osm should really have 0.01m accuracy :/
                    if ((p.Distance - dPrev) < 0.01)
                    {
                        lat = p.Latitude;
                        lon = p.Longitude;
                        alt = p.Altitude;
                        return true;
                    }

                    lat = pLat + (p.Latitude - pLat) * ((dist - dPrev) / (p.Distance - dPrev));
                    lon = pLon + (p.Longitude - pLon) * ((dist - dPrev) / (p.Distance - dPrev));
                    alt = pAlt + (p.Altitude - pAlt) / (p.Distance - dPrev) * (dist - dPrev);

                    if (Double.IsNaN(lat))
                        lat = 0;

                    if (Double.IsNaN(lon))
                        lon = 0;

                    return true;
                }

                dPrev = p.Distance;
                pLon = p.Longitude;
                pLat = p.Latitude;
                pAlt = p.Altitude;
            }

            // Reached only when no point is at or beyond dist, for example when dist is NaN and
            // fails every comparison.
            return false;
        }

        // kvoli java
        public static bool GetLatLonFromDest(IList<dravivioRouteGeometryPoint> points, double dist, out double lat, out double lon)
        {
            return GetLatLonFromDest(points, dist, out lat, out lon, out var alt);
        }

        public static bool GetLatLonFromDest(dravivioRoute route, double dist, out double lat, out double lon, out double alt)
        {
            return GetLatLonFromDest(route.GeometryPoints, dist, out lat, out lon, out alt);
        }

        public static bool GetLatLonFromDest(dravivioRoute route, double dist, out double lat, out double lon)
        {
            return GetLatLonFromDest(route.GeometryPoints, dist, out lat, out lon, out var alt);
        }

        /// <summary>
        /// Sums only the rises between dist1 and dist2, walking backwards from an interpolated
        /// altitude at dist2 through the points in range to an interpolated altitude at dist1.
        /// Example: points 0 m/10 m, 100 m/20 m and 200 m/15 m with dist1 50 and dist2 150 give an
        /// altitude of 17.5 at 150. The point at 100 adds nothing because 20 drops to 17.5. The
        /// altitude 15 at 50 rises to 20, which adds 5.
        /// </summary>
        public static double GetTotalAscended(IList<dravivioRouteGeometryPoint> points, double dist1, double dist2)
        {
            Preconditions.CheckArgumentNotNull(points, nameof(points));
            Preconditions.CheckArgument(dist2 >= dist1, "dist2 < dist1");

            if (dist2 == dist1 || points.Count <= 0)
                return 0;

            double totalAscended = 0;

            double alt1,
                alt2 = GetAltitudeInDistance(points, dist2);

            // get all points before dist2
            for (int i = GetPointIndexInDistance(points, dist2); i >= 0; i--)
            {
                var point = points[i];
                // The walk stops at the first point before dist1. A point past dist2, which occurs
                // only when dist2 lies before the first point, stops it at once.
                if (point.Distance < dist1 || point.Distance > dist2)
                    break;

                alt1 = point.Altitude;
                totalAscended += GetAscended(alt1, alt2);
                alt2 = alt1;
            }

            // add first one from dist1
            alt1 = GetAltitudeInDistance(points, dist1);
            totalAscended += GetAscended(alt1, alt2);

            return totalAscended;
        }

        private static double GetAscended(double alt1, double alt2)
        {
            return alt1 < alt2 ? alt2 - alt1 : 0;
        }
        /// <summary>
        /// Computes the power required to achieve the given speed over the given slope (in %) and for the given weight
        /// <p>
        /// Sums: a drag coefficient, a rolling resistance coefficient and a potential energy
        /// </summary>
        public static double GetWattFromSpeed(double spd, double weight, double slope)
        {
            // A standstill on a downhill is moved to 0.01 so the gravity term becomes negative
            // instead of zero.
            if (spd == 0 && slope < 0)
                spd = 0.01;

            // Gravity uses slope as a plain multiplier, rolling resistance grows with speed, and
            // drag grows with the cube of speed. Example: spd 10, weight 80 and slope 0 give
            // 0.007·1.1·80·10·9.81 ≈ 60.4 plus 0.21·1000 = 210, about 270.4.
            double pow1 = weight * G * slope * spd;
            double pow2 = Coef_RR * (1f + spd / RR_double_speed) * weight * spd * G;
            double pow3 = DRAG_FACTOR * Math.Pow(spd, 3);

            return pow1 + pow2 + pow3;
        }

        /// <summary>
        /// Computes the speed achieved with the given power over the given slope (in %) and for the given weight
        /// // </summary>
        /// <returns>speed in kmph</returns>
        public static double GetSpeedFromWat(double p, double weight, double slope)
        {
            // Searches upward in 0.1 steps and returns the first speed whose power from the same
            // model reaches p. Example: with weight 80 and slope 0, 9.9 gives about 263.5 and 10.0
            // gives about 270.4, so p = 270 yields about 10.
            double spd = 0;
            double watt = 0;

            if (slope < 0)
            {
                spd = 0.1;  // at least some speed to downlhill
                double pow1 = weight * G * slope * spd;
                double pow2 = Coef_RR * (1f + spd / RR_double_speed) * weight * spd * G;
                double pow3 = DRAG_FACTOR * Math.Pow(spd, 3);

                watt = pow1 + pow2 + pow3;
            }

            // On flat or uphill ground the search starts at 0 W, so a target of 0 or less returns
            // 0 at once.
            while (watt < p)
            {
                spd += 0.1;

                double pow1 = weight * G * slope * spd;
                double pow2 = Coef_RR * (1f + spd / RR_double_speed) * weight * spd * G;
                double pow3 = DRAG_FACTOR * Math.Pow(spd, 3);
                watt = pow1 + pow2 + pow3;
            }

            return spd;
        }

        /// <summary>
        /// Returns route distance per unit of video time over the video point span that holds dist,
        /// measured from the previous video point, or from distance and time 0 before the first
        /// one. Past the last video point, the route length and videoDuration act as the end point.
        /// A zero time span, zero duration or zero length returns 0.
        /// </summary>
        public static double GetVideoSpeedFromDistance(dravivioRoute route, double dist, double videoDuration)
        {
            double timeBefore = 0, distBefore = 0;
            for (int i = 0; i < route.VideoPoints.Count; i++)
            {
                dravivioRouteVideoPoint point = route.VideoPoints[i];
                if (point.Distance >= dist)
                {
                    if (point.VideoTime == timeBefore)
                        return 0;

                    return (point.Distance - distBefore) / (point.VideoTime - timeBefore);
                }

                timeBefore = point.VideoTime;
                distBefore = point.Distance;
            }

            if (videoDuration == 0 || route.OverView.Length == 0)
                return 0;

            if (videoDuration == timeBefore)
                return 0;

            return (route.OverView.Length - distBefore) / (videoDuration - timeBefore);
        }

        //musi byt volnane az po ekvivalenty v psm
        public static double GetVideoTimeFromDistance(dravivioRoute route, double dist, double VideoDuration)
        {
            // Interpolates video time linearly between video points, starting from distance and
            // time 0. Example: points at 100 m/10 s and 200 m/30 s put 150 m at 10 + 20·0.5 = 20 s
            // and 50 m at 5 s.
            double timeBefore = 0, distBefore = 0;
            for (int i = 0; i < route.VideoPoints.Count; i++)
            {
                dravivioRouteVideoPoint point = route.VideoPoints[i];
                if (point.Distance >= dist)
                {
                    if (distBefore == point.Distance)
                        return point.VideoTime;

                    return timeBefore + (point.VideoTime - timeBefore) * ((dist - distBefore) / (point.Distance - distBefore));
                }

                // The running maximums keep the previous time and distance from moving backwards
                // when a video point is out of order.
                timeBefore = Math.Max(point.VideoTime, timeBefore);
                distBefore = Math.Max(point.Distance, distBefore);
            }

            // Past the last video point, the remaining stretch runs to the route length at the
            // full duration. Exactly the route length returns the duration directly.
            if(dist==route.OverView.Length)
                return VideoDuration;

            return timeBefore + (VideoDuration - timeBefore) * ((dist - distBefore) / (route.OverView.Length - distBefore));
        }
    }
}
