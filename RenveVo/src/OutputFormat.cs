namespace RenveVo
{
    /// <summary>
    /// The formats the batch converter writes; the input-only formats are chosen by file extension.
    /// </summary>
    public enum OutputFormat
    {
        CSV,
        HPF,
        MAT,
        XLS,
        XLSX,
        C3D
    }
}
