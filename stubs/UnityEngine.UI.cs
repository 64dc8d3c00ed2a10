// Stand-in for Unity's UI, TextMeshPro and Input System packages (UnityEngine.Events, UnityEngine.UI,
// TMPro, UnityEngine.InputSystem), not those packages: buttons, text fields and input values, as far as
// the game's scripts use them. The InputValue constructor is the start's hook.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction listener in _listeners.ToArray())
            {
                try
                {
                    listener();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public Events.UnityEvent onClick { get; } = new Events.UnityEvent();
    }
}

namespace TMPro
{
    public class TMP_InputField : UnityEngine.Behaviour
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text { get; set; } = "";
    }
}

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        readonly object _value;

        // Not Unity: the start makes the value of an action (none, a float, a Vector2 or a Vector3).
        public InputValue(object value) => _value = value;

        public T Get<T>() => (T)_value;
        public bool isPressed => _value is float f && f >= 0.5f;
    }

    public class InputActionMap
    {
        public InputActionMap(string name) => this.name = name;
        public string name { get; }
    }

    public class PlayerInput : Behaviour
    {
        public string defaultActionMap;

        public InputActionMap currentActionMap { get; private set; }

        void Awake() => currentActionMap = new InputActionMap(defaultActionMap);

        public void SwitchCurrentActionMap(string mapNameOrId) => currentActionMap = new InputActionMap(mapNameOrId);
    }
}
