/*
 * Exposes an OnBadMove method whose body is empty, so calling it has no effect.
 */
using UnityEngine;
using Nova;

public class VibrationController : MonoBehaviour
{
    public void OnBadMove()
    {
    }
}
