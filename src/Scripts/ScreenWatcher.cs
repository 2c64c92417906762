/*
 * Polls device orientation, screen orientation and screen resolution every frame. It compares each
 * with the last value stored in a static property and raises the matching GameEvent when one
 * changes. Start records the starting values first, so the initial state is not reported as a
 * change. getCurrentStatus reads the same static properties, so it shows what Update last saw, or
 * default values before Start runs.
 */
using UnityEngine;

public class ScreenWatcher : MonoBehaviour
{
    [SerializeField] private GameEvent ScreenOrientationChangeEvent;
    [SerializeField] private GameEvent ScreenResolutionChangeEvent;
    [SerializeField] private GameEvent InputOrientationChangeEvent;

    public static DeviceOrientation lastOrientationbyInput { get; private set; }
    public static ScreenOrientation lastOrientationbyScreen { get; private set; }
    public static Resolution lastScreenResolution { get; private set; }

    private void Start()
    {
        lastOrientationbyInput = Input.deviceOrientation;
        lastOrientationbyScreen = Screen.orientation;
        lastScreenResolution = Screen.currentResolution;

        Debug.Log("Orientation by Input is: " + Input.deviceOrientation.ToString());
        Debug.Log("Screen.Orientation is:" + Screen.orientation.ToString());
        Debug.Log("Resolution is " + Screen.currentResolution.ToString());
    }

    private void Update()
    {
        // screen orientation 
        DeviceOrientation orientationbyInput = Input.deviceOrientation;

        //Ignore unknown orientation
        if (orientationbyInput != lastOrientationbyInput && orientationbyInput != DeviceOrientation.Unknown)
        {
            // The new value is stored before the event is raised, so listeners that read
            // lastOrientationbyInput already see it.
            lastOrientationbyInput = orientationbyInput;
            OnOrientationChanged(orientationbyInput);
        }

        // screen orientation
        ScreenOrientation orientationByScreen = Screen.orientation;

        if (orientationByScreen != lastOrientationbyScreen)
        {
            lastOrientationbyScreen = orientationByScreen;
            OnOrientationChangedByScreen(lastOrientationbyScreen);
        }

        // screen resolution
        if (!lastScreenResolution.Equals(Screen.currentResolution))
        {
            // Updated before raising the event, matching the orientation checks above.
            lastScreenResolution = Screen.currentResolution;
            OnResolutionChanged(lastScreenResolution);
        }
    }

    void OnOrientationChanged(DeviceOrientation newOrientation)
    {
        Debug.Log("Orientation by Input changed to: " + newOrientation.ToString());

        InputOrientationChangeEvent.Raise(this, newOrientation);
    }

    void OnOrientationChangedByScreen(ScreenOrientation newOrientation)
    {
        Debug.Log("Orientation by Screen changed to: " + newOrientation.ToString());

        ScreenOrientationChangeEvent.Raise(this, newOrientation);
    }

    void OnResolutionChanged(Resolution newResolution)
    {
        Debug.Log("Resolution changed to " + newResolution.ToString());
        ScreenResolutionChangeEvent.Raise(this, newResolution);
    }

    /// <summary>
    /// Joins resolution, screen orientation and device orientation in that order, separated by
    /// spaces.
    /// </summary>
    public static string getCurrentStatus()
    {
        string status = lastScreenResolution + " " + lastOrientationbyScreen + " " + lastOrientationbyInput;

        Debug.Log(status);

        return status;
    }
}
