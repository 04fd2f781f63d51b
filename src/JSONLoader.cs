/*
 * On Start, downloads a JSON file from a fixed address in a coroutine and writes it to the
 * temporary cache folder as topic_push.json; an empty response writes nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JSONLoader : MonoBehaviour
{
    public string strJSONUrl;

	void Start ()
    {
        Push_Start();
    }

    private void Push_Start()
    {
        StartCoroutine(JSON_Download());
    }

    IEnumerator JSON_Download()
    {
        WWW wwwObject = new WWW("http://cdn.example/Firebase_Topic_Push/firebase_topic_push.json");
        yield return wwwObject;

        if (wwwObject.size == 0)
        {
            StopCoroutine("JSON_Download");
        }
        else
        {
            byte[] jsonBytes = wwwObject.bytes;
            // WriteAllBytes replaces any copy saved by an earlier run.
            System.IO.File.WriteAllBytes(Application.temporaryCachePath + "/topic_push.json", jsonBytes);
        }
        wwwObject.Dispose();
    }
}
