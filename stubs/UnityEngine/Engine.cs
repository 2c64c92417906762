// Stand-in for the Unity engine (UnityEngine): logging, time, the application, screen, input and system
// information (values this machine can give, plain defaults otherwise), JsonUtility, attributes and the
// few asset and GUI types that the project's files name. GUI calls draw nothing here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Debug
    {
#if DEBUG
        public static bool isDebugBuild => true;
#else
        public static bool isDebugBuild => false;
#endif
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
    }

    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, LinuxPlayer, IPhonePlayer, Android, WebGLPlayer }

    public static class Application
    {
        private static string _dataPath;

        /// <summary>The folder for saved data; PLAY7_DATA or the host points it elsewhere.</summary>
        public static string persistentDataPath
        {
            get
            {
                _dataPath ??= Environment.GetEnvironmentVariable("PLAY7_DATA") ??
                              Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Play7");
                Directory.CreateDirectory(_dataPath);
                return _dataPath;
            }
            set => _dataPath = value;
        }

        /// <summary>The product's version as its build states it.</summary>
        public static string version => typeof(Application).Assembly.GetName().Version?.ToString(3);
        public static string identifier => "com.play7.sedma";
        public static string unityVersion => "6000.0";
        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;

        public static void OpenURL(string url) => Debug.Log("Opening URL " + url);
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public struct RefreshRate
    {
        public uint numerator, denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
        public override string ToString() => value.ToString();
    }

    public struct Resolution : IEquatable<Resolution>
    {
        public int width, height;
        public RefreshRate refreshRateRatio;
        public int refreshRate => (int)Math.Round(refreshRateRatio.value);
        public bool Equals(Resolution o) => width == o.width && height == o.height && refreshRateRatio.value == o.refreshRateRatio.value;
        public override bool Equals(object o) => o is Resolution r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(width, height, refreshRate);
        public override string ToString() => $"{width} x {height} @ {refreshRateRatio}Hz";
    }

    public static class Screen
    {
        public static Resolution currentResolution { get; set; } = new() { width = 1920, height = 1080, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
        public static Resolution[] resolutions => new[] { currentResolution };
        public static int width => currentResolution.width;
        public static int height => currentResolution.height;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static float dpi => 96;
        public static bool fullScreen => false;
        public static Rect safeArea => new(0, 0, width, height);
        public static float brightness => 1;
        public static int sleepTimeout => -2;
        public static bool autorotateToPortrait => true;
        public static bool autorotateToPortraitUpsideDown => true;
        public static bool autorotateToLandscapeLeft => true;
        public static bool autorotateToLandscapeRight => true;
        public static Rect[] cutouts => Array.Empty<Rect>();
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum TouchType { Direct, Indirect, Stylus }
    public enum IMECompositionMode { Auto, On, Off }
    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public struct Touch
    {
        public int fingerId, tapCount;
        public Vector2 position, deltaPosition;
        public float deltaTime, pressure, maximumPossiblePressure, altitudeAngle, azimuthAngle, radius, radiusVariance;
        public TouchPhase phase;
        public TouchType type;
    }

    public class Gyroscope
    {
        public bool enabled;
        public float updateInterval;
        public Vector3 rotationRate, gravity, userAcceleration;
        public Quaternion attitude = Quaternion.identity;
    }

    public struct LocationInfo
    {
        public float latitude, longitude, altitude, horizontalAccuracy, verticalAccuracy;
        public double timestamp;
    }

    public class LocationService
    {
        public bool isEnabledByUser => false;
        public LocationServiceStatus status => LocationServiceStatus.Stopped;
        public LocationInfo lastData => default;
    }

    public class Compass
    {
        public bool enabled;
        public float magneticHeading, trueHeading, headingAccuracy;
    }

    public static class Input
    {
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Unknown;
        public static bool anyKey => false;
        public static bool anyKeyDown => false;
        public static bool mousePresent => false;
        public static Vector3 mousePosition => Vector3.zero;
        public static Vector2 mouseScrollDelta => default;
        public static bool touchSupported => false;
        public static int touchCount => 0;
        public static bool multiTouchEnabled => false;
        public static bool touchPressureSupported => false;
        public static bool simulateMouseWithTouches => true;
        public static bool compensateSensors => true;
        public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index));
        public static Vector3 acceleration => Vector3.zero;
        public static Gyroscope gyro { get; } = new();
        public static LocationService location { get; } = new();
        public static Compass compass { get; } = new();
        public static IMECompositionMode imeCompositionMode => IMECompositionMode.Auto;
        public static string compositionString => "";
        public static Vector2 compositionCursorPos => default;
        public static string inputString => "";
        public static string[] GetJoystickNames() => Array.Empty<string>();
    }

    public static class TouchScreenKeyboard
    {
        public static bool isSupported => false;
        public static bool isInPlaceEditingAllowed => false;
        public static bool visible => false;
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }
    public enum NPOTSupport { None, Restricted, Full }
    public enum BatteryStatus { Unknown, Charging, Discharging, NotCharging, Full }

    namespace Rendering
    {
        public enum GraphicsDeviceType { Null, Vulkan }
    }

    public static class SystemInfo
    {
        public static string deviceModel => RuntimeInformation.OSArchitecture + " PC";
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static OperatingSystemFamily operatingSystemFamily =>
            OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows :
            OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX :
            OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;

        public static string processorType
        {
            get
            {
                try
                {
                    var line = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"));
                    if (line != null) return line.Substring(line.IndexOf(':') + 1).Trim();
                }
                catch (Exception) { }
                return RuntimeInformation.ProcessArchitecture.ToString();
            }
        }

        public static int processorCount => Environment.ProcessorCount;
        public static int processorFrequency => 0;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static bool supportsGyroscope => false;
        public static bool supportsAccelerometer => false;
        public static bool supportsLocationService => false;
        public static bool supportsVibration => false;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "Unknown";
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
        public static int graphicsMemorySize => 0;
        public static bool graphicsMultiThreaded => false;
        public static int maxTextureSize => 0;
        public static NPOTSupport npotSupport => NPOTSupport.None;
        public static int graphicsShaderLevel => 0;
        public static float batteryLevel => -1;
        public static BatteryStatus batteryStatus => BatteryStatus.Unknown;
    }

    /// <summary>Unity's JSON: public and [SerializeField] fields of serializable classes.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => obj == null ? "" : Write(obj, obj.GetType()).ToJsonString();

        public static T FromJson<T>(string json)
        {
            JsonNode node;
            try { node = JsonNode.Parse(json); }
            catch (Exception e) when (e is JsonException || e is ArgumentNullException) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            if (node is not JsonObject) throw new ArgumentException("JSON must represent an object type.");
            return (T)Read(node, typeof(T));
        }

        private static IEnumerable<FieldInfo> Fields(Type t) =>
            t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
             .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized);

        private static JsonNode Write(object value, Type type)
        {
            if (value == null) return type == typeof(string) ? JsonValue.Create("") : null;
            if (type.IsEnum) return JsonValue.Create(Convert.ToInt32(value));
            if (type.IsPrimitive || value is string || value is decimal) return JsonSerializer.SerializeToNode(value, type);
            if (value is IList list)
            {
                var arr = new JsonArray();
                var itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                foreach (var item in list) arr.Add(Write(item, itemType));
                return arr;
            }
            var o = new JsonObject();
            foreach (var f in Fields(type)) o[f.Name] = Write(f.GetValue(value), f.FieldType);
            return o;
        }

        private static object Read(JsonNode node, Type type)
        {
            if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string)) return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
            if (type.IsEnum) return Enum.ToObject(type, node.GetValue<int>());
            if (type == typeof(bool)) return node.GetValue<bool>();
            if (type.IsPrimitive) return Convert.ChangeType(node.GetValue<double>(), type);
            if (node is JsonArray arr)
            {
                var itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = arr.Select(n => Read(n, itemType)).ToList();
                if (type.IsArray)
                {
                    var a = Array.CreateInstance(itemType, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                var l = (IList)Activator.CreateInstance(type);
                foreach (var item in items) l.Add(item);
                return l;
            }
            var obj = Activator.CreateInstance(type, true);
            foreach (var f in Fields(type))
                if (node is JsonObject jo && jo.TryGetPropertyValue(f.Name, out var child))
                    f.SetValue(obj, Read(child, f.FieldType));
            return obj;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }

    public class BoxCollider : Component
    {
        public Vector3 size = Vector3.one;
    }

    public class Texture : Object { }
    public class Material : Object { }

    public class MeshRenderer : Component
    {
        public Material[] materials = Array.Empty<Material>();
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public bool wordWrap, richText;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText; }
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new();
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public static GUISkin skin { get; } = new();
        public static void Label(Rect position, string text) { }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static GUILayoutOption ExpandWidth(bool expand) => new();
        public static GUILayoutOption ExpandHeight(bool expand) => new();
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.UIElements
{
    /// <summary>UI Toolkit is not used by the project's code; the namespace is imported only.</summary>
    public enum PickingMode { Position, Ignore }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T0, T1>
    {
        private readonly List<Action<T0, T1>> _calls = new();
        public void AddListener(Action<T0, T1> call) => _calls.Add(call);
        public void RemoveListener(Action<T0, T1> call) => _calls.Remove(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var call in _calls.ToList()) call(arg0, arg1);
        }
    }
}
