// Stand-in for TextMesh Pro (the text renderer): a component that holds its text and colour. The host's
// screen is told of each text change, since here it plays the renderer's part.
using System;
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        private string _text = "";

        /// <summary>Host side: raised when a text changes.</summary>
        public static event Action<TextMeshPro> TextChanged;

        public Color color { get; set; } = Color.white;

        public string text
        {
            get => _text;
            set
            {
                if (_text == value) return;
                _text = value;
                TextChanged?.Invoke(this);
            }
        }
    }
}
