/*
 * Caches the required TextBlock and any TextMeshPro on the same object in Awake. ResetFont only
 * logs its call, and only when Verbose is set.
 */
using Nova;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextBlock))]
public class NovaFontTMPDiagnostic : MonoBehaviour
{
    public float MaxAllowedWidth = 8192f;
    public float MaxAllowedHeight = 8192f;
    public bool Verbose = true;

    private TextBlock textBlock;
    private TextMeshPro tmp;

    void Awake()
    {
        textBlock = GetComponent<TextBlock>();
        tmp = GetComponent<TextMeshPro>();
    }

    public void ResetFont()
    {
        if (Verbose)
        {
            Debug.Log($"[Diagnostic] Font reset triggered for {gameObject.name}");
        }
    }
}
