/*
 * Keeps one client identity record for the app's lifetime. On Awake it reads an encrypted JSON
 * file from the persistent data folder, decrypts and parses it with SimpleEncryption and
 * JsonUtility, or creates a new identity, and then exposes it through static members. Every static
 * member reads through Instance, so before the first Awake runs Identity is null, the GUID and
 * session accessors return "unknown", and SaveIdentity does nothing. Each change to the name,
 * email or game stats ends in SaveIdentity, which encrypts the whole record and rewrites the file.
 */
using System;
using System.IO;
using UnityEngine;

public class ClientIdentityManager : MonoBehaviour
{
    public static ClientIdentityManager Instance { get; private set; }

    public static ClientIdentity Identity
    {
        get => Instance?.identity;
        set
        {
            if (Instance != null)
                Instance.identity = value;
        }
    }

    private const string IdentityKey = "client_identity";
    private ClientIdentity identity;
    private const string IdentityFileName = "client_identity.json";

    private void Awake()
    {
        // Any later copy destroys its own GameObject, so Instance stays on the first manager and
        // the identity is loaded only once.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        identity = LoadOrCreateIdentity();
    }

    private ClientIdentity LoadOrCreateIdentity()
    {
        string json = null;
        string filePath = Path.Combine(Application.persistentDataPath, IdentityFileName);

        if (File.Exists(filePath))
        {
            json = File.ReadAllText(filePath);
        }

        // A missing file and an empty file both reach the else branch and get a fresh identity.
        if (!string.IsNullOrEmpty(json))
        {
            // Only text carrying the prefix that SimpleEncryption.Encrypt writes is decrypted; any
            // other content is deleted and replaced.
            if (json.StartsWith("ENC:"))
            {
                try
                {
                    string decrypted = SimpleEncryption.Decrypt(json);
                    identity = JsonUtility.FromJson<ClientIdentity>(decrypted);

                    // A null parse result is replaced in memory only; the file stays and is
                    // overwritten by the SaveIdentity call below.
                    if (identity == null)
                    {
                        Debug.LogWarning("❗ Decrypted JSON but failed to deserialize identity. Creating new one.");
                        identity = ClientIdentity.GenerateNew(null, null);
                    }
                }
                catch (Exception e)
                {
                    // Bad Base64, a padding error or a parse failure all end up here, so a damaged
                    // file is removed and startup continues with a new identity.
                    Debug.LogWarning("❗ Decryption failed: " + e.Message + ". Deleting corrupted identity.");
                    File.Delete(filePath);
                    identity = ClientIdentity.GenerateNew(null, null);
                }
            }
            else
            {
                Debug.LogWarning("⚠️ Old unencrypted identity detected. Deleting and creating new encrypted identity.");
                Debug.LogWarning(json);
                File.Delete(filePath);
                identity = ClientIdentity.GenerateNew(null, null);
            }
        }
        else
        {
            identity = ClientIdentity.GenerateNew(null, null);
            Debug.Log("ℹ️ No identity found. Created new one.");
        }

        // A missing or blank name gets a generated one such as "SoggyPickle_48213".
        if (string.IsNullOrWhiteSpace(identity.playerName))
            identity.playerName = DefaultUsernameGenerator.GenerateUsername();

        // Every branch reaches these steps, so each launch refreshes the last-launch value and
        // writes the file back in encrypted form.
        identity.UpdateLastLaunch();
        SaveIdentity();
        return identity;
    }


    /// <summary>
    /// data must be a GameModel. Each of its Stats counters is added to the matching lifetime
    /// total, so 3 stored won tricks plus 2 from this game gives 5, and the totals are then saved.
    /// </summary>
    public void updateStats(Component sender, object data)
    {
        GameModel game = (GameModel)data;

        Identity.StatsWonTricks += game.Stats.WonTricks;
        Identity.StatsLostTricks += game.Stats.LostTricks;

        Identity.StatsWonRounds += game.Stats.WonRounds;
        Identity.StatsLostRounds += game.Stats.LostRounds;

        Identity.StatsWonGames += game.Stats.WonGames;
        Identity.StatsLostGames += game.Stats.LostGames;

        Identity.StatsWonMatches += game.Stats.WonMatches;
        Identity.StatsLostMatches += game.Stats.LostMatches;

        Identity.StatsWonPoints += game.Stats.WonPoints;
        Identity.StatsLostPoints += game.Stats.LostPoints;

        Identity.StatsWonByPoints += game.Stats.WonByPoints;
        Identity.StatsLostByPoints += game.Stats.LostByPoints;

        Identity.StatsWonBy16er += game.Stats.WonBy16er;
        Identity.StatsLostBy16er += game.Stats.LostBy16er;

        Identity.StatsWonBy24er += game.Stats.WonBy24er;
        Identity.StatsLostBy24er += game.Stats.LostBy24er;

        Identity.StatsWonBy4AndLast += game.Stats.WonBy4AndLast;
        Identity.StatsLostBy4AndLast += game.Stats.LostBy4AndLast;

        Identity.StatsBadMoves += game.Stats.BadMoves;

        SaveIdentity();
    }

    /// <summary>
    /// The name is stored and flagged as changed on every call, so the identity is saved every
    /// time. The email is reassigned only when it differs from the stored value.
    /// </summary>
    public static void SetPlayerInfo(string name, string email)
    {
        bool needChange = false;

        Identity.playerName = name;
        Identity.HasChangedPlayerName = true;
        needChange = true;

        if (!email.Equals(Identity.email))
        {
            Identity.email = email;
            needChange = true;
        }

        if (needChange)
        {
            SaveIdentity();
        }
    }


    /// <summary>
    /// Serializes the whole identity, encrypts it, and replaces the file's entire contents.
    /// </summary>
    public static void SaveIdentity()
    {
        if (Identity == null)
            return;

        string json = JsonUtility.ToJson(Identity);
        string encrypted = SimpleEncryption.Encrypt(json);

        File.WriteAllText(Path.Combine(Application.persistentDataPath, IdentityFileName), encrypted);

        Debug.Log("✅ Encrypted and saved client identity locally.");
    }


    /// <summary>
    /// GUID and session fall back to "unknown" when there is no identity, while the other accessors
    /// return null.
    /// </summary>
    public static string CurrentGUID => Identity?.guid ?? "unknown";
    public static string CurrentSessionID => Identity?.sessionID ?? "unknown";
    public static string CurrentBuildGUID => Identity?.buildGUID;
    public static string CurrentPlayerName => Identity?.playerName;
    public static string CurrentEmail => Identity?.email;
    public static ClientIdentity Current => Identity;
}
