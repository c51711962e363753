/// <summary>
/// Kind of a report sent with NetworkManager.ReportBug.
/// </summary>
public enum eTypeReport
{
    Bug,
    RecordFile,
    Emergency,
    Automatic,
    Other
}
