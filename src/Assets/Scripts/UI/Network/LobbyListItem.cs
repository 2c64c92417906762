/*
 * Renders one lobby row and handles joining or leaving that lobby. SetData copies the LobbyEntry
 * fields into text blocks and registers click handlers on the join and leave buttons. It picks
 * which button to show from three things: whether this is the player's own lobby, whether it is
 * the current lobby, and its status. The click handlers call LobbyManager asynchronously, then
 * update the status text and button visibility themselves.
 */
using Nova;
using PrimeTween;
using UnityEngine;

public class LobbyListItem : MonoBehaviour, IUIListItem<LobbyEntry>, ISelectableListItem
{
    [SerializeField] private TextBlock nameText;
    [SerializeField] private TextBlock statusText;
    [SerializeField] private TextBlock eloText;
    [SerializeField] private TextBlock playerLevelText;
    [SerializeField] private TextBlock platformText;
    [SerializeField] private TextBlock localeText;
    [SerializeField] private UIBlock2D joinButton;
    [SerializeField] private UIBlock2D leaveButton;
    private string LobbyID;
    private bool isMyLobby;
    public UIBlock2D Background;

    private System.Action onClick;
    private Tween pulseTween;

    public UIBlock RootBlock => Background;

    // --- IUIListItem & ISelectableListItem Implementation ---
    public void SetData(LobbyEntry data, int index)
    {
        LobbyID = data.lobbyID;
        nameText.Text = data.PlayerName;
        statusText.Text = data.LobbyStatus;
        eloText.Text = data.Elo;
        playerLevelText.Text = data.PlayerLevel;
        platformText.Text = data.Platform;
        localeText.Text = data.Locale;
        isMyLobby = data.isMyLobby;

        joinButton.AddGestureHandler<Gesture.OnClick>(OnJoinClicked, true);
        leaveButton.AddGestureHandler<Gesture.OnClick>(OnLeaveClicked, true);
        Background.Color = (index % 2 == 0)
        ? new Color(1, 1, 1, 0.04f)
        : new Color(1, 1, 1, 0);

        if (!isMyLobby)
        {
            // For a lobby the player does not own, only Leave is shown if it is the current lobby.
            // Otherwise Join alone is shown when its status equals the open enum name, and neither
            // button appears for any other status, such as "Unknown".
            if (LobbyManager.Instance.CurrentLobby == null || LobbyID != LobbyManager.Instance.CurrentLobby.Id)
            {
                //not in any lobby - in which case we need a join button
                //OR not in this lobby - in which case we need a leave and a join
                if (data.LobbyStatus == LobbyManager.LobbyStatusValues.open.ToString())
                {
                    joinButton.gameObject.SetActive(true);
                    leaveButton.gameObject.SetActive(false);
                    return;
                }
                joinButton.gameObject.SetActive(false);
                leaveButton.gameObject.SetActive(false);
                return;
            }
            joinButton.gameObject.SetActive(false);
            leaveButton.gameObject.SetActive(true);
            return;
        }
        else
        {
            // The player's own lobby leaves both buttons as they were. Its name pulses red to
            // white for ten 0.5 s yoyo cycles, after any earlier pulse is stopped.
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
    }

    public void SetupInteraction(System.Action onClick)
    {
        this.onClick = onClick;
    }

    private async void OnJoinClicked(Gesture.OnClick evt)
    {
        Debug.Log("Joining: " + nameText.Text + " " + LobbyID);
        // The status text is set before the await and again after JoinLobby completes. If the call
        // throws, the rest of the method does not run and the buttons stay as they were.
        statusText.Text = "Joining: " + nameText.Text;
        await LobbyManager.Instance.JoinLobby(LobbyID, nameText.Text);
        statusText.Text = "Joined " + nameText.Text;
        joinButton.gameObject.SetActive(false);
        leaveButton.gameObject.SetActive(true);
    }

    private async void OnLeaveClicked(Gesture.OnClick evt)
    {
        Debug.Log("Leaving: " + nameText.Text + " " + LobbyID);
        // This follows the same pattern as joining: Join is shown again only after
        // LeaveCurrentLobbyAsync finishes without throwing.
        statusText.Text = "Leaving: " + nameText.Text;
        await LobbyManager.Instance.LeaveCurrentLobbyAsync(true);
        statusText.Text = "Lobby Left";
        joinButton.gameObject.SetActive(true);
        leaveButton.gameObject.SetActive(false);
    }
}
