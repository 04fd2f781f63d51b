using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sound effects by name. Clips are loaded once (load_audio_clip, or from common/Sounds on first
/// play) and played as one-shots on this object's AudioSource while sound is on.
/// </summary>
public class SoundPool : StaticObject
{
	static SoundPool s_instance = null;

	Dictionary<string, AudioClip> m_clips = new Dictionary<string, AudioClip>();
	AudioSource m_source;

	public static SoundPool instance()
	{
		if (null == s_instance)
		{
			GameObject obj = new GameObject();
			obj.name = "SoundPool";
			s_instance = obj.AddComponent(typeof(SoundPool)) as SoundPool;
		}
		return s_instance;
	}

	void Awake()
	{
		_Awake();
		m_source = gameObject.AddComponent<AudioSource>();
	}

	/// <summary>
	/// _path is the folder under Resources, with or without a trailing '/'.
	/// </summary>
	public void load_audio_clip(string _name, string _path)
	{
		if (!m_clips.ContainsKey(_name))
			m_clips[_name] = BundleManager.instance().load_resource<AudioClip>(_path.TrimEnd('/'), _name);
	}

	public void play_sound(string _name, Transform _pos = null, float _volume = 1f)
	{
		load_audio_clip(_name, "common/Sounds");
		play_sound(m_clips[_name], _pos, _volume);
	}

	public void play_sound(AudioClip _clip, Transform _pos, float _volume = 1f)
	{
		if (null == _clip || false == Globals.instance().soundOn)
			return;
		m_source.PlayOneShot(_clip, _volume);
	}
}
