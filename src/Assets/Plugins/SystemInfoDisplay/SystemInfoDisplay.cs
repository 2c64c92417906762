/*
 * Builds plain-text reports of the running app, device hardware, graphics, battery and screen from
 * Unity's static APIs, and draws them with the legacy immediate-mode GUI. GetSystemInfoString
 * concatenates a short report, while GetDetailedSystemInfoString fills a StringBuilder section by
 * section and adds input, sensor, location, keyboard, joystick and XR state, formatting vectors,
 * quaternions and rects through the private helpers at the end. OnGUI draws the short report in a
 * full-screen label. DrawDetailedSystemInfo lays the detailed report out in a padded scroll view,
 * whose position lives in the scroll field between calls. Both reports read live values each time
 * they are built, so nothing is cached.
 */
using UnityEngine;

public class SystemInfoDisplay : MonoBehaviour
{
    /// <summary>
    /// Scroll offset for DrawDetailedSystemInfo; GUILayout.BeginScrollView returns the updated
    /// offset, and it must be fed back on the next GUI pass or the view snaps back to the top.
    /// </summary>
    private Vector2 scroll;
    /// <summary>
    /// Builds the short report by string concatenation; every entry ends in "\n", and a doubled
    /// "\n" separates the groups.
    /// </summary>
    public static string GetSystemInfoString()
    {
        string s = "";

        s += $"Input.deviceOrientation: {Input.deviceOrientation}\n";

        s += $"Screen Width: {Screen.width}px\n";
        s += $"Screen Height: {Screen.height}px\n";
        s += $"DPI: {Screen.dpi}\n";
        s += $"Orientation: {Screen.orientation}\n";
        s += $"Fullscreen: {Screen.fullScreen}\n";

        s += $"Current Resolution: {Screen.currentResolution.width}x{Screen.currentResolution.height} @{Screen.currentResolution.refreshRate}Hz\n";
        s += $"Supported Resolutions:\n";
        var resolutions = Screen.resolutions;
        // Each supported resolution produces two lines, one with the integer refreshRate and one
        // with refreshRateRatio.
        foreach (var resolution in resolutions)
        {
            s += $"   {resolution.width}x{resolution.height} @{resolution.refreshRate}Hz\n";
            s += $"   {resolution.width}x{resolution.height} @{resolution.refreshRateRatio}Hz\n";
        }

        s += $"\n";

        s += $"Safe Area: {Screen.safeArea}\n";
        s += $"App Version: {Application.version}\n";
        s += $"App Identifier: {Application.identifier}\n";
        s += $"App Platform: {Application.platform}\n";
        s += $"Unity Version: {Application.unityVersion}\n";
        s += $"Is Editor: {Application.isEditor}\n";
        s += $"Is Mobile: {Application.isMobilePlatform}\n\n";

        s += "Device Model: " + SystemInfo.deviceModel + "\n";
        s += "Device Name: " + SystemInfo.deviceName + "\n";
        s += $"Device Type: {SystemInfo.deviceType}\n";
        s += "Operating System: " + SystemInfo.operatingSystem + "\n";
        s += $"Operating System Family: {SystemInfo.operatingSystemFamily}\n";
        s += "Processor Type: " + SystemInfo.processorType + "\n";
        s += $"Processor Count: {SystemInfo.processorCount}\n";
        s += $"Processor Frequency: {SystemInfo.processorFrequency} MHz\n";
        s += $"System Memory: {SystemInfo.systemMemorySize} MB\n\n";

        s += "Graphics Device Name: " + SystemInfo.graphicsDeviceName + "\n";
        s += "Graphics Device Vendor: " + SystemInfo.graphicsDeviceVendor + "\n";
        s += "Graphics Device Version: " + SystemInfo.graphicsDeviceVersion + "\n";
        s += $"Graphics API Type: {SystemInfo.graphicsDeviceType}\n";
        s += $"Graphics Memory: {SystemInfo.graphicsMemorySize} MB\n";
        s += $"Graphics MultiThreaded: {SystemInfo.graphicsMultiThreaded}\n";
        s += $"Max Texture Size: {SystemInfo.maxTextureSize}\n";
        s += $"NPOT Support: {SystemInfo.npotSupport}\n";
        s += $"Shader Level: {SystemInfo.graphicsShaderLevel}\n\n";

        // batteryLevel runs 0..1 and is negative when unknown, which prints "N/A"; here the scaled
        // float is printed unrounded, so 0.875 shows as "87.5%".
        s += "Battery Level: " + (SystemInfo.batteryLevel >= 0 ? $"{SystemInfo.batteryLevel * 100f}%" : "N/A") + "\n";
        s += $"Battery Status: {SystemInfo.batteryStatus}\n\n";
        return s;
    }

    /// <summary>
    /// Detailed report; the builder starts with room for 4096 characters so the usual output needs
    /// few regrowths, and sections are separated by blank lines.
    /// </summary>
    public static string GetDetailedSystemInfoString()
    {
        var sb = new System.Text.StringBuilder(4096);

        // Application
        sb.AppendLine("=== APPLICATION ===");
        sb.AppendLine("App Version: " + Application.version);
        sb.AppendLine("App Identifier: " + Application.identifier);
        sb.AppendLine($"Platform: {Application.platform}");
        sb.AppendLine("Unity Version: " + Application.unityVersion);
        sb.AppendLine($"Is Editor: {Application.isEditor}");
        sb.AppendLine($"Is Mobile Platform: {Application.isMobilePlatform}");
        sb.AppendLine();

        // System / Hardware
        sb.AppendLine("=== SYSTEM / HARDWARE ===");
        sb.AppendLine("Device Model: " + SystemInfo.deviceModel);
        sb.AppendLine("Device Name: " + SystemInfo.deviceName);
        sb.AppendLine($"Device Type: {SystemInfo.deviceType}");
        sb.AppendLine($"Operating System: {SystemInfo.operatingSystem} ({SystemInfo.operatingSystemFamily})");
        sb.AppendLine($"CPU: {SystemInfo.processorType}  |  Cores: {SystemInfo.processorCount}  |  ~{SystemInfo.processorFrequency} MHz");
        sb.AppendLine($"System Memory: {SystemInfo.systemMemorySize} MB");
        sb.AppendLine($"Supports Gyroscope: {SystemInfo.supportsGyroscope}");
        sb.AppendLine($"Supports Accelerometer: {SystemInfo.supportsAccelerometer}");
        sb.AppendLine($"Supports Location Service: {SystemInfo.supportsLocationService}");
        sb.AppendLine($"Supports Vibration: {SystemInfo.supportsVibration}");
        sb.AppendLine();

        // Graphics
        sb.AppendLine("=== GRAPHICS ===");
        sb.AppendLine("GPU: " + SystemInfo.graphicsDeviceName + "  |  Vendor: " + SystemInfo.graphicsDeviceVendor);
        sb.AppendLine($"Graphics API: {SystemInfo.graphicsDeviceType}  |  Driver: {SystemInfo.graphicsDeviceVersion}");
        sb.AppendLine($"Graphics Memory: {SystemInfo.graphicsMemorySize} MB  |  Shader Level: {SystemInfo.graphicsShaderLevel}");
        sb.AppendLine($"Multithreaded Rendering: {SystemInfo.graphicsMultiThreaded}");
        sb.AppendLine($"Max Texture Size: {SystemInfo.maxTextureSize}  |  NPOT: {SystemInfo.npotSupport}");
        sb.AppendLine();

        // Battery
        sb.AppendLine("=== BATTERY ===");
        float batt = SystemInfo.batteryLevel; // 0..1 or -1 if unknown
        // The int cast truncates rather than rounds, so a level of 0.875 prints "87%" and 0.999
        // prints "99%".
        sb.AppendLine("Battery Level: " + (batt >= 0 ? ((int)(batt * 100f)).ToString() + "%" : "N/A"));
        sb.AppendLine($"Battery Status: {SystemInfo.batteryStatus}");
        sb.AppendLine();

        // Screen / Display / Orientation
        sb.AppendLine("=== SCREEN / DISPLAY / ORIENTATION ===");
        sb.AppendLine($"Current Resolution: {Screen.currentResolution.width}x{Screen.currentResolution.height} @{Screen.currentResolution.refreshRate}Hz");
        sb.AppendLine($"Window Size (px): {Screen.width} x {Screen.height}");
        sb.AppendLine($"DPI: {Screen.dpi}");
        sb.AppendLine($"Fullscreen: {Screen.fullScreen}");
        sb.AppendLine($"Brightness: {Screen.brightness}");
        sb.AppendLine($"Sleep Timeout: {Screen.sleepTimeout}");
        sb.AppendLine($"Orientation (Screen): {Screen.orientation}");
        sb.AppendLine($"Orientation (Device): {Input.deviceOrientation}");
        // Shows which of the four orientations the screen is allowed to auto-rotate into.
        sb.AppendLine($"Auto-Rotate → Portrait: {Screen.autorotateToPortrait}, PortraitUpsideDown: {Screen.autorotateToPortraitUpsideDown}, LandscapeLeft: {Screen.autorotateToLandscapeLeft}, LandscapeRight: {Screen.autorotateToLandscapeRight}");
        sb.AppendLine("Safe Area: " + RectToString(Screen.safeArea));
        var cutouts = Screen.cutouts;
        // A null array and an empty one both print "Cutouts: None"; otherwise each rect is listed
        // with its index.
        if (cutouts != null && cutouts.Length > 0)
        {
            sb.AppendLine("Cutouts:");
            for (int i = 0; i < cutouts.Length; i++)
                sb.AppendLine($"  [{i}] {RectToString(cutouts[i])}");
        }
        else
        {
            sb.AppendLine("Cutouts: None");
        }

        // Include the full list of supported resolutions (can be a long list on desktop)
        var resolutions = Screen.resolutions;
        // With no resolutions the header line is skipped as well, leaving only the blank line
        // below.
        if (resolutions != null && resolutions.Length > 0)
        {
            sb.AppendLine("Supported Resolutions:");
            for (int i = 0; i < resolutions.Length; i++)
            {
                var r = resolutions[i];
                sb.AppendLine($"  {r.width}x{r.height} @{r.refreshRate}Hz");
                sb.AppendLine($"  {r.width}x{r.height} @{r.refreshRateRatio}Hz");
            }
        }
        sb.AppendLine();

        // Input (Legacy)
        sb.AppendLine("=== INPUT (Legacy Input) ===");
        // anyKeyDown, mouseScrollDelta and inputString describe only the frame in which the report
        // is built, so two builds in different frames can disagree.
        sb.AppendLine($"Any Key (now): {Input.anyKey}  |  Any Key Down (this frame): {Input.anyKeyDown}");
        sb.AppendLine($"Mouse Present: {Input.mousePresent}  |  Mouse Position: {Vector2ToString(Input.mousePosition)}  |  Scroll Delta: {Vector2ToString(Input.mouseScrollDelta)}");
        sb.AppendLine($"Touch Supported: {Input.touchSupported}  |  Touch Count: {Input.touchCount}  |  MultiTouch Enabled: {Input.multiTouchEnabled}");
        sb.AppendLine($"Touch Pressure Supported: {Input.touchPressureSupported}");
        sb.AppendLine($"Simulate Mouse With Touches: {Input.simulateMouseWithTouches}");
        sb.AppendLine($"Compensate Sensors: {Input.compensateSensors}");
        // GetTouch(0) is only valid while at least one touch exists, hence the guard.
        if (Input.touchCount > 0)
        {
            // Just report the first touch to keep it readable
            var t = Input.GetTouch(0);
            // Times, pressures and angles use fixed decimals (F3 for time, F2 elsewhere) so the
            // long single line stays compact.
            sb.AppendLine($"Touch[0]: id={t.fingerId}, pos={Vector2ToString(t.position)}, delta={Vector2ToString(t.deltaPosition)}, time={t.deltaTime:F3}s, taps={t.tapCount}, phase={t.phase}, pressure={t.pressure:F2}/{t.maximumPossiblePressure:F2}, type={t.type}, alt={t.altitudeAngle:F2}, azi={t.azimuthAngle:F2}, radius={t.radius:F2}±{t.radiusVariance:F2}");
        }

        // Sensors
        sb.AppendLine("— Sensors —");
        sb.AppendLine("Acceleration (m/s²): " + Vector3ToString(Input.acceleration));
        // The gyro readings below are printed whether or not the gyro is enabled.
        sb.AppendLine($"Gyro Supported: {SystemInfo.supportsGyroscope}, Enabled: {Input.gyro.enabled}, UpdateInterval: {Input.gyro.updateInterval:F3}s");
        sb.AppendLine("Gyro RotationRate: " + Vector3ToString(Input.gyro.rotationRate));
        sb.AppendLine("Gyro Attitude (quat): " + QuaternionToString(Input.gyro.attitude));
        sb.AppendLine("Gravity: " + Vector3ToString(Input.gyro.gravity) + "  |  UserAcceleration: " + Vector3ToString(Input.gyro.userAcceleration));

        // Location & Compass
        sb.AppendLine("— Location / Compass —");
        var loc = Input.location;
        sb.AppendLine($"Location Enabled By User: {loc.isEnabledByUser}, Status: {loc.status}");
        // lastData is read only while the service reports Running; any other status prints the
        // placeholder line instead.
        if (loc.status == LocationServiceStatus.Running)
        {
            var data = loc.lastData;
            sb.AppendLine($"  Lat: {data.latitude:F6}, Lon: {data.longitude:F6}, Alt: {data.altitude:F1} m");
            sb.AppendLine($"  HAcc: {data.horizontalAccuracy:F1} m, VAcc: {data.verticalAccuracy:F1} m, Time: {data.timestamp:F1}s");
        }
        else
        {
            sb.AppendLine("  Location data not running/available.");
        }
        var compass = Input.compass;
        // Both magnetic and true heading are shown with one decimal alongside the reported
        // accuracy.
        sb.AppendLine($"Compass Enabled: {compass.enabled}, Heading (mag/true): {compass.magneticHeading:F1}° / {compass.trueHeading:F1}°, Accuracy: ±{compass.headingAccuracy:F1}°");

        // Keyboard/IME (mobile/desktop input field auxiliaries)
        sb.AppendLine("— Keyboard / IME —");
        sb.AppendLine($"IME Composition Mode: {Input.imeCompositionMode}");
        sb.AppendLine("Composition String: \"" + Input.compositionString + "\"");
        sb.AppendLine("Composition Cursor Pos: " + Vector2ToString(Input.compositionCursorPos));
        sb.AppendLine("Input String (this frame): \"" + Input.inputString + "\"");

        // UI TouchScreenKeyboard (native keyboard component)
        sb.AppendLine("— TouchScreenKeyboard —");
        sb.AppendLine($"TouchScreenKeyboard Supported: {TouchScreenKeyboard.isSupported}");
        sb.AppendLine($"In-Place Editing Allowed: {TouchScreenKeyboard.isInPlaceEditingAllowed}");
        sb.AppendLine($"Keyboard Visible: {TouchScreenKeyboard.visible}");

        // Joysticks (legacy)
        sb.AppendLine();
        sb.AppendLine("— Joysticks (Legacy) —");
        var joys = Input.GetJoystickNames();
        if (joys != null && joys.Length > 0)
        {
            for (int i = 0; i < joys.Length; i++)
            {
                // Empty or null names become "(Unnamed)" but keep their index, so the list still
                // lines up with joystick slot numbers.
                string name = string.IsNullOrEmpty(joys[i]) ? "(Unnamed)" : joys[i];
                sb.AppendLine($"  [{i}] {name}");
            }
        }
        else
        {
            sb.AppendLine("  None detected.");
        }

        // XR (if enabled) — Legacy XRSettings via reflection
        sb.AppendLine();
        sb.AppendLine("=== XR (if enabled) ===");
        // Any exception thrown while probing XR by reflection is caught and reduced to the single
        // failure line.
        try
        {
            // Avoid hard dependency on XR assemblies; use reflection only if present.
            bool xrPresent = false;
            // Type.GetType returns null when the assembly-qualified name does not resolve, leaving
            // xrPresent false and printing the "not available" line.
            var xrSettingsType = System.Type.GetType("UnityEngine.XR.XRSettings, UnityEngine");
            if (xrSettingsType != null)
            {
                xrPresent = true;
                var enabledProp = xrSettingsType.GetProperty("enabled");
                var deviceNameProp = xrSettingsType.GetProperty("loadedDeviceName");
                // If the property is missing, the null result cannot unbox to bool and throws,
                // which the catch below turns into the failure line.
                bool enabled = (bool)enabledProp?.GetValue(null, null);
                // A null device name casts to a null string, which interpolation prints as empty
                // text.
                string device = (string)deviceNameProp?.GetValue(null, null);
                sb.AppendLine($"XR Enabled: {enabled}  |  Device: {device}");
            }

            if (!xrPresent)
                sb.AppendLine("XR status not available via XRSettings (using OpenXR/XR Management only).");
        }
        catch
        {
            sb.AppendLine("XR query failed (reflection).");
        }

        // End
        sb.AppendLine();

        return sb.ToString();
    }

    /// <summary>
    /// One decimal place, e.g. a mouse position of (512.34, 88.0) prints "(512.3, 88.0)".
    /// </summary>
    private static string Vector2ToString(Vector2 v)
    {
        return $"({v.x:F1}, {v.y:F1})";
    }

    /// <summary>
    /// Two decimals, used for acceleration and gyro vectors.
    /// </summary>
    private static string Vector3ToString(Vector3 v)
    {
        return $"({v.x:F2}, {v.y:F2}, {v.z:F2})";
    }

    /// <summary>
    /// Three decimals per component, since quaternion components stay within -1..1 and small
    /// changes matter.
    /// </summary>
    private static string QuaternionToString(Quaternion q)
    {
        return $"({q.x:F3}, {q.y:F3}, {q.z:F3}, {q.w:F3})";
    }

    /// <summary>
    /// Labels each field, e.g. a safe area of (0, 34, 390, 810) prints "x:0.0, y:34.0, w:390.0,
    /// h:810.0".
    /// </summary>
    private static string RectToString(Rect r)
    {
        return $"x:{r.x:F1}, y:{r.y:F1}, w:{r.width:F1}, h:{r.height:F1}";
    }

    /// <summary>
    /// Must run inside an OnGUI pass, because GUILayout calls are only valid there; the report is
    /// rebuilt on every pass.
    /// </summary>
    private void DrawDetailedSystemInfo()
    {
        string text = GetDetailedSystemInfoString();

        float pad = 12f;
        // Insets the area by pad on every side; on a 1080x1920 screen the rect is (12, 12, 1056,
        // 1896).
        GUILayout.BeginArea(new Rect(pad, pad, Screen.width - 2 * pad, Screen.height - 2 * pad));

        scroll = GUILayout.BeginScrollView(
            scroll,
            GUILayout.ExpandWidth(true),
            GUILayout.ExpandHeight(true)
        );

        // A fresh style copied from the skin's label; word wrap keeps long lines within the width,
        // and richText off makes any angle brackets in device strings show literally.
        var infoStyle = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.UpperLeft,
            wordWrap = true,
            richText = false
        };

        // Single multi-line label — easy to read and scroll.
        GUILayout.Label(text, infoStyle);

        // End calls close in reverse order of the Begin calls, scroll view first, then area;
        // mismatched pairs make GUILayout report errors.
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }

    /// <summary>
    /// Unity may call OnGUI several times per frame, once per GUI event, and the short report is
    /// rebuilt each time and drawn with 10 px margins.
    /// </summary>
    public void OnGUI()
    {
        GUI.Label(new Rect(10, 10, Screen.width - 20, Screen.height - 20), GetSystemInfoString());
    }
}
