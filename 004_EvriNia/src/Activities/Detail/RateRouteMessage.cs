/*
 * Carries a route id and a callback to the route-rating view model, which invokes the callback
 * with a string once rating finishes.
 */
using System;

namespace EvriNia.Activities.Detail
{
    public class SetRateRouteMessage
    {
        public int RouteId { get; private set; }
        public Action<string> RatingCompletedAction { get; private set; }

        public SetRateRouteMessage(int routeId, Action<string> ratingCompletedAction)
        {
            this.RouteId = routeId;
            this.RatingCompletedAction = ratingCompletedAction;
        }
    }
}
