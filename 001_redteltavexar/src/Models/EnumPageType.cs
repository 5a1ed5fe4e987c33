namespace red.teltavex.ar.Models
{
    /// <summary>
    /// The tracking mode the AR view opens in.
    /// </summary>
    public enum EnumPageType
    {
        TrackPoint,
        TrackImage,
        TrackPlane,
        TrackObject
    }
}
