/*
 * Downloads a JSON config at startup, checks it, stores the AES key, IV and minimum version in
 * static fields, and raises notValidVersionEvent when the running app is older than that minimum.
 * A failed download, parse or check logs an error and returns early, so the static fields keep
 * their earlier values, which are null if nothing has loaded yet. Start is async and signals
 * nothing when it finishes, so code reading the static fields may see null until the request
 * completes.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Threading.Tasks;
using System;

public class RemoteGameDataLoader : MonoBehaviour
{
    public static string AESKeyBase64;
    public static string AESIVBase64;
    public static string MinVersionRequired;

    [SerializeField] private GameEvent notValidVersionEvent;

    [SerializeField] private string ConfigUrl = "https://config.example/static/game_config.json";

    private async void Start()
    {
        await LoadGameConfig();
    }

    private async Task LoadGameConfig()
    {
        using UnityWebRequest request = UnityWebRequest.Get(ConfigUrl);
        await request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("❌ Failed to load game config: " + request.error);
            return;
        }

        string json = request.downloadHandler.text;
        GlobalGameConfig config;

        try
        {
            config = JsonUtility.FromJson<GlobalGameConfig>(json);
        }
        catch
        {
            Debug.LogError("❌ Failed to parse game config JSON.");
            return;
        }

        // The check runs before anything is stored, so an incomplete config never replaces values
        // that are already loaded.
        if (!IsValidConfig(config))
        {
            Debug.LogError("❌ Game config is invalid or incomplete. Load aborted.");
            return;
        }

        // Save values
        AESKeyBase64 = config.aes_key_base64;
        AESIVBase64 = config.aes_iv_base64;
        MinVersionRequired = config.min_version_required;

        Debug.Log("✅ Game config loaded and validated.");
        // Check version
        if (!IsAppVersionAllowed(config.min_version_required))
        {
            // The values are stored before this check, so they are still kept when the app is too
            // old. The event carries the required version string.
            Debug.LogError($"❌ This version ({Application.version}) is below required version {config.min_version_required}. Access denied.");
            notValidVersionEvent.Raise(this, config.min_version_required);
        }

    }

    /// <summary>
    /// System.Version compares each number part separately, so "1.4" is below "1.10". A string it
    /// cannot parse, such as "2" or "1.0-beta", throws and is treated as allowed.
    /// </summary>
    private bool IsAppVersionAllowed(string minVersion)
    {
        try
        {
            Version current = new Version(Application.version);
            Version required = new Version(minVersion);
            return current >= required;
        }
        catch
        {
            Debug.LogWarning("⚠️ Failed to compare app version. Assuming valid.");
            return true;
        }
    }

    private bool IsValidConfig(GlobalGameConfig config)
    {
        // Only the length is checked and nothing is decoded. 44 is the padded Base64 length of 32
        // bytes, and a 16-byte IV encodes to 24 characters, or 22 without padding.
        if (string.IsNullOrWhiteSpace(config.aes_key_base64) || config.aes_key_base64.Length < 44)
        {
            Debug.LogWarning("⚠️ AES key appears invalid.");
            return false;
        }

        if (string.IsNullOrWhiteSpace(config.aes_iv_base64) || config.aes_iv_base64.Length < 22)
        {
            Debug.LogWarning("⚠️ AES IV appears invalid.");
            return false;
        }

        if (string.IsNullOrWhiteSpace(config.min_version_required))
        {
            Debug.LogWarning("⚠️ min_version_required is missing.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// JsonUtility matches JSON keys to these field names exactly, so the snake_case names must
    /// stay as they are.
    /// </summary>
    [Serializable]
    private class GlobalGameConfig
    {
        public string aes_key_base64;
        public string aes_iv_base64;
        public string min_version_required;
    }
}
