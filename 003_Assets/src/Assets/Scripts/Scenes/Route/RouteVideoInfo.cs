/*
 * Serializable holder of three integers named ow, oh and di.
 */
using System;

[Serializable]
public class RouteVideoInfo {
    public int ow;
    public int oh;
    public int di;
}
