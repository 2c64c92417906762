/*
 * Tracks Nova navigation focus while enabled, subscribing in OnEnable and unsubscribing in
 * OnDisable, and keeps the last non-null focused block. RefocusAfterDelay waits 0.1 s of unscaled
 * time and then focuses that block, or the fallback target if no block was recorded, and logs a
 * warning if neither exists.
 */
using UnityEngine;
using Nova;
using System.Collections;

[DisallowMultipleComponent]
public class NovaFocusMonitor : MonoBehaviour
{
    [Tooltip("Optional: Fallback focus target when focus is lost")]
    [SerializeField] private UIBlock fallbackFocusTarget;

    private UIBlock lastFocused;

    void OnEnable()
    {
        Navigation.OnNavigationFocusChanged += HandleFocusChanged;
    }

    void OnDisable()
    {
        Navigation.OnNavigationFocusChanged -= HandleFocusChanged;
    }

    private void HandleFocusChanged(uint controlID, UIBlock focused)
    {
        Debug.Log($"[NovaFocusMonitor] ControlID: {controlID}, Focus changed to: {focused?.name ?? "null"}");
        
        // A null focus is logged but does not clear lastFocused, so the earlier block stays
        // available for refocusing.
        if(focused != null)
        {
            lastFocused = focused;
        }

    }

    private IEnumerator RefocusAfterDelay()
    {
        // Realtime waiting still passes while Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(0.1f);

        if (lastFocused != null)
        {
            Debug.Log("[NovaFocusMonitor] Reapplying focus to last known target.");
            Navigation.Focus(lastFocused);
        }
        else if (fallbackFocusTarget != null)
        {
            Debug.Log("[NovaFocusMonitor] Reapplying focus to fallback target.");
            Navigation.Focus(fallbackFocusTarget);
        }
        else
        {
            Debug.LogWarning("[NovaFocusMonitor] No UIBlock available to restore focus.");
        }
    }
}
