/*
 * Initializes Unity Services and then signs in, pushing the locally stored player name to a fresh
 * anonymous account. The id and name properties read the signed-in account.
 */
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;

/// <summary>Initializes Unity Gaming Services for the game's environment and signs the player in anonymously.</summary>
public static class UnityAuthenticator
{
    /// <summary>
    /// Must be set before InitializeUnityServicesWithEnv runs to target another environment.
    /// </summary>
    public static string EnvironmentName = "production";

    public static bool _isInitialized;

    /// <summary>
    /// Null while not signed in; the same holds for UnityPlayerName.
    /// </summary>
    public static string UnityPlayerId => AuthenticationService.Instance.IsSignedIn ? AuthenticationService.Instance.PlayerId : null;

    public static string UnityPlayerName => AuthenticationService.Instance.IsSignedIn ? AuthenticationService.Instance.PlayerName : null;

    public static async Task InitializeUnityServicesWithEnv()
    {
        await UnityServices.InitializeAsync(new InitializationOptions().SetEnvironmentName(EnvironmentName));
        // Sign-in and the name update are skipped for a player already signed in.
        if (!AuthenticationService.Instance.IsSignedIn)
        {
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
            if (ClientIdentityManager.CurrentPlayerName != null)
                await AuthenticationService.Instance.UpdatePlayerNameAsync(ClientIdentityManager.CurrentPlayerName);
        }
        // Reached only if every await succeeded; if one throws, the flag keeps its old value.
        _isInitialized = true;
    }
}
