/*
 * Downloads a file from a URL in a coroutine and saves its bytes under the app's persistent data
 * folder, named after the URL's last path segment; an empty response saves nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ImageLoader : MonoBehaviour
{
    public ImageLoader()
    {

    }

    public void Start_ImageLoad(string strUrl)
    {
        StartCoroutine(LoadImage(strUrl));
    }

    IEnumerator LoadImage(string url)
    {
        WWW wwwObject = new WWW(url);
        yield return wwwObject;

        if (wwwObject.size == 0)
        {
            StopCoroutine("LoadImage");
        }
        else
        {
            byte[] imageByte = wwwObject.bytes;
            System.IO.File.WriteAllBytes(Application.persistentDataPath + url.Substring(url.LastIndexOf('/')), imageByte);
        }

        wwwObject.Dispose();
        wwwObject = null;

        yield return null;
    }
}
