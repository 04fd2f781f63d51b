/*
 * Pairs an app name with a URL; the empty constructor leaves both null.
 */
using UnityEngine;

public class _CpAppData
{
    public string m_app;
    public string m_url;

    public _CpAppData()
    {
    }

    public _CpAppData(string _app, string _url)
    {
        this.m_app = _app;
        this.m_url = _url;
    }
}
