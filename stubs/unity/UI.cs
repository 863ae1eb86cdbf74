// Stand-in for UnityEngine.Events, UnityEngine.UI and TMPro: the widgets the scripts read and the player drives.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();
        protected void add(Delegate d) => calls.Add(d);

        /// <summary>A copy whose listeners on cloned objects call the clones, as Instantiate does.</summary>
        internal UnityEventBase copy(Func<object, object> map)
        {
            var e = (UnityEventBase)MemberwiseClone();
            e.calls = calls.Select(d => d.Target != null && map(d.Target) is var t && t != d.Target ? Delegate.CreateDelegate(d.GetType(), t, d.Method) : d).ToList();
            return e;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => add(call);
        public void Invoke() { foreach (UnityAction c in calls.ToArray()) c(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => add(call);
        /// <summary>A listener that takes no argument, as a scene wires a method without parameter.</summary>
        public void AddListener(UnityAction call) => add(call);
        public void Invoke(T0 arg0)
        {
            foreach (var c in calls.ToArray())
                if (c is UnityAction a) a(); else ((UnityAction<T0>)c)(arg0);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = new Color(1, 1, 1);
    }

    public class TextGraphic : Graphic
    {
        public string text = "";
    }

    public class Text : TextGraphic { }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }

    public class HorizontalOrVerticalLayoutGroup : Behaviour
    {
        public bool childControlWidth, childControlHeight;
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        bool on;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        public bool isOn
        {
            get => on;
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }
    }

    /// <summary>Text entry shared by InputField and TMP_InputField. Focus set by Select moves at the next frame.</summary>
    public class InputBase : Selectable
    {
        static InputBase focused, tofocus;
        string content = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();

        public string text
        {
            get => content;
            set { value ??= ""; if (content == value) return; content = value; onValueChanged.Invoke(value); }
        }
        public bool isFocused => ReferenceEquals(focused, this) && (bool)this;
        public void Select() => tofocus = this;
        internal static void nextframe()
        {
            if (tofocus is null) return;
            focused = tofocus;
            tofocus = null;
        }
    }

    public class InputField : InputBase
    {
        public enum InputType { Standard, AutoCorrect, Password }
        public InputType inputType = InputType.Standard;
    }

    public class OptionDataBase
    {
        public string text;
    }

    /// <summary>Shared by Dropdown and TMP_Dropdown. A new value is not clamped; it fires onValueChanged and redraws the caption.</summary>
    public class DropdownBase<TOption, TText> : Selectable where TOption : OptionDataBase where TText : TextGraphic
    {
        int current;
        public List<TOption> options = new List<TOption>();
        public TText captionText;
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public int value
        {
            get => current;
            set
            {
                if (current == value) return;
                // Unity's Dropdown clamps a new value into the range of the options before
                // comparing it. Here an out-of-range value such as -1 or 5 is stored and passed to
                // listeners, and only the caption update is skipped.
                current = value;
                if (captionText != null && value >= 0 && value < options.Count) captionText.text = options[value].text;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : DropdownBase<Dropdown.OptionData, Text>
    {
        public class OptionData : OptionDataBase
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
    }
}

namespace TMPro
{
    using UnityEngine.UI;

    public class TMP_Text : TextGraphic { }
    public class TextMeshProUGUI : TMP_Text { }
    public class TMP_InputField : InputBase { }

    public class TMP_Dropdown : DropdownBase<TMP_Dropdown.OptionData, TMP_Text>
    {
        public class OptionData : OptionDataBase
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
    }
}
