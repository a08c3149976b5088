namespace DF
{
    /// <summary>
    /// A zoom preset carried in a menu item's Tag for the "EMGDoCustomZoom" command: the Y zoom
    /// factor (1.0 = full range) and the visible time in seconds.
    /// </summary>
    public class CustomZoomSettings
    {
        public double YZoomFactor { get; set; }

        public double TimeZoomSeconds { get; set; }
    }
}
