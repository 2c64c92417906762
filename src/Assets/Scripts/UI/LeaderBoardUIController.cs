/*
 * Fills the leaderboard screen from LeaderboardManager's static lists. ShowLeaderBoards converts
 * the top scores into LeaderboardEntry rows for one list. It then either shows a no-score message
 * or shows the scores around the local player with a rank title. Any exception along the way is
 * logged, and its text is shown in the info label instead.
 */
using TMPro;
using UnityEngine;

public class LeaderBoardUIController : MonoBehaviour
{
    [SerializeField] private TextMeshPro Title;
    [SerializeField] private LeaderboardUIList TopScoresUIList;
    [SerializeField] private LeaderboardUIList SurroundingScoresUIList;
    [SerializeField] private TextMeshPro LocalScoresInfo;
    private static readonly string NoScoreMessage = "No score submitted.\nYou haven't finished a game yet....";

    public void ShowLeaderBoards()
    {
        try
        {
            var topScores = ConvertToLeaderboardEntries(LeaderboardManager.LeaderBoard);
            TopScoresUIList.Populate(topScores);

            if (LeaderboardManager.MySurroundingScores.Count==0)
            {
                LocalScoresInfo.gameObject.SetActive(true);
                SurroundingScoresUIList.gameObject.SetActive(false);
                LocalScoresInfo.text = NoScoreMessage;
            }
            else
            {
                LocalScoresInfo.gameObject.SetActive(false);
                SurroundingScoresUIList.gameObject.SetActive(true);
                var mySurroundingScores = ConvertToLeaderboardEntries(LeaderboardManager.MySurroundingScores);
                SurroundingScoresUIList.Populate(mySurroundingScores);
                // One is added to Rank for display, so a Rank of 0 reads "Your Rank: 1".
                var myRank = LeaderboardManager.MyScore.Rank + 1;
                int level = ClientIdentityManager.Identity.playerLevel;
                Title.text = string.Format("Your Rank: {0} on Level {1}", myRank, level);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning(e);
            // The catch covers the whole method, so if a later step fails, TopScoresUIList may
            // already be populated while the error text is shown.
            LocalScoresInfo.gameObject.SetActive(true);
            LocalScoresInfo.text = e.ToString();
        }
    }

    private System.Collections.Generic.List<LeaderboardEntry> ConvertToLeaderboardEntries(System.Collections.Generic.List<PlayerScore> scores)
    {
         // The list is pre-sized to the input count. A null list throws here, and ShowLeaderBoards
         // catches that.
         var entries  = new System.Collections.Generic.List<LeaderboardEntry>(scores.Count);

        foreach (var score in scores)
        {
            // A null PlayerName is shown as "Anonymous", and the score is explicitly cast to int.
            entries.Add(new LeaderboardEntry
            {
                playerName = score.PlayerName  ?? "Anonymous",
                score = (int)score.Score,
                isLocalPlayer = score.isLocalPlayer,
            });
        }
        return entries;
    } 
}
