/*
 * Serializable geographic route point: latitude, longitude, altitude and distance.
 */
using System;

[Serializable]
public class RoutePoint
{
    public double latitude;
    public double longitude;
    public double altitude;
    public double distance;
}
