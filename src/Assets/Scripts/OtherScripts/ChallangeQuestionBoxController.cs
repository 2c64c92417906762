/*
 * Handles the two buttons of a challenge prompt. Each closes the box through the base OK handler
 * and then raises UIChallangeAnswer with false for deny or true for accept.
 */
using UnityEngine;

public class ChallangeQuestionBoxController : MessageBoxController
{
    [SerializeField] GameEvent UIChallangeAnswer;

    public void onButtonDeDenied()
    {
        Debug.Log("Denying challange");
        base.onOkClick();
        UIChallangeAnswer.Raise(this, false);
    }

    public void onButtonAccepted()
    {
        Debug.Log("Accepting challange");
        base.onOkClick();
        UIChallangeAnswer.Raise(this, true);
    }
}
