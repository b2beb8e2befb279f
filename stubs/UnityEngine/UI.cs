// Stand-in for Unity's UI, events and event system: only the members this project calls. The
// event system gives the frame's typed text to the selected input field, and Return submits
// the selection.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;

        public void Invoke() => listeners?.Invoke();
    }

    public abstract class UnityEvent<T0>
    {
        private UnityAction<T0> listeners;

        public void AddListener(UnityAction<T0> call) => listeners += call;

        public void Invoke(T0 arg0) => listeners?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : MonoBehaviour
    {
        public string text = "";
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class InputField : MonoBehaviour
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public string text = "";
        public bool interactable = true;
        public SubmitEvent onEndEdit = new SubmitEvent();
    }
}

namespace UnityEngine.EventSystems
{
    using UnityEngine.UI;

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        private void Awake() => current = this;

        private void Update()
        {
            if (currentSelectedGameObject == null || !currentSelectedGameObject.ActiveInHierarchy)
            {
                return;
            }
            InputField field = currentSelectedGameObject.GetComponent<InputField>();
            // Selection alone is enough here for the field to take typed text, and only Return
            // ends the edit; in Unity the field must also be focused, and losing focus fires
            // onEndEdit as well.
            if (field != null && field.interactable)
            {
                field.text += Input.inputString;
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    field.onEndEdit.Invoke(field.text);
                }
            }
            else if (Input.GetKeyDown(KeyCode.Return))
            {
                currentSelectedGameObject.GetComponent<Button>()?.onClick.Invoke();
            }
        }
    }
}
