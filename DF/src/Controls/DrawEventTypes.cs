namespace DF
{
    /// <summary>
    /// What a map port draws; the value is the number of channels it takes: latitude, longitude
    /// and their two error channels (in metres) for a lat/long track.
    /// </summary>
    public enum DrawEventTypes
    {
        eDrawType_None = 0,
        eDrawType_LatLong = 4
    }
}
