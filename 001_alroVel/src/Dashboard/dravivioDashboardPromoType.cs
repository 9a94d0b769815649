namespace alroVel.Dashboard
{
    /// <summary>
    /// What a promo opens ("type" of the server); any other opens its link.
    /// </summary>
    public enum dravivioDashboardPromoType
    {
        Unknown,
        Route,
        Workout
    }
}
