/*
 * Exposes a route distance so list items can be ordered by it.
 */
using UnityEngine;

namespace Assets.Scripts.UI.NearbyList
{
    public interface IRiderItem
    {
        float RouteDistance { get; set; }
    }
}
