/*
 * Writes one CSV row per match action to a file under the persistent data path. The name carries a
 * timestamp taken when the class is first used, so every row in a session goes to the same file.
 * The first Log call, and the first call after ResetLog, writes the header before the row.
 */
using UnityEngine;
using System.IO;

public static class MatchLogger
{
    private static readonly string filePath = Path.Combine(
        Application.persistentDataPath,
        $"AI4_MatchLog_{System.DateTime.Now:yyyyMMdd_HHmmss}.csv"
    );

    private static bool hasWrittenHeader = false;

    public static void Log(
        int round,
        int trick,
        string player,
        string actionType,
        string cardPlayed,
        string reason,
        int pointsOnTable,
        string leadCard,
        bool isTrickOwner,
        int myPoints,
        int opponentPoints
    )
    {
        if (!hasWrittenHeader)
        {
            WriteHeader();
            hasWrittenHeader = true;
        }

        string row =
            $"{round},{trick},{player},{actionType},{cardPlayed},{reason},{pointsOnTable},{leadCard},{isTrickOwner},{myPoints},{opponentPoints}";
        File.AppendAllText(filePath, row + "\n");
    }

    private static void WriteHeader()
    {
        string header =
            "Round,Trick,Player,ActionType,CardPlayed,Reason,PointsOnTable,LeadCard,IsTrickOwner,MyPoints,OpponentPoints";
        // WriteAllText replaces any existing content, so the header always starts the file anew.
        File.WriteAllText(filePath, header + "\n");
    }

    public static void ResetLog()
    {
        // Clearing the flag makes the next Log call write the header again, whether or not the
        // file was deleted.
        hasWrittenHeader = false;
        if (File.Exists(filePath))
            File.Delete(filePath);
    }
}
