// Stand-in for the game engine's UI and event types (values are kept, nothing is drawn), written for this project from its callers.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events {
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall {
        public Object target;
        public string methodName;
        public object[] arguments;
    }

    [Serializable]
    public class UnityEvent {
        // Persistent calls are kept in a (non-private, so a subclass copy sees it) field: Instantiate copies them with their
        // targets remapped.
        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();
        public void AddPersistentListener(Object target, string methodName, params object[] args) {
            (persistentCalls ??= new List<PersistentCall>()).Add(new PersistentCall { target = target, methodName = methodName, arguments = args ?? new object[0] });
        }

        public void Invoke() {
            foreach (PersistentCall call in persistentCalls?.ToArray() ?? new PersistentCall[0]) {
                if (call.target != null) InvokePersistent(call);
            }
        }

        private static void InvokePersistent(PersistentCall call) {
            object[] args = call.arguments ?? new object[0];
            MethodInfo method = null;
            for (Type type = call.target.GetType(); type != null && method == null; type = type.BaseType) {
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (m.Name == call.methodName && m.GetParameters().Length == args.Length) { method = m; break; }
                }
            }
            if (method == null) throw new MissingMethodException(call.target.GetType().Name, call.methodName);
            ParameterInfo[] parameters = method.GetParameters();
            object[] converted = new object[args.Length];
            for (int i = 0; i < args.Length; i++) converted[i] = Convert(args[i], parameters[i].ParameterType);
            try {
                method.Invoke(call.target, converted);
            } catch (TargetInvocationException e) when (e.InnerException != null) {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static object Convert(object value, Type type) {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return value is string s ? Enum.Parse(type, s) : Enum.ToObject(type, value);
            return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace UnityEngine.UI {
    public class Graphic : Behaviour {
        public Color color = Color.white;
    }

    public class Image : Graphic {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Text : Graphic {
        public string text = "";
    }

    public class Selectable : Behaviour {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>
        /// eventData is ignored, so any pointer button clicks and parent canvas groups are not
        /// checked; Unity's Button answers only the left button and also respects a CanvasGroup
        /// that blocks interaction.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) {
            if (gameObject.activeInHierarchy && enabled && interactable) onClick.Invoke();
        }
    }
}

namespace UnityEngine {
    public class CanvasGroup : Component {
        public float alpha = 1f;
    }

    public class Canvas : Behaviour { }
}
