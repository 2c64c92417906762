/*
 * Animates two fire objects, one per side, to show the score: at the start of a trick width
 * follows game points and height follows round points, and while a trick runs the depth of the
 * side owning the trick grows with its points. Both handlers take the (Component, object) form
 * used by GameEventListener responses and expect a GameModel as the payload.
 */
using UnityEngine;
using PrimeTween;

public class TrickFireController : MonoBehaviour
{
    [SerializeField] private GameObject PlayerFire;
    [SerializeField] private GameObject OponentFire;

    /// <summary>
    /// Base size of every axis before points are added.
    /// </summary>
    private const float initialScale = 5;
    private const float tweenDuration = 0.5f;
    private const Ease easing = Ease.OutCubic;

    /// <summary>
    /// Example: 2 points on an axis give 5 + 2 * 2.5 = 10.
    /// </summary>
    private const float scaleFactorX = 2.5f; //how much the size increases for each points in the trick
    private const float scaleFactorY = 2.5f; //how much the size increases for each points in the trick
    private const float scaleFactorZ = 2.5f; //how much the size increases for each points in the trick

    /// <summary>
    /// Only the z axis changes; the owner's fire grows and the other one returns to the base depth.
    /// </summary>
    public void onUpdateTrick(Component sender, object data)
    {
        GameModel gameModel = (GameModel)data;
        // A trick with no points leaves both fires as they are.
        if (gameModel.PointsInTrick > 0)
        {
            if (gameModel.Player.IsTrickOwner)
            {
                Vector3 playerScale = PlayerFire.transform.localScale;
                playerScale.z = initialScale + gameModel.PointsInTrick * scaleFactorZ;

                Vector3 oponentScale = OponentFire.transform.localScale;
                oponentScale.z = initialScale;

                // Grouped tweens run side by side over 0.5 s.
                var sequence = Sequence.Create()
                .Group(Tween.ScaleZ(PlayerFire.transform, playerScale.z, tweenDuration, easing))
                .Group(Tween.ScaleZ(OponentFire.transform, oponentScale.z, tweenDuration, easing));
            }
            else
            {
                Vector3 playerScale = PlayerFire.transform.localScale;
                playerScale.z = initialScale;

                Vector3 oponentScale = OponentFire.transform.localScale;
                oponentScale.z = initialScale + gameModel.PointsInTrick * scaleFactorZ;

                var sequence = Sequence.Create()
                .Group(Tween.ScaleZ(PlayerFire.transform, playerScale.z, tweenDuration, easing))
                .Group(Tween.ScaleZ(OponentFire.transform, oponentScale.z, tweenDuration, easing));
            }
        }
    }

    /// <summary>
    /// Sets all three axes on both fires, resetting depth to the base size.
    /// </summary>
    public void onStartTrick(Component sender, object data)
    {
        GameModel gameModel = (GameModel)data;

        Vector3 playerScale = PlayerFire.transform.localScale;
        // Example: 2 game points and 1 round point give x = 10, y = 7.5.
        playerScale.x = initialScale + gameModel.Player.GamePoints * scaleFactorX;
        playerScale.y = initialScale + gameModel.Player.RoundPoints * scaleFactorY;
        playerScale.z = initialScale;

        Vector3 oponentScale = OponentFire.transform.localScale;
        oponentScale.x = initialScale + gameModel.Opponent.GamePoints * scaleFactorX;
        oponentScale.y = initialScale + gameModel.Opponent.RoundPoints * scaleFactorY;
        oponentScale.z = initialScale;

        var sequence = Sequence.Create()
        .Group(Tween.Scale(PlayerFire.transform, playerScale, tweenDuration, easing))
        .Group(Tween.Scale(OponentFire.transform, oponentScale, tweenDuration, easing));
    }
}
