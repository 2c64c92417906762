// Stand-in for Nova and its sample controls (the UI renderer): plain components that hold what the code
// sets (text, colour, border, shadow, toggle, slider). Gesture handlers are kept so that the host can fire a click.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Nova
{
    public struct Length
    {
        public float Raw;
    }

    public struct Border
    {
        public Color Color;
        public Length Width;
    }

    public struct Shadow
    {
        public Color Color;
    }

    public delegate void UIEventHandler<TEvent>(TEvent evt);

    public static class Gesture
    {
        public struct OnClick
        {
            public UIBlock Receiver;
        }
    }

    public class UIBlock : MonoBehaviour
    {
        private readonly List<Delegate> _handlers = new();

        public Color Color { get; set; } = Color.white;

        public void AddGestureHandler<TGesture>(UIEventHandler<TGesture> handler, bool includeHierarchy = true)
        {
            if (!_handlers.Contains(handler)) _handlers.Add(handler);
        }

        /// <summary>Host side: a click on this block.</summary>
        public void Click()
        {
            foreach (var h in _handlers.OfType<UIEventHandler<Gesture.OnClick>>().ToList())
                h(new Gesture.OnClick { Receiver = this });
        }
    }

    public class UIBlock2D : UIBlock
    {
        private Border _border;
        private Shadow _shadow;
        public ref Border Border => ref _border;
        public ref Shadow Shadow => ref _shadow;
    }

    public class TextBlock : UIBlock
    {
        public string Text { get; set; } = "";
    }

    public class ScrollView : MonoBehaviour { }

    public static class Navigation
    {
        public static event Action<uint, UIBlock> OnNavigationFocusChanged;

        public static void Focus(UIBlock block) => OnNavigationFocusChanged?.Invoke(0, block);
    }
}

namespace Nova.Animations
{
    /// <summary>Nova's animation jobs are not used by the project's code; the namespace is imported only.</summary>
    public interface IAnimation { }
}

namespace NovaSamples.UIControls
{
    public class Toggle : MonoBehaviour
    {
        public bool ToggledOn;
    }

    public class Slider : MonoBehaviour
    {
        public float Min;
        public float Max = 100;
        private float _value;
        public float Value { get => _value; set => _value = Mathf.Clamp(value, Min, Max); }
    }
}

namespace NovaSampleApp.TextEditing
{
    /// <summary>The sample text-input app is not used by the project's code; the namespace is imported only.</summary>
    public class TextField : MonoBehaviour { }
}
