namespace alroVel.Activity.Sponsorship
{
    /// <summary>
    /// Kind of a sponsor's content (the server's "contenttype").
    /// </summary>
    public enum dravivioContentType
    {
        /// <summary>
        /// Image is the zero value, so an unset field reads as Image.
        /// </summary>
        Image,
        Video
    }
}
