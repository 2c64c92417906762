using System;

/// <summary>
/// Represents a single row in the table (Data Source).
/// </summary>
[Serializable]
public class NetworkPlayerEntry
{
    /// <summary>
    /// String fields are shown as-is; PlayerId identifies the local row.
    /// </summary>
    public string PlayerName;
    public string PlayerStatus;
    public string PlayerId;
    public string elo;
    public string PlayerLevel;
    public string Platform;
    public string Locale;
}
