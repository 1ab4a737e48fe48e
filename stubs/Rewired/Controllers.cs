// A small replacement of the input library written for this project: the controllers (keyboard, mouse, virtual joysticks) read each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// A device. Its elements are numbered by element identifier id, the ids that maps use:
    /// keyboard: (int)KeyCode; mouse: 0 X, 1 Y, 2 wheel (axes), 3 + n mouse button n;
    /// joystick: whatever ids the host sets with SetButton / SetAxis and the maps name.
    /// </summary>
    public abstract class Controller
    {
        public int id { get; }
        public ControllerType type { get; }
        public string name { get; }
        public string hardwareName { get; }

        internal Dictionary<int, float> current = new Dictionary<int, float>();
        internal Dictionary<int, float> previous = new Dictionary<int, float>();
        /// <summary>The input frame at which a button went down or an axis went past half, -1 before.</summary>
        internal int lastActiveFrame = -1;

        protected Controller(int id, ControllerType type, string name, string hardwareName)
        {
            this.id = id;
            this.type = type;
            this.name = name;
            this.hardwareName = hardwareName;
        }

        protected abstract void Read(Dictionary<int, float> values);

        internal abstract bool IsButton(int elementIdentifierId);

        internal void Poll()
        {
            (previous, current) = (current, previous);
            current.Clear();
            Read(current);
            if (ElementsDown().Any())
            {
                lastActiveFrame = ReInput.frame;
            }
        }

        internal float GetElementValue(int elementIdentifierId)
        {
            return current.TryGetValue(elementIdentifierId, out float value) ? value : 0f;
        }

        /// <summary>The elements that went down (past half for axes) this frame.</summary>
        internal IEnumerable<int> ElementsDown()
        {
            return current.Where(kv => Math.Abs(kv.Value) > 0.5f && !(previous.TryGetValue(kv.Key, out float before) && Math.Abs(before) > 0.5f)).Select(kv => kv.Key);
        }

        public bool GetAnyButtonDown()
        {
            return ElementsDown().Any(IsButton);
        }
    }

    public class Keyboard : Controller
    {
        static readonly KeyCode[] keys = Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>().Distinct()
            .Where(k => k != KeyCode.None && !k.ToString().StartsWith("Mouse")).ToArray();

        internal Keyboard() : base(0, ControllerType.Keyboard, "Keyboard", "Keyboard") { }

        protected override void Read(Dictionary<int, float> values)
        {
            foreach (KeyCode key in keys)
            {
                if (Input.GetKey(key))
                {
                    values[(int)key] = 1f;
                }
            }
        }

        internal override bool IsButton(int elementIdentifierId)
        {
            return true;
        }
    }

    public class Mouse : Controller
    {
        internal const int FirstButton = 3;
        static readonly string[] axes = { "Mouse X", "Mouse Y", "Mouse ScrollWheel" };

        internal Mouse() : base(0, ControllerType.Mouse, "Mouse", "Mouse") { }

        protected override void Read(Dictionary<int, float> values)
        {
            for (int i = 0; i < axes.Length; i++)
            {
                float value = Input.GetAxis(axes[i]);
                if (value != 0f)
                {
                    values[i] = value;
                }
            }
            for (int button = 0; button < 7; button++)
            {
                if (Input.GetMouseButton(button))
                {
                    values[FirstButton + button] = 1f;
                }
            }
        }

        internal override bool IsButton(int elementIdentifierId)
        {
            return elementIdentifierId >= FirstButton;
        }
    }

    /// <summary>A virtual joystick: the host plugs it (ReInput.controllers.PlugJoystick) and sets its elements.</summary>
    public class Joystick : Controller
    {
        readonly Dictionary<int, float> state = new Dictionary<int, float>();
        readonly HashSet<int> axisIds = new HashSet<int>();

        internal Joystick(int id, string name, string hardwareName) : base(id, ControllerType.Joystick, name, hardwareName)
        {
        }

        /// <summary>Host: presses or releases the button of that element id; read at the next frame.</summary>
        public void SetButton(int elementIdentifierId, bool pressed)
        {
            state[elementIdentifierId] = pressed ? 1f : 0f;
        }

        /// <summary>Host: moves the axis of that element id (-1..1); read at the next frame.</summary>
        public void SetAxis(int elementIdentifierId, float value)
        {
            axisIds.Add(elementIdentifierId);
            state[elementIdentifierId] = Mathf.Clamp(value, -1f, 1f);
        }

        protected override void Read(Dictionary<int, float> values)
        {
            foreach (KeyValuePair<int, float> element in state)
            {
                if (element.Value != 0f)
                {
                    values[element.Key] = element.Value;
                }
            }
        }

        internal override bool IsButton(int elementIdentifierId)
        {
            return !axisIds.Contains(elementIdentifierId);
        }
    }
}
