using System;

[Serializable]
public class SaveDataVersion
{
	public string start;
	public string time;

	public SaveDataVersion(string _start, string _time)
	{
		init(_start, _time);
	}

	/// <summary>
	/// The constructor goes through this too, so a kept instance can be refilled.
	/// </summary>
	public void init(string _start, string _time)
	{
		start = _start;
		time = _time;
	}
}
