// Stand-in for the NGUI UI library: the widgets the scripts touch and EventDelegate, which really
// invokes the named method with its parameters. A click is the OnClick message sent to the
// clicked object; a UIButton then runs its onClick list (unless its collider is disabled).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class DoNotObfuscateNGUI : Attribute { }

public class EventDelegate
{
    public class Parameter
    {
        public Type expectedType = typeof(void);

        public object value { get; set; }
    }

    private MonoBehaviour mTarget;
    private string mMethodName;
    private Parameter[] mParameters;

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
    }

    /// <summary>The one method of that name on the target's type and its bases; none when ambiguous.</summary>
    private MethodInfo Method
    {
        get
        {
            if (mTarget == null)
            {
                return null;
            }
            MethodInfo found = null;
            for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == mMethodName)
                    {
                        if (found != null)
                        {
                            Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
                            return null;
                        }
                        found = m;
                    }
                }
            }
            return found;
        }
    }

    /// <summary>Sized from the target method on first use.</summary>
    public Parameter[] parameters
    {
        get
        {
            if (mParameters == null)
            {
                MethodInfo m = Method;
                int count = m == null ? 0 : m.GetParameters().Length;
                if (count > 0)
                {
                    mParameters = new Parameter[count];
                    for (int i = 0; i < count; i++)
                    {
                        mParameters[i] = new Parameter { expectedType = m.GetParameters()[i].ParameterType };
                    }
                }
            }
            return mParameters;
        }
    }

    public bool Execute()
    {
        MethodInfo m = Method;
        if (m == null || !mTarget)
        {
            return false;
        }
        Parameter[] p = parameters;
        object[] args = new object[p == null ? 0 : p.Length];
        for (int i = 0; i < args.Length; i++)
        {
            args[i] = p[i]?.value;
        }
        try
        {
            m.Invoke(mTarget, args);
        }
        catch (TargetInvocationException e)
        {
            Engine.LogException(e.InnerException ?? e);
        }
        return true;
    }

    public static void Execute(List<EventDelegate> list)
    {
        foreach (EventDelegate d in list.ToArray())
        {
            d.Execute();
        }
    }

    /// <summary>Adds a copy unless the list already calls the same method on the same target.</summary>
    public static EventDelegate Add(List<EventDelegate> list, EventDelegate ev)
    {
        foreach (EventDelegate d in list)
        {
            if (d.mTarget == ev.mTarget && d.mMethodName == ev.mMethodName)
            {
                return d;
            }
        }
        EventDelegate copy = new EventDelegate(ev.mTarget, ev.mMethodName);
        if (ev.mParameters != null)
        {
            copy.mParameters = (Parameter[])ev.mParameters.Clone();
        }
        list.Add(copy);
        return copy;
    }
}

public class UIButtonColor : MonoBehaviour
{
    public enum State
    {
        Normal,
        Hover,
        Pressed,
        Disabled,
    }

    /// <summary>
    /// Setting the state here only stores it; NGUI's UIButtonColor also moves the button's colour
    /// toward that state's colour.
    /// </summary>
    public State state { get; set; }
}

public class UIButton : UIButtonColor
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    private void OnClick()
    {
        Collider col = GetComponent<Collider>();
        if (current != null || !enabled || (col != null && !col.enabled))
        {
            return;
        }
        current = this;
        try
        {
            EventDelegate.Execute(onClick);
        }
        finally
        {
            current = null;
        }
    }
}

public class UISprite : MonoBehaviour
{
    public string spriteName { get; set; }
}

public class UILabel : MonoBehaviour
{
    public string text { get; set; }
}

public class UITexture : MonoBehaviour
{
    public Texture mainTexture { get; set; }

    /// <summary>
    /// This does nothing in this stub, so the texture keeps its size; NGUI's MakePixelPerfect
    /// resizes the widget to the texture's own pixel size.
    /// </summary>
    public void MakePixelPerfect() { }
}

public class UIRoot : MonoBehaviour
{
    public int manualWidth;
    public int manualHeight;
}

public class UIStretch : MonoBehaviour
{
    public enum Style
    {
        None,
        Both,
    }

    public Style style;
}

public class UISlider : MonoBehaviour
{
    private float mValue;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    /// <summary>Set as a drag of the thumb sets it; a changed value runs onChange.</summary>
    public float value
    {
        get { return mValue; }
        set { Set(value, true); }
    }

    public void Set(float value, bool notify)
    {
        value = Mathf.Clamp01(value);
        if (value != mValue)
        {
            mValue = value;
            if (notify)
            {
                EventDelegate.Execute(onChange);
            }
        }
    }
}

public class UIPanel : MonoBehaviour
{
    private float mAlpha = 1f;

    public float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }
}

public class UICamera : MonoBehaviour
{
    public static GameObject hoveredObject { get; set; }

    /// <summary>Casts through the main camera; the object hit becomes hoveredObject.</summary>
    public static bool Raycast(Vector3 inPos)
    {
        // Only Camera.main is used, against every layer; NGUI's UICamera casts through its enabled
        // event cameras, each limited to its event mask.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(inPos), out RaycastHit hit))
        {
            hoveredObject = hit.collider.gameObject;
            return true;
        }
        return false;
    }
}

public static class NGUITools
{
    public static GameObject GetRoot(GameObject go) { return go.transform.root.gameObject; }

    /// <summary>max included.</summary>
    public static int RandomRange(int min, int max) { return UnityEngine.Random.Range(min, max + 1); }
}
