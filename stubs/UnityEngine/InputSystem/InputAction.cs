// Stand-in for Unity's Input System package (InputAction, InputAction.CallbackContext,
// InputActionPhase), written for this project from its callers in src/. The host raises phases with
// a value; they are applied at the next input update (the start of the next frame).
using System;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled,
    }

    public sealed class InputAction
    {
        private const float PressPoint = 0.5f;

        private readonly string _name;
        private bool _enabled;
        private InputActionPhase _phase = InputActionPhase.Disabled;
        private object _value;
        private bool _pressed;
        private int _pressedFrame = -1;

        internal InputActionAsset asset;

        public InputAction(string name = null)
        {
            _name = name ?? "";
        }

        public string name => _name;

        public bool enabled => _enabled;

        public InputActionPhase phase => _phase;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (_enabled)
            {
                return;
            }
            _enabled = true;
            _phase = InputActionPhase.Waiting;
        }

        public void Disable()
        {
            if (!_enabled)
            {
                return;
            }
            _enabled = false;
            _phase = InputActionPhase.Disabled;
            _value = null;
            _pressed = false;
        }

        /// <summary>The value of the last phase the host raised (default once canceled or disabled).</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            return Convert<TValue>(_value, this);
        }

        /// <summary>True while the last raised value is actuated past the press point (0.5).</summary>
        public bool IsPressed()
        {
            return _enabled && _pressed;
        }

        public bool WasPressedThisFrame()
        {
            return _enabled && _pressedFrame == Time.frameCount;
        }

        // ---- host side ----

        /// <summary>Host: raises started with the control's value (e.g. 1f, true, a Vector2) at the next input update.</summary>
        public void Start(object value, IInputInteraction interaction = null)
        {
            Raise(InputActionPhase.Started, value, interaction);
        }

        /// <summary>Host: raises performed with the control's value at the next input update.</summary>
        public void Perform(object value, IInputInteraction interaction = null)
        {
            Raise(InputActionPhase.Performed, value, interaction);
        }

        /// <summary>Host: raises canceled at the next input update; a null value means the control is back at rest.</summary>
        public void Cancel(object value = null, IInputInteraction interaction = null)
        {
            Raise(InputActionPhase.Canceled, value, interaction);
        }

        /// <summary>
        /// Host: raises a phase with a value at the next input update (the start of the next frame,
        /// so WasPressedThisFrame holds in that frame). Ignored if the action is disabled then.
        /// </summary>
        public void Raise(InputActionPhase phase, object value, IInputInteraction interaction = null)
        {
            if (phase != InputActionPhase.Started && phase != InputActionPhase.Performed && phase != InputActionPhase.Canceled)
            {
                throw new ArgumentException("Only Started, Performed and Canceled can be raised.", nameof(phase));
            }
            InputSystem.Queue(() => Apply(phase, value, interaction));
        }

        private void Apply(InputActionPhase phase, object value, IInputInteraction interaction)
        {
            if (!_enabled)
            {
                return;
            }

            _value = value;
            bool pressed = Actuation(value) >= PressPoint;
            if (pressed && !_pressed)
            {
                _pressedFrame = Time.frameCount;
            }
            _pressed = pressed;

            _phase = phase == InputActionPhase.Canceled ? InputActionPhase.Waiting : phase;
            var context = new CallbackContext(this, phase, value, interaction);
            switch (phase)
            {
                case InputActionPhase.Started:
                    InputSystem.InvokeSafe(started, context);
                    break;
                case InputActionPhase.Performed:
                    InputSystem.InvokeSafe(performed, context);
                    break;
                default:
                    InputSystem.InvokeSafe(canceled, context);
                    break;
            }
            asset?.RaiseTriggered(context);
        }

        private static float Actuation(object value)
        {
            switch (value)
            {
                case bool b:
                    return b ? 1f : 0f;
                case float f:
                    return Mathf.Abs(f);
                case double d:
                    return (float)Math.Abs(d);
                case int i:
                    return Math.Abs(i);
                case Vector2 v2:
                    return v2.magnitude;
                case Vector3 v3:
                    return v3.magnitude;
                default:
                    return 0f;
            }
        }

        internal static TValue Convert<TValue>(object value, InputAction action) where TValue : struct
        {
            switch (value)
            {
                case null:
                    return default;
                case TValue typed:
                    return typed;
            }
            object converted = null;
            if (typeof(TValue) == typeof(float))
            {
                switch (value)
                {
                    case bool b:
                        converted = b ? 1f : 0f;
                        break;
                    case double d:
                        converted = (float)d;
                        break;
                    case int i:
                        converted = (float)i;
                        break;
                }
            }
            else if (typeof(TValue) == typeof(Vector2) && value is Vector3 v3)
            {
                converted = (Vector2)v3;
            }
            else if (typeof(TValue) == typeof(Vector3) && value is Vector2 v2)
            {
                converted = (Vector3)v2;
            }
            if (converted == null)
            {
                throw new InvalidOperationException(
                    $"Cannot read value of type '{typeof(TValue).Name}' from action '{action?.name}' holding a '{value.GetType().Name}'");
            }
            return (TValue)converted;
        }

        public struct CallbackContext
        {
            private readonly object _value;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value, IInputInteraction interaction)
            {
                this.action = action;
                this.phase = phase;
                this.interaction = interaction;
                _value = value;
            }

            public InputAction action { get; }

            public InputActionPhase phase { get; }

            /// <summary>The interaction that drove this phase (e.g. a TapInteraction), or null.</summary>
            public IInputInteraction interaction { get; }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return Convert<TValue>(_value, action);
            }
        }
    }
}
