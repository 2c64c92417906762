/*
 * Renders one player row in the lobby's player list and lets the local player challenge others.
 * SetData fills the texts and marks the row as local when its PlayerId matches the signed-in Unity
 * Authentication player. Local rows get red text and a pulsing name. The challenge button appears
 * only for other players whose status is available, and clicking it sends the challenge through
 * ChallengeManager.
 */
using Nova;
using PrimeTween;
using UnityEngine;

public class NetworkPlayerListItem : MonoBehaviour, IUIListItem<NetworkPlayerEntry>, ISelectableListItem
{
    [SerializeField] private TextBlock nameText;
    [SerializeField] private TextBlock statusText;
    [SerializeField] private TextBlock eloText;
    [SerializeField] private TextBlock playerLevelText;
    [SerializeField] private TextBlock playerPlatformText;
    [SerializeField] private TextBlock playerLocaleText;
    [SerializeField] private UIBlock2D challengeButton;
    public UIBlock2D Background;

    private bool isLocalPlayer;
    private System.Action onClick;
    private string playerID;
    private Tween pulseTween;

    public UIBlock RootBlock => Background;

    // --- IUIListItem & ISelectableListItem Implementation ---
    public void SetData(NetworkPlayerEntry data, int index)
    {
        nameText.Text = data.PlayerName;
        statusText.Text = data.PlayerStatus;
        eloText.Text = data.elo;
        playerLevelText.Text = data.PlayerLevel;      
        playerPlatformText.Text = data.Platform;
        playerLocaleText.Text = data.Locale;
        playerID = data.PlayerId;

        // Whether the row is local comes from comparing against AuthenticationService's PlayerId,
        // not from any field of the entry.
        isLocalPlayer = Unity.Services.Authentication.AuthenticationService.Instance.PlayerId == data.PlayerId;

        if (isLocalPlayer)
        {
            nameText.Color  = Color.red;
            statusText.Color = Color.red;
            eloText.Color = Color.red;
            playerLevelText.Color = Color.red;
            challengeButton.gameObject.SetActive(false);
            pulseTween.Stop();
            pulseTween = Tween.Custom(
                Color.red,
                Color.white,
                0.5f,
                newVal => nameText.Color = newVal,
                Ease.Default,
                10,
                CycleMode.Yoyo
            );
        }
        else
        {
            // Stopping the pulse and resetting all four colours to white clears any local-player
            // styling left from earlier data on this row.
            pulseTween.Stop();
            nameText.Color = statusText.Color = eloText.Color = playerLevelText.Color = Color.white;
            Background.Color = (index % 2 == 0)
                ? new Color(1, 1, 1, 0.04f)
                : new Color(1, 1, 1, 0);
        }

        if (!isLocalPlayer)
        {
            // The status must equal the available enum name exactly. "Unknown" or any other value
            // falls through and hides the button.
            if (data.PlayerStatus == ChallengeManager.challangeStatusValues.available.ToString())
            {
                challengeButton.gameObject.SetActive(true);
                challengeButton.AddGestureHandler<Gesture.OnClick>(OnChallengeClicked, true);
                return;
            }
        }
        challengeButton.gameObject.SetActive(false);
    }

    public void SetupInteraction(System.Action onClick)
    {
        this.onClick = onClick;
    }

    private async void OnChallengeClicked(Gesture.OnClick evt)
    {
        // Only a successful send updates the status text. On false, the row stays unchanged.
        bool success = await ChallengeManager.Instance.SendChallenge(playerID, nameText.Text);
        if (success)
        {
            statusText.Text = "Challange sent to " + nameText.Text;
        }
    }
}
