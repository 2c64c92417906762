/*
 * Turns the system info text into a list of non-blank line entries each time the component is
 * enabled. If either inspector reference is missing, it logs an error and leaves the list
 * unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using Nova;                 
using UnityEngine.UIElements; 

public class SysInfoUiController : MonoBehaviour
{
    public struct SystemInfoLine
    {
        public string Text;
    }

    [Header("Assign your Nova ScrollView")]
    [SerializeField] private ScrollView      ScrollView;
    [Header("Assign your line prefab (must contain a TextBlock)")]
    [SerializeField] private GameObject      ListItemPrefab;

    private List<SystemInfoLine> data = new List<SystemInfoLine>();

    private void OnEnable()
    {
        if (ScrollView == null || ListItemPrefab == null)
        {
            Debug.LogError("NovaSystemInfoList: Assign ScrollView and ListItemPrefab in the Inspector.");
            return;
        }

        Refresh();
    }

    /// <summary>
    /// Clears the list before refilling it, so repeated calls do not pile up lines. "A\n\n  \nB"
    /// yields two entries, A and B. Splitting only on '\n' leaves a trailing '\r' on lines that end
    /// in "\r\n".
    /// </summary>
    public void Refresh()
    {
        // split into lines, drop empties
        var lines = SystemInfoDisplay.GetSystemInfoString()
                            .Split(new[] {'\n'}, System.StringSplitOptions.None);

        data.Clear();
        foreach (var line in lines)
        {
            // Skip blank or whitespace-only lines
            if (string.IsNullOrWhiteSpace(line))
                continue;

            var info = new SystemInfoLine { Text = line };
            data.Add(info);
            
        }
    }

    private void BindItem(GameObject item, int index)
    {
        // Finds the first TextBlock under 'item' and assigns the Text field
        var txt = item.GetComponentInChildren<TextBlock>();
        if (txt != null && index >= 0 && index < data.Count)
        {
            // guarded against possibly missing entries
            txt.Text = data[index].Text;
        }
    }
}
