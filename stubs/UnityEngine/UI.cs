// Stand-in for the Unity engine (not Unity itself): UnityEngine.UI and TMPro components as plain
// state; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
        public bool resizeTextForBestFit;
        public int resizeTextMaxSize = 40;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite;
        public Sprite pressedSprite;
        public Sprite disabledSprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public SpriteState spriteState;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    /// <summary>The value stays within minValue..maxValue; a change raises onValueChanged.</summary>
    public class Slider : Selectable
    {
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        float m_minValue, m_maxValue = 1, m_value;

        public float minValue { get { return m_minValue; } set { m_minValue = value; Set(m_value); } }
        public float maxValue { get { return m_maxValue; } set { m_maxValue = value; Set(m_value); } }
        public float value { get { return m_value; } set { Set(value); } }

        void Set(float input)
        {
            float clamped = Mathf.Clamp(input, m_minValue, m_maxValue);
            if (clamped == m_value) return;
            m_value = clamped;
            onValueChanged.Invoke(clamped);
        }
    }

    public class Scrollbar : Selectable
    {
        /// <summary>
        /// A plain field here, where Unity's Scrollbar clamps value to 0..1 and raises
        /// onValueChanged.
        /// </summary>
        public float value;
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        /// <summary>
        /// A plain field here: setting it neither clamps to the options nor raises an event, unlike
        /// Unity's Dropdown.
        /// </summary>
        public int value;
        public List<OptionData> options = new List<OptionData>();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.MaskableGraphic
    {
        public string text = "";
    }
}
