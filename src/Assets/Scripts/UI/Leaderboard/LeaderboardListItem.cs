/*
 * Renders one leaderboard row for a Nova-based UI list. SetData writes the rank, name and score,
 * and marks the local player's row with red text and a pulsing name. SetupInteraction stores a
 * click callback that OnMouseDown invokes.
 */
using Nova;
using PrimeTween;
using UnityEngine;

public class LeaderboardListItem : MonoBehaviour, IUIListItem<LeaderboardEntry>, ISelectableListItem
{
    [SerializeField] private TweenSettings tweenSettings;

    public TextBlock RankText;
    public TextBlock NameText;
    public TextBlock ScoreText;
    public UIBlock2D Background;

    private System.Action onClick;
    private Tween pulseTween;

    public UIBlock RootBlock => Background;

    // --- IUIListItem & ISelectableListItem Implementation ---
    public void SetData(LeaderboardEntry data, int index)
    {
        // index is zero-based, so row 0 shows rank 1.
        RankText.Text = (index + 1).ToString();
        NameText.Text = data.playerName;
        ScoreText.Text = data.score.ToString();

        // Highlight Local Player
        if (data.isLocalPlayer)
        {
            RankText.Color = Color.red;
            ScoreText.Color = Color.red;
            RankText.Text = "->";

            // Any earlier tween is stopped first, so a row that gets new data never runs two
            // tweens on its name. Ten yoyo cycles of 0.5 s end back on red.
            pulseTween.Stop();
            pulseTween = Tween.Custom(
                Color.red, 
                Color.white, 
                0.5f, 
                newVal => NameText.Color = newVal,
                Ease.Default,
                10, 
                CycleMode.Yoyo
            );
        }
        else
        {
            pulseTween.Stop();
            RankText.Color = NameText.Color = ScoreText.Color = Color.white;
            // Even rows get a faint white tint and odd rows are transparent, which gives
            // alternating stripes.
            Background.Color = (index % 2 == 0) 
                ? new Color(1, 1, 1, 0.04f) 
                : new Color(1, 1, 1, 0); 
        }
    }

    public void SetupInteraction(System.Action onClick)
    {
        this.onClick = onClick;
    }

    private void OnMouseDown()
    {
        onClick?.Invoke();
    }
}
