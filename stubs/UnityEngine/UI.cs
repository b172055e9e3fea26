// A stand-in for the Unity engine: the UI.
namespace UnityEngine.UI;

public class Slider : Behaviour
{
    private float m_Value;

    public float value
    {
        get => m_Value;
        // Fixed 0 to 1 range; Unity's is settable.
        set => m_Value = Mathf.Clamp(value, 0f, 1f);
    }
}

public class Button : Behaviour
{
    public ButtonClickedEvent onClick = new();

    public class ButtonClickedEvent
    {
        private Action m_Calls;

        public void AddListener(Action call) => m_Calls += call;
        public void Invoke() => m_Calls?.Invoke();
    }
}

public class Text : Behaviour
{
    public string text;
}
