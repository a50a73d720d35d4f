// Stand-in for the LeanTween tweening library: tweens of a colour, a scale or a local x position
// that run on the frame loop in scaled time and end, with the out-back, in-back and punch eases.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each tween is one LTDescr: Add gives it the next id and hooks Tick onto the frame loop once.
/// Tick moves every tween on by Time.deltaTime and applies its eased, clamped fraction. It drops a
/// tween once finished or once its target is destroyed, after which isTweening is false.
/// </summary>
public class LTDescr
{
    internal int uniqueId;
    internal GameObject target;
    internal float duration;
    internal float elapsed;
    internal Func<float, float> ease = t => t;
    internal Action<float> apply;
    internal Action<Color> onUpdateColor;

    public int id { get { return uniqueId; } }

    public LTDescr setOnUpdateColor(Action<Color> onUpdate)
    {
        onUpdateColor = onUpdate;
        return this;
    }

    public LTDescr setEaseOutBack()
    {
        ease = t => 1f + 2.70158f * (float)Math.Pow(t - 1f, 3) + 1.70158f * (float)Math.Pow(t - 1f, 2);
        return this;
    }

    public LTDescr setEaseInBack()
    {
        ease = t => 2.70158f * t * t * t - 1.70158f * t * t;
        return this;
    }

    /// <summary>Swings out and back, ending where it started.</summary>
    public LTDescr setEasePunch()
    {
        ease = t => (float)(Math.Sin(t * Math.PI * 3) * (1f - t));
        return this;
    }
}

public class LeanTween : MonoBehaviour
{
    private static List<LTDescr> tweens = new List<LTDescr>();
    private static int lastId;

    private static LTDescr Add(GameObject target, float time, Action<float> apply)
    {
        LTDescr d = new LTDescr { uniqueId = ++lastId, target = target, duration = time, apply = apply };
        tweens.Add(d);
        if (!Engine.frameHooks.Contains(Tick))
        {
            Engine.frameHooks.Add(Tick);
        }
        return d;
    }

    private static void Tick()
    {
        foreach (LTDescr d in tweens.ToArray())
        {
            if (!d.target)
            {
                tweens.Remove(d);
                continue;
            }
            d.elapsed += Time.deltaTime;
            float t = d.duration <= 0f ? 1f : Mathf.Clamp01(d.elapsed / d.duration);
            d.apply(d.ease(t));
            if (t >= 1f)
            {
                tweens.Remove(d);
            }
        }
    }

    public static LTDescr value(GameObject gameObject, Color from, Color to, float time)
    {
        LTDescr d = null;
        d = Add(gameObject, time, v => d.onUpdateColor?.Invoke(Color.Lerp(from, to, v)));
        return d;
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = gameObject.transform.localScale;
        return Add(gameObject, time, v => gameObject.transform.localScale = from + (to - from) * v);
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        float from = t.localPosition.x;
        return Add(gameObject, time, v => t.localPosition = new Vector3(from + (to - from) * v, t.localPosition.y, t.localPosition.z));
    }

    public static bool isTweening(int uniqueId)
    {
        return tweens.Exists(d => d.uniqueId == uniqueId);
    }
}
