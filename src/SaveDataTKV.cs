using System.Collections.Generic;
using UnityEngine;

// An ordered key/value table kept in prefs as two strings: the keys joined by '|' and the values
// joined by '|', in the same order.
public class SaveDataTKV
{
	const char SEP = '|';

	List<string> m_keys = new List<string>();
	List<string> m_values = new List<string>();
	string m_default = string.Empty;

	/// <summary>
	/// Clears first, so an empty key string or mismatched counts leave an empty table; _name only
	/// labels the warning.
	/// </summary>
	public void init(string _name, string _keys, string _values, string _default)
	{
		m_default = _default;
		clear();
		if (string.IsNullOrEmpty(_keys))
			return;

		string[] keys = _keys.Split(SEP);
		string[] values = (_values ?? string.Empty).Split(SEP);
		// e.g. keys "a|b" with values "1" give 2 against 1 and are dropped; no key or value may
		// contain '|'.
		if (keys.Length != values.Length)
		{
			Debug.LogWarning(_name + ": key and value counts differ, table reset");
			return;
		}
		m_keys.AddRange(keys);
		m_values.AddRange(values);
	}

	public string get_data(string _key)
	{
		int idx = m_keys.IndexOf(_key);
		// Unknown keys give the default passed to init.
		return idx < 0 ? m_default : m_values[idx];
	}

	public void set_data(string _key, string _value)
	{
		int idx = m_keys.IndexOf(_key);
		if (idx < 0)
		{
			m_keys.Add(_key);
			m_values.Add(_value);
		}
		else
			m_values[idx] = _value;
	}

	public string get_key_string()
	{
		return string.Join(SEP.ToString(), m_keys);
	}

	public string get_string()
	{
		return string.Join(SEP.ToString(), m_values);
	}

	public int get_count()
	{
		return m_keys.Count;
	}

	public void clear()
	{
		m_keys.Clear();
		m_values.Clear();
	}

	public string get_key_by_index(int _index)
	{
		return m_keys[_index];
	}

	public string get_value_by_index(int _index)
	{
		return m_values[_index];
	}
}
