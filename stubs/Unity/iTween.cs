// Stand-in for the iTween animation library: MoveTo along a path at a speed and ScaleTo over a time,
// both linear, run by an iTween component's Update; oncomplete is sent with SendMessage.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear }

    private string kind;
    private bool done;
    private float time, elapsed, length;
    private Vector3[] points;
    private Vector3 from, to;
    private string oncomplete;
    private GameObject oncompletetarget;
    private object oncompleteparams;

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
        return hash;
    }

    // The object goes from where it is through every point of "path"; the last point is the end.
    public static void MoveTo(GameObject target, Hashtable args)
    {
        var path = (Vector3[])args["path"];
        var tween = Launch(target, "move", args);
        tween.points = new Vector3[path.Length + 1];
        tween.points[0] = target.transform.position;
        path.CopyTo(tween.points, 1);
        tween.length = 0;
        for (int i = 1; i < tween.points.Length; i++) tween.length += Distance(tween.points[i - 1], tween.points[i]);
        tween.time = tween.length / Convert.ToSingle(args["speed"]);
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        ScaleTo(target, Hash("scale", scale, "time", time));
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        var tween = Launch(target, "scale", args);
        tween.from = target.transform.localScale;
        tween.to = (Vector3)args["scale"];
        tween.time = Convert.ToSingle(args["time"]);
    }

    // A running tween of the same kind on the object is taken over by the new one.
    private static iTween Launch(GameObject target, string kind, Hashtable args)
    {
        iTween tween = null;
        foreach (var t in target.GetComponents<iTween>())
            if (t.kind == kind && !t.done) tween = t;
        if (tween == null)
        {
            tween = target.AddComponent<iTween>();
            tween.kind = kind;
        }
        tween.elapsed = 0;
        tween.oncomplete = args["oncomplete"] as string;
        tween.oncompletetarget = args["oncompletetarget"] as GameObject ?? target;
        tween.oncompleteparams = args["oncompleteparams"];
        return tween;
    }

    private static float Distance(Vector3 a, Vector3 b)
    {
        var d = b - a;
        return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
    }

    private Vector3 PointAt(float t)
    {
        float rest = t * length;
        for (int i = 1; i < points.Length; i++)
        {
            float segment = Distance(points[i - 1], points[i]);
            if (segment > 0 && rest <= segment) return points[i - 1] + (points[i] - points[i - 1]) * (rest / segment);
            rest -= segment;
        }
        return points[points.Length - 1];
    }

    void Update()
    {
        if (done) return;
        elapsed += Time.deltaTime;
        float t = time > 0 ? Math.Min(elapsed / time, 1f) : 1f;
        if (kind == "scale") transform.localScale = from + (to - from) * t;
        else transform.position = PointAt(t);
        if (t < 1f) return;
        done = true;
        Destroy(this);
        if (!string.IsNullOrEmpty(oncomplete) && oncompletetarget != null)
            oncompletetarget.SendMessage(oncomplete, oncompleteparams);
    }
}
