// Stand-in for the NGUI Unity add-on: buttons, toggles, sliders, text input and the event delegates a scene wires to them.
// Host side (what NGUI's event system does on a click or key press): UIButton.OnClick(), UIInput.Submit(text).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
    public MonoBehaviour target;
    public string methodName;

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        this.target = target;
        this.methodName = methodName;
    }

    public void Execute()
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(target, null);
                return;
            }
        }
    }

    public static void Execute(List<EventDelegate> list)
    {
        foreach (var d in list.ToArray())
            d.Execute();
    }
}

public class UIButton : MonoBehaviour
{
    public bool isEnabled = true;
    public List<EventDelegate> onClick = new List<EventDelegate>();

    public void OnHover(bool isOver)
    {
    }

    public void OnClick()
    {
        if (isEnabled)
            EventDelegate.Execute(onClick);
    }
}

public class UIToggle : MonoBehaviour
{
    [SerializeField] bool _value;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    public bool value
    {
        get { return _value; }
        set
        {
            if (_value == value)
                return;
            _value = value;
            EventDelegate.Execute(onChange);
        }
    }
}

public class UISlider : MonoBehaviour
{
    [SerializeField] float _value = 1f;
    public int numberOfSteps;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    public float value
    {
        get { return _value; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (numberOfSteps > 1)
                v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
            if (_value == v)
                return;
            _value = v;
            EventDelegate.Execute(onChange);
        }
    }
}

public class UIInput : MonoBehaviour
{
    public string value = "";
    public bool isSelected;

    public void Submit(string text)
    {
        value = text;
        gameObject.SendMessage("OnSubmit", SendMessageOptions.DontRequireReceiver);
    }
}
