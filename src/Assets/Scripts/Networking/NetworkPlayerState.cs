/*
 * Holds each networked player's display name and ready flag in variables that every peer can read
 * but only the server writes. The owning client sends its name once on spawn, and changes the
 * ready flag through an owner-only server RPC.
 */
using Unity.Netcode;
using Unity.Collections;
using UnityEngine;

public class NetworkPlayerState : NetworkBehaviour
{
    // Only the server writes; clients send changes through ServerRpcs. Everyone can read.
    public NetworkVariable<FixedString64Bytes> DisplayName =
        new NetworkVariable<FixedString64Bytes>(
            default,
            NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission.Server
        );

    public NetworkVariable<bool> IsReady =
        new NetworkVariable<bool>(
            false,
            NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission.Server
        );

    public override void OnNetworkSpawn()
    {
        if (IsOwner)
        {
            // Falls back to a name built from the owner's client id, such as "Player 3", when no
            // current player name is set.
            var name = ClientIdentityManager.CurrentPlayerName
                       ?? $"Player {OwnerClientId}";
            SubmitNameServerRpc(name);
        }
    }

    /// <summary>
    /// RequireOwnership lets only the owning client invoke this, so one client cannot rename
    /// another's player.
    /// </summary>
    [ServerRpc(RequireOwnership = true)]
    private void SubmitNameServerRpc(FixedString64Bytes name)
    {
        DisplayName.Value = name;
    }

    [ServerRpc(RequireOwnership = true)]
    public void SetReadyServerRpc(bool ready) => IsReady.Value = ready;
}
