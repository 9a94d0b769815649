/*
 * Serializable pair of a distance and a time.
 */
using System;

[Serializable]
public class VideoPoint {
    public double distance;
    public double time;
}
