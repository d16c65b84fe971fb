// Stand-in for the LeanTween tweening library: the tween calls and LTDescr options the game uses,
// stepped each frame on scaled time through Engine.Updated.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType
{
    linear,
    easeOutQuad,
    easeInOutQuad,
    easeInCubic,
    easeOutCubic,
    easeShake
}

public class LTDescr
{
    internal GameObject target;
    internal float time;
    internal float delay;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal bool pingPong;
    internal int passes = 1;        // how many passes (legs) to play; -1 = forever
    internal bool passesSet;
    internal bool completeOnStart;
    internal Action onComplete;
    internal Action<float> onUpdate;
    internal Action begin;          // reads the start values
    internal Action<float> apply;   // applies an eased ratio
    internal bool started;
    internal bool done;
    internal double elapsed;
    internal int passesDone;

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType;
        return this;
    }

    public LTDescr setDelay(float seconds)
    {
        delay = seconds;
        return this;
    }

    public LTDescr setLoopClamp()
    {
        pingPong = false;
        if (!passesSet)
        {
            passes = -1;
        }
        return this;
    }

    public LTDescr setLoopPingPong()
    {
        pingPong = true;
        if (!passesSet)
        {
            passes = -1;
        }
        return this;
    }

    // For a ping-pong loop each leg counts as one; zero or less loops forever.
    public LTDescr setLoopCount(int count)
    {
        passes = count > 0 ? count : -1;
        passesSet = true;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> callback)
    {
        onUpdate = callback;
        return this;
    }

    public LTDescr setOnComplete(Action callback)
    {
        onComplete = callback;
        return this;
    }

    public LTDescr setOnCompleteOnStart(bool fire)
    {
        completeOnStart = fire;
        return this;
    }

    const double Eps = 1e-5;

    internal void Advance(float dt)
    {
        elapsed += dt;
        if (!started)
        {
            if (elapsed + Eps < delay)
            {
                return;
            }
            started = true;
            elapsed = Math.Max(0, elapsed - delay);
            begin();
            if (completeOnStart && onComplete != null)
            {
                onComplete();
                if (done || target == null)
                {
                    return;
                }
            }
        }

        while (true)
        {
            bool backward = pingPong && passesDone % 2 == 1;
            if (time > 0 && elapsed + Eps < time)
            {
                float p = (float)(elapsed / time);
                apply(Ease(backward ? 1 - p : p));
                return;
            }

            apply(Ease(backward ? 0f : 1f));
            if (done)
            {
                return;
            }
            passesDone++;
            elapsed = time > 0 ? Math.Max(0, elapsed - time) : 0;
            if (passes >= 0 && passesDone >= passes)
            {
                LeanTween.Finish(this);
                return;
            }
            if (time <= 0)
            {
                return;
            }
        }
    }

    float Ease(float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeOutQuad:
                return 1 - (1 - t) * (1 - t);
            case LeanTweenType.easeInOutQuad:
                return t < 0.5f ? 2 * t * t : 1 - (2 - 2 * t) * (2 - 2 * t) / 2;
            case LeanTweenType.easeInCubic:
                return t * t * t;
            case LeanTweenType.easeOutCubic:
                return 1 - (1 - t) * (1 - t) * (1 - t);
            case LeanTweenType.easeShake:
                // A dying oscillation around the start that ends back on it.
                return t >= 1 ? 0 : Mathf.Sin(t * 4 * Mathf.PI) * (1 - t);
            default:
                return t;
        }
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> Tweens = new List<LTDescr>();

    static LeanTween()
    {
        Engine.Updated += Step;
        Engine.Resetting += () => Tweens.Clear();
    }

    static void Step(float dt)
    {
        foreach (LTDescr d in Tweens.ToArray())
        {
            if (d.done)
            {
                continue;
            }
            if (d.target == null)
            {
                d.done = true;
                Tweens.Remove(d);
                continue;
            }
            // LeanTween itself catches nothing here, so a throwing callback there breaks off that
            // frame's update for every later tween.
            try
            {
                d.Advance(dt);
            }
            catch (Exception ex)
            {
                // A throwing callback is logged like a failing message, and its tween dropped.
                d.done = true;
                Tweens.Remove(d);
                Engine.Errors.Add(ex);
                Debug.LogException(ex);
            }
        }
    }

    internal static void Finish(LTDescr d)
    {
        d.done = true;
        Tweens.Remove(d);
        if (d.onComplete != null)
        {
            d.onComplete();
        }
    }

    static LTDescr Add(GameObject go, float time, Action begin, Action<float> apply)
    {
        var d = new LTDescr { target = go, time = time, begin = begin, apply = apply };
        // Each call makes a new descriptor in a list that grows without limit; LeanTween itself
        // hands out reused descriptors from a fixed-size pool and logs an error once that pool
        // runs out.
        Tweens.Add(d);
        return d;
    }

    public static void cancel(GameObject go)
    {
        if (ReferenceEquals(go, null))
        {
            return;
        }
        foreach (LTDescr d in Tweens.ToArray())
        {
            if (ReferenceEquals(d.target, go))
            {
                d.done = true;
                Tweens.Remove(d);
            }
        }
    }

    public static void cancel(RectTransform rect)
    {
        if (!ReferenceEquals(rect, null))
        {
            cancel(rect.gameObject);
        }
    }

    // ---- lerps that land exactly on the end values ----

    static float L(float a, float b, float r)
    {
        if (r == 1f)
        {
            return b;
        }
        if (r == 0f)
        {
            return a;
        }
        return a + (b - a) * r;
    }

    static Vector3 L(Vector3 a, Vector3 b, float r)
    {
        return new Vector3(L(a.x, b.x, r), L(a.y, b.y, r), L(a.z, b.z, r));
    }

    static Color L(Color a, Color b, float r)
    {
        return new Color(L(a.r, b.r, r), L(a.g, b.g, r), L(a.b, b.b, r), L(a.a, b.a, r));
    }

    // ---- position, rotation, scale ----

    public static LTDescr moveLocal(GameObject go, Vector3 to, float time)
    {
        Vector3 from = default;
        return Add(go, time, () => from = go.transform.localPosition,
            r => go.transform.localPosition = L(from, to, r));
    }

    public static LTDescr moveLocalY(GameObject go, float to, float time) => MoveAxis(go, 1, to, time, true);
    public static LTDescr moveLocalZ(GameObject go, float to, float time) => MoveAxis(go, 2, to, time, true);
    public static LTDescr moveY(GameObject go, float to, float time) => MoveAxis(go, 1, to, time, false);

    // One axis of the local or world position; the other two are left as they are.
    static LTDescr MoveAxis(GameObject go, int axis, float to, float time, bool local)
    {
        float from = 0;
        Transform t = go.transform;
        return Add(go, time, () => from = (local ? t.localPosition : t.position)[axis], r =>
        {
            Vector3 p = local ? t.localPosition : t.position;
            p[axis] = L(from, to, r);
            if (local)
            {
                t.localPosition = p;
            }
            else
            {
                t.position = p;
            }
        });
    }

    public static LTDescr move(GameObject go, Vector3 to, float time)
    {
        Vector3 from = default;
        return Add(go, time, () => from = go.transform.position,
            r => go.transform.position = L(from, to, r));
    }

    // On a RectTransform, move tweens the anchored position.
    public static LTDescr move(RectTransform rect, Vector3 to, float time)
    {
        Vector3 from = default;
        return Add(rect.gameObject, time, () => from = rect.anchoredPosition,
            r => rect.anchoredPosition = L(from, to, r));
    }

    // Euler angles, each axis turning the short way round.
    public static LTDescr rotateLocal(GameObject go, Vector3 to, float time)
    {
        Vector3 from = default;
        return Add(go, time, () =>
        {
            Vector3 e = go.transform.localEulerAngles;
            from = new Vector3(Near(e.x, to.x), Near(e.y, to.y), Near(e.z, to.z));
        }, r => go.transform.localEulerAngles = L(from, to, r));
    }

    static float Near(float from, float to)
    {
        float d = (to - from) % 360f;
        if (d > 180f)
        {
            d -= 360f;
        }
        else if (d < -180f)
        {
            d += 360f;
        }
        return to - d;
    }

    public static LTDescr scale(GameObject go, Vector3 to, float time)
    {
        Vector3 from = default;
        return Add(go, time, () => from = go.transform.localScale,
            r => go.transform.localScale = L(from, to, r));
    }

    public static LTDescr scale(RectTransform rect, Vector3 to, float time)
    {
        return scale(rect.gameObject, to, time);
    }

    public static LTDescr scaleY(GameObject go, float to, float time)
    {
        float from = 0;
        Transform t = go.transform;
        return Add(go, time, () => from = t.localScale.y, r => t.localScale = new Vector3(t.localScale.x, L(from, to, r), t.localScale.z));
    }

    // ---- colour and alpha ----

    enum Paint
    {
        Object,   // the renderer's material, else a Graphic
        Graphic,
        Text
    }

    static Color ReadColor(GameObject go, Paint paint)
    {
        if (paint == Paint.Text)
        {
            Text text = go.GetComponent<Text>();
            return text != null ? text.color : Color.white;
        }
        if (paint == Paint.Object)
        {
            Renderer renderer = go.GetComponent<Renderer>();
            if (renderer != null)
            {
                return renderer.material.color;
            }
        }
        Graphic graphic = go.GetComponent<Graphic>();
        return graphic != null ? graphic.color : Color.white;
    }

    static void WriteColor(GameObject go, Paint paint, Color c)
    {
        if (paint == Paint.Text)
        {
            Text text = go.GetComponent<Text>();
            if (text != null)
            {
                text.color = c;
            }
            return;
        }
        if (paint == Paint.Object)
        {
            Renderer renderer = go.GetComponent<Renderer>();
            if (renderer != null)
            {
                renderer.material.color = c;
                return;
            }
        }
        Graphic graphic = go.GetComponent<Graphic>();
        if (graphic != null)
        {
            graphic.color = c;
        }
    }

    static LTDescr ColorTween(GameObject go, Paint paint, Color to, float time)
    {
        Color from = default;
        return Add(go, time, () => from = ReadColor(go, paint),
            r => WriteColor(go, paint, L(from, to, r)));
    }

    static LTDescr AlphaTween(GameObject go, Paint paint, float to, float time)
    {
        float from = 0;
        return Add(go, time, () => from = ReadColor(go, paint).a, r =>
        {
            Color c = ReadColor(go, paint);
            c.a = L(from, to, r);
            WriteColor(go, paint, c);
        });
    }

    public static LTDescr alpha(GameObject go, float to, float time)
    {
        return AlphaTween(go, Paint.Object, to, time);
    }

    public static LTDescr alpha(RectTransform rect, float to, float time)
    {
        return AlphaTween(rect.gameObject, Paint.Graphic, to, time);
    }

    public static LTDescr color(GameObject go, Color to, float time)
    {
        return ColorTween(go, Paint.Object, to, time);
    }

    public static LTDescr color(RectTransform rect, Color to, float time)
    {
        return ColorTween(rect.gameObject, Paint.Graphic, to, time);
    }

    public static LTDescr textAlpha(RectTransform rect, float to, float time)
    {
        return AlphaTween(rect.gameObject, Paint.Text, to, time);
    }

    public static LTDescr textColor(RectTransform rect, Color to, float time)
    {
        return ColorTween(rect.gameObject, Paint.Text, to, time);
    }

    // ---- plain values ----

    public static LTDescr value(GameObject go, float from, float to, float time)
    {
        LTDescr d = null;
        d = Add(go, time, () => { }, r =>
        {
            if (d.onUpdate != null)
            {
                d.onUpdate(L(from, to, r));
            }
        });
        return d;
    }

    public static LTDescr value(GameObject go, Action<float> callOnUpdate, float from, float to, float time)
    {
        return value(go, from, to, time).setOnUpdate(callOnUpdate);
    }
}
