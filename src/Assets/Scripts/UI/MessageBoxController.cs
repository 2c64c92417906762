/*
 * Shows a title and message on two TextMeshPro labels, and onOkClick hides the box by deactivating
 * its own GameObject.
 */
using TMPro;
using UnityEngine;

public class MessageBoxController : MonoBehaviour
{
    public TextMeshPro Message;
    public TextMeshPro Title;

    public void SetTitleAndMessage(string title, string message)
    {
        Title.text = title;
        try
        {
            Message.text = message;
        }
        catch (System.Exception e)
        {
            // If setting the message throws, the exception text is shown in its place.
            Message.text = e.ToString();
        }
    }

    public void onOkClick()
    {
        gameObject.SetActive(false);
    }
}
