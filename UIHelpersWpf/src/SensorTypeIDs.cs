namespace UIHelpersWpf
{
    /// <summary>
    /// Sensor type numbers as the base reports them.
    /// </summary>
    public enum SensorTypeIDs
    {
        EMG_Quattro = 16
    }
}
