/*
 * Collects a player name. The field is pre-filled with a stripped copy of the current name, and OK
 * accepts the text only if it is 7 to 50 letters, digits, underscores or hyphens. A valid name is
 * stored through ClientIdentityManager, raised on userInfoSetEvent, and the box closes; an invalid
 * name is stripped back into the field and the rules text turns red.
 */
using System.Text.RegularExpressions;
using Nova;
using NovaSamples.UIControls;
using TMPro;
using UnityEngine;
using NovaSampleApp.TextEditing;

public class PlayerInputController : MonoBehaviour
{
    [SerializeField] private TextMeshPro Title;
    [SerializeField] private UIBlock2D NameInputBlock;
    [SerializeField] private TextMeshPro NameInput;
    [SerializeField] private TextMeshPro NameInputPlaceholder;
    [SerializeField] private TextMeshPro InputRules;
    [SerializeField] private GameEvent userInfoSetEvent;
    
    [SerializeField] public UIBlock btnCancel;
    public void setPlaceHolder(string str)
    {
        NameInputPlaceholder.text = "";
        NameInput.text = sanitizeName(str);
    }

    public void onCancelClick()
    {
        gameObject.SetActive(false);
    }

    public void onOkClick()
    {
        string str = NameInput.text;

        if (!IsValidName(str))
        {
            NameInput.text = sanitizeName(str);
            InputRules.color = Color.red;
            return;
        }

        InputRules.color = Color.green;
        ClientIdentityManager.SetPlayerInfo(str, "");
        
        userInfoSetEvent.Raise(this, str);

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Removes spaces and any character outside letters, digits, underscore and hyphen, then cuts
    /// the result to 50, so "ab cd!" becomes "abcd". The result can still be shorter than 7 and
    /// fail IsValidName.
    /// </summary>
    static string sanitizeName(string name)
    {
        name = name.Replace(" ", "");
        name = Regex.Replace(name, @"[^a-zA-Z0-9_-]", "");

        // limit length to 50 to prevent db errors on server
        if (name.Length > 50)
        {
            name = name.Substring(0, 50);
        }

        return name;
    }

    static bool IsValidName(string name)
    {
        // Only allow letters, digits, underscore, or hyphen.
        return Regex.IsMatch(name, @"^[a-zA-Z0-9_-]{7,50}$");
    }

}
