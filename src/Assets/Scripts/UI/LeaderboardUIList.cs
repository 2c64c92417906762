/// <summary>
/// The main component. Defines the Data Type and the Prefab Type.
/// </summary>
public class LeaderboardUIList : UIList<LeaderboardEntry, LeaderboardListItem>
{
}
