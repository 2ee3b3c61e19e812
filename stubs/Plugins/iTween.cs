// Small working replacement for iTween: ScaleTo over real time, then the oncomplete message.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        var tween = (iTween)target.AddComponent(typeof(iTween));
        tween.StartCoroutine(tween.Scale(args));
    }

    IEnumerator Scale(Hashtable args)
    {
        Vector3 from = transform.localScale;
        Vector3 to = (Vector3)args["scale"];
        float time = Convert.ToSingle(args["time"]);
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - start < time)
        {
            // Scales linearly over real time here, while iTween eases (easeOutExpo by default) and
            // follows scaled time.
            transform.localScale = Vector3.Lerp(from, to, (Time.realtimeSinceStartup - start) / time);
            yield return null;
        }
        transform.localScale = to;
        Destroy(this);
        if (args["oncomplete"] is string method)
        {
            var target = args["oncompletetarget"] as GameObject ?? gameObject;
            target.SendMessage(method, null, SendMessageOptions.DontRequireReceiver);
        }
    }
}
