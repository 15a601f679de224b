// Stand-in for iTween: each tween is an iTween component on its target that moves the target to the end value over frame time and then sends "oncomplete".
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Only these ease names exist here, fewer than iTween offers (easeInQuad, easeOutQuad and
    /// others are missing), so a name given as a string that is not listed falls back to
    /// easeOutExpo in ReadEase instead of easing as iTween would.
    /// </summary>
    public enum EaseType
    {
        linear, spring, easeInSine, easeOutSine, easeInOutSine, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
        easeOutExpo, easeInBack, easeOutBack, easeInOutBack, easeOutElastic, easeOutBounce
    }

    public enum LoopType { none, loop, pingPong }

    public static class Defaults
    {
        /// <summary>Whether tweens that do not say "ignoretimescale" run on unscaled time.</summary>
        public static bool useRealTime;
    }

    private const EaseType DefaultEase = EaseType.easeOutExpo;
    private const float DefaultTime = 1f;

    /// <summary>Every running tween, in the order they were made.</summary>
    public static List<iTween> tweens = new List<iTween>();

    /// <summary>Length in seconds; setting it to 0 finishes the tween on its next Update.</summary>
    public float time;
    private float delay;
    private string type, method, _name;
    private EaseType easeType;
    private LoopType loopType;
    private bool isRunning;

    private Hashtable args;
    private bool useRealTime, isLocal, isRect, reverse, stopped;
    private float elapsed, delayLeft;
    private GameObject updateTarget, completeTarget;
    private string onUpdate, onComplete;
    private Vector3 vFrom, vTo, vBase;
    private float fFrom, fTo;
    private readonly List<ColorSlot> colors = new List<ColorSlot>();
    /// <summary>
    /// Seeded with a fixed number, so every shake runs through the same sequence of offsets, unlike
    /// iTween, which shakes with Unity's random numbers.
    /// </summary>
    private readonly System.Random shakeRandom = new System.Random(1);

    private class ColorSlot
    {
        public Action<Color> Set;
        public Color From, To;
    }

    // ---- public API ----

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        // An odd count of arguments throws an ArgumentException in this stub, unlike iTween, which
        // logs an error and returns null.
        if (args.Length % 2 != 0) throw new ArgumentException("iTween.Hash needs key/value pairs");
        for (int i = 0; i < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    /// <summary>
    /// Only float "from" and "to" values are read here, and a missing one counts as 0. iTween also
    /// tweens Vector3, Color and Rect values, and it logs an error and starts nothing when "from",
    /// "to" or "onupdate" is missing.
    /// </summary>
    public static void ValueTo(GameObject target, Hashtable args) => Launch(target, args, "value", "to");

    public static void MoveTo(GameObject target, Hashtable args) => Launch(target, args, "move", "to");
    public static void MoveTo(GameObject target, Vector3 position, float time) => MoveTo(target, Hash("position", position, "time", time));
    public static void MoveFrom(GameObject target, Hashtable args) => Launch(target, args, "move", "from");
    public static void MoveFrom(GameObject target, Vector3 position, float time) => MoveFrom(target, Hash("position", position, "time", time));

    public static void ScaleTo(GameObject target, Hashtable args) => Launch(target, args, "scale", "to");
    public static void ScaleTo(GameObject target, Vector3 scale, float time) => ScaleTo(target, Hash("scale", scale, "time", time));
    public static void ScaleFrom(GameObject target, Hashtable args) => Launch(target, args, "scale", "from");
    public static void ScaleFrom(GameObject target, Vector3 scale, float time) => ScaleFrom(target, Hash("scale", scale, "time", time));

    public static void RotateTo(GameObject target, Hashtable args) => Launch(target, args, "rotate", "to");
    public static void RotateAdd(GameObject target, Hashtable args) => Launch(target, args, "rotate", "add");

    public static void PunchScale(GameObject target, Hashtable args) => Launch(target, args, "punch", "scale");
    public static void PunchScale(GameObject target, Vector3 amount, float time) => PunchScale(target, Hash("amount", amount, "time", time));
    public static void PunchPosition(GameObject target, Hashtable args) => Launch(target, args, "punch", "position");
    public static void ShakeScale(GameObject target, Hashtable args) => Launch(target, args, "shake", "scale");

    public static void ColorTo(GameObject target, Hashtable args) => Launch(target, args, "color", "to");
    public static void ColorFrom(GameObject target, Hashtable args) => Launch(target, args, "color", "from");
    public static void FadeTo(GameObject target, Hashtable args) => Launch(target, args, "color", "fadeto");
    public static void FadeTo(GameObject target, float alpha, float time) => FadeTo(target, Hash("alpha", alpha, "time", time));
    public static void FadeFrom(GameObject target, float alpha, float time) => Launch(target, Hash("alpha", alpha, "time", time), "color", "fadefrom");

    /// <summary>Stops every tween on the object at once, leaving it where it is.</summary>
    public static void Stop(GameObject target)
    {
        if (target == null) return;
        foreach (var t in target.GetComponents<iTween>()) t.Dispose();
    }

    /// <summary>Stops the object's tweens of one type ("value", "move", "scale", "rotate", "punch", "shake", "color").</summary>
    public static void Stop(GameObject target, string type)
    {
        if (target == null) return;
        // The stored type must match exactly here. iTween compares the argument with the start of
        // type plus method, so "moveto" stops a MoveTo tween in iTween but stops nothing in this
        // stub.
        foreach (var t in target.GetComponents<iTween>())
            if (string.Equals(t.type, type, StringComparison.OrdinalIgnoreCase)) t.Dispose();
    }

    /// <summary>Stops the object's tweens made with that "name".</summary>
    public static void StopByName(GameObject target, string name)
    {
        if (target == null) return;
        foreach (var t in target.GetComponents<iTween>())
            if (t._name == name) t.Dispose();
    }

    // ---- set-up ----

    private static void Launch(GameObject target, Hashtable rawArgs, string type, string method)
    {
        if (target == null) return;
        var tween = target.AddComponent<iTween>();
        tween.Configure(CleanArgs(rawArgs), type, method);
        tweens.Add(tween);
        // A "from" tween shows its start values at once, even while it waits out a delay.
        if (method == "from" || method == "fadefrom") { tween.Begin(); tween.Apply(0f); }
    }

    /// <summary>Keys are matched without regard to case ("easeType" and "easetype" are one key).</summary>
    private static Hashtable CleanArgs(Hashtable rawArgs)
    {
        var clean = new Hashtable();
        if (rawArgs == null) return clean;
        foreach (DictionaryEntry e in rawArgs) clean[e.Key.ToString().ToLowerInvariant()] = e.Value;
        return clean;
    }

    private void Configure(Hashtable cleanArgs, string tweenType, string tweenMethod)
    {
        args = cleanArgs;
        type = tweenType;
        method = tweenMethod;
        _name = args["name"] as string;
        // The length comes only from "time" here; the "speed", "onstart", "oncompleteparams" and
        // "onupdateparams" keys that iTween reads are ignored, so no start message is sent and the
        // complete and update messages carry no parameter, except the value a value tween passes
        // with its update.
        time = args.ContainsKey("time") ? Float(args["time"]) : DefaultTime;
        delay = args.ContainsKey("delay") ? Float(args["delay"]) : 0f;
        delayLeft = delay;
        easeType = ReadEase(args["easetype"], DefaultEase);
        loopType = args["looptype"] is LoopType lt ? lt : args["looptype"] is string ls && Enum.TryParse(ls.Trim(), true, out LoopType lp) ? lp : LoopType.none;
        useRealTime = args.ContainsKey("ignoretimescale") ? Bool(args["ignoretimescale"]) : Defaults.useRealTime;
        isLocal = Bool(args["islocal"]);
        isRect = Bool(args["isrect"]) && transform is RectTransform;
        onUpdate = args["onupdate"] as string;
        onComplete = args["oncomplete"] as string;
        updateTarget = args["onupdatetarget"] as GameObject ?? gameObject;
        completeTarget = args["oncompletetarget"] as GameObject ?? gameObject;
        isRunning = true;
    }

    private static EaseType ReadEase(object value, EaseType fallback)
    {
        if (value is EaseType e) return e;
        if (value is string s && Enum.TryParse(s.Trim(), true, out EaseType parsed)) return parsed;
        return fallback;
    }

    private static float Float(object value) => value is IConvertible c ? Convert.ToSingle(c, System.Globalization.CultureInfo.InvariantCulture) : 0f;
    private static bool Bool(object value) => value is bool b && b;

    private bool Has(string key) => args.ContainsKey(key);

    /// <summary>Reads a target vector: the whole value under key (a Vector3/Vector2 or a Transform), then single "x"/"y"/"z" overrides.</summary>
    private Vector3 ReadVector(string key, Vector3 current, Func<Transform, Vector3> fromTransform)
    {
        Vector3 v = current;
        object whole = args[key];
        if (whole is Vector3 v3) v = v3;
        else if (whole is Vector2 v2) v = new Vector3(v2.x, v2.y, current.z);
        else if (whole is Transform t) v = fromTransform(t);
        else if (whole is GameObject g) v = fromTransform(g.transform);
        if (Has("x")) v.x = Float(args["x"]);
        if (Has("y")) v.y = Float(args["y"]);
        if (Has("z")) v.z = Float(args["z"]);
        return v;
    }

    /// <summary>Captures the start and end values; runs when the delay is over (at once for "from" tweens).</summary>
    private void Begin()
    {
        switch (type)
        {
            case "value":
                fFrom = Float(args["from"]);
                fTo = Float(args["to"]);
                break;
            case "move":
                {
                    Vector3 current = CurrentPosition();
                    Vector3 other = ReadVector("position", current, t => isLocal ? t.localPosition : t.position);
                    if (method == "from") { vFrom = other; vTo = current; } else { vFrom = current; vTo = other; }
                    break;
                }
            case "scale":
                {
                    Vector3 current = transform.localScale;
                    Vector3 other = ReadVector("scale", current, t => t.localScale);
                    if (method == "from") { vFrom = other; vTo = current; } else { vFrom = current; vTo = other; }
                    break;
                }
            case "rotate":
                {
                    Vector3 current = isLocal ? transform.localEulerAngles : transform.eulerAngles;
                    if (method == "add")
                    {
                        Vector3 amount = ReadVector("amount", Vector3.zero, t => t.eulerAngles);
                        vFrom = current; vTo = current + amount;
                    }
                    else
                    {
                        Vector3 target = ReadVector("rotation", current, t => isLocal ? t.localEulerAngles : t.eulerAngles);
                        vFrom = current;
                        vTo = new Vector3(current.x + Mathf.DeltaAngle(current.x, target.x), current.y + Mathf.DeltaAngle(current.y, target.y), current.z + Mathf.DeltaAngle(current.z, target.z));
                    }
                    break;
                }
            case "punch":
            case "shake":
                vBase = method == "position" ? transform.localPosition : transform.localScale;
                vTo = ReadVector("amount", Vector3.zero, t => t.localScale);
                break;
            case "color":
                CaptureColors();
                break;
        }
    }

    private Vector3 CurrentPosition()
    {
        if (isRect) return ((RectTransform)transform).anchoredPosition;
        return isLocal ? transform.localPosition : transform.position;
    }

    private void SetPosition(Vector3 p)
    {
        if (isRect) ((RectTransform)transform).anchoredPosition = new Vector2(p.x, p.y);
        else if (isLocal) transform.localPosition = p;
        else transform.position = p;
    }

    private void CaptureColors()
    {
        colors.Clear();
        bool children = !args.ContainsKey("includechildren") || Bool(args["includechildren"]);
        var objects = new List<GameObject> { gameObject };
        if (children) foreach (var t in GetComponentsInChildren<Transform>(true)) if (t.gameObject != gameObject) objects.Add(t.gameObject);
        foreach (var go in objects)
        {
            foreach (var g in go.GetComponents<Graphic>()) AddColor(() => g.color, c => g.color = c);
            foreach (var s in go.GetComponents<SpriteRenderer>()) AddColor(() => s.color, c => s.color = c);
            foreach (var r in go.GetComponents<Renderer>())
                if (!(r is SpriteRenderer) && r.material != null) AddColor(() => r.material.color, c => r.material.color = c);
        }
    }

    private void AddColor(Func<Color> get, Action<Color> set)
    {
        Color current = get();
        Color other = current;
        if (args["color"] is Color c) other = c;
        if (Has("r")) other.r = Float(args["r"]);
        if (Has("g")) other.g = Float(args["g"]);
        if (Has("b")) other.b = Float(args["b"]);
        if (Has("a")) other.a = Float(args["a"]);
        if (Has("alpha")) other.a = Float(args["alpha"]);
        bool from = method == "from" || method == "fadefrom";
        colors.Add(new ColorSlot { Set = set, From = from ? other : current, To = from ? current : other });
    }

    // ---- running ----

    private bool begun;

    public void Update()
    {
        if (stopped || !isRunning) return;
        Step(useRealTime ? Time.unscaledDeltaTime : Time.deltaTime);
    }

    private void Step(float dt)
    {
        if (delayLeft > 0f)
        {
            delayLeft -= dt;
            if (delayLeft > 0f) return;
            dt = -delayLeft;
            delayLeft = 0f;
        }
        if (!begun) { begun = true; if (!(method == "from" || method == "fadefrom")) Begin(); }

        elapsed += dt;
        float percent = time <= 0f ? 1f : Mathf.Clamp01(elapsed / time);
        float value = Apply(reverse ? 1f - percent : percent);
        if (onUpdate != null && updateTarget != null)
        {
            if (type == "value") updateTarget.SendMessage(onUpdate, value, SendMessageOptions.DontRequireReceiver);
            else updateTarget.SendMessage(onUpdate, SendMessageOptions.DontRequireReceiver);
        }
        if (percent < 1f || stopped) return;

        switch (loopType)
        {
            case LoopType.loop:
                elapsed = 0f;
                break;
            case LoopType.pingPong:
                elapsed = 0f;
                reverse = !reverse;
                break;
            default:
                Dispose();
                if (onComplete != null && completeTarget != null)
                    completeTarget.SendMessage(onComplete, SendMessageOptions.DontRequireReceiver);
                break;
        }
    }

    /// <summary>Sets the target to the point of the tween at percent (0..1); answers the value of a value tween.</summary>
    private float Apply(float percent)
    {
        float e = Ease(easeType, percent);
        switch (type)
        {
            case "value":
                return fFrom + (fTo - fFrom) * e;
            case "move":
                SetPosition(Vector3.LerpUnclamped(vFrom, vTo, e));
                break;
            case "scale":
                transform.localScale = Vector3.LerpUnclamped(vFrom, vTo, e);
                break;
            case "rotate":
                {
                    Vector3 euler = Vector3.LerpUnclamped(vFrom, vTo, e);
                    if (isLocal) transform.localEulerAngles = euler; else transform.eulerAngles = euler;
                    break;
                }
            case "punch":
                {
                    // A damped swing around the start value that settles back on it.
                    float swing = percent >= 1f ? 0f : Mathf.Sin(percent * Mathf.PI * 4f) * (1f - percent);
                    Vector3 v = vBase + vTo * swing;
                    if (method == "position") transform.localPosition = v; else transform.localScale = v;
                    break;
                }
            case "shake":
                {
                    float fade = 1f - percent;
                    Vector3 jitter = new Vector3(vTo.x * Jitter(), vTo.y * Jitter(), vTo.z * Jitter()) * fade;
                    Vector3 v = percent >= 1f ? vBase : vBase + jitter;
                    if (method == "position") transform.localPosition = v; else transform.localScale = v;
                    break;
                }
            case "color":
                foreach (var slot in colors) slot.Set(Color.LerpUnclamped(slot.From, slot.To, e));
                break;
        }
        return e;
    }

    private float Jitter() => (float)(shakeRandom.NextDouble() * 2.0 - 1.0);

    private void Dispose()
    {
        if (stopped) return;
        stopped = true;
        isRunning = false;
        tweens.Remove(this);
        Destroy(this);
    }

    private void OnDestroy()
    {
        stopped = true;
        tweens.Remove(this);
    }

    // ---- easing: percent 0..1 of time to percent of the way (may overshoot for back/elastic/spring) ----

    private static float Ease(EaseType ease, float t)
    {
        const float back = 1.70158f;
        switch (ease)
        {
            case EaseType.linear: return t;
            case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
            case EaseType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
            case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
            case EaseType.easeInCubic: return t * t * t;
            case EaseType.easeOutCubic: return 1f - Mathf.Pow(1f - t, 3f);
            case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
            case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case EaseType.easeInBack: return (back + 1f) * t * t * t - back * t * t;
            case EaseType.easeOutBack: { float u = t - 1f; return 1f + (back + 1f) * u * u * u + back * u * u; }
            case EaseType.easeInOutBack:
                {
                    const float b2 = back * 1.525f;
                    return t < 0.5f
                        ? (Mathf.Pow(2f * t, 2f) * ((b2 + 1f) * 2f * t - b2)) / 2f
                        : (Mathf.Pow(2f * t - 2f, 2f) * ((b2 + 1f) * (t * 2f - 2f) + b2) + 2f) / 2f;
                }
            case EaseType.easeOutElastic:
                if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
            case EaseType.easeOutBounce: return Bounce(t);
            case EaseType.spring:
                if (t >= 1f) return 1f;
                // Overshoots a little and settles on the end value.
                return (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
            default: return t;
        }
    }

    private static float Bounce(float t)
    {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1f / d) return n * t * t;
        if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
        if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }
}
