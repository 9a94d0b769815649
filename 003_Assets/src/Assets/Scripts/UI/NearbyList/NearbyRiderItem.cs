/*
 * Holds a compact rider row's UI references and the route distance used to order rows.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.NearbyList
{
    public class NearbyRiderItem : MonoBehaviour, IRiderItem
    {
        public Text RiderDistanceDifference;
        public Image RiderImage;
        public Text Units;

        public float RouteDistance { get; set; }
    }
}
