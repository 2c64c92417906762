using TMPro;
using UnityEngine;


/// <summary>
/// The main component. Defines the Data Type and the Prefab Type.
/// </summary>
public class PlayerUIList : UIList<NetworkPlayerEntry, NetworkPlayerListItem>
{
}
