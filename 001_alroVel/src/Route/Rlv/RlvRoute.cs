namespace alroVel.Route.Rlv
{
    /// <summary>
    /// Description of the route and the data read from its RLV file.
    /// </summary>
    public class RlvRoute
    {
        /// <summary>
        /// Both values are fixed at construction, and with this constructor Data stays null. Route
        /// is not checked for null.
        /// </summary>
        public RlvRoute(dravivioRoute route)
        {
            this.Route = route;
        }

        public RlvRoute(dravivioRoute route, object data) : this(route)
        {
            this.Data = data;
        }

        /// <summary>
        /// The route 
        /// </summary>
        public dravivioRoute Route { get; private set; }

        /// <summary>
        /// The data read from the RLV file
        /// </summary>
        public object Data { get; private set; }
    }
}
