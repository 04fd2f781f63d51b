using System.Collections.Generic;

// The fighters by key: hero<N>, mer<N> (mercenaries), war<N> (barrack warriors of grade N) and
// mon<N> (monsters, also their prefab names under avatar/Monster).
public class FighterInfoLoader
{
	private static FighterInfoLoader s_instance;

	Dictionary<string, _Fighter> m_fighters;

	public static FighterInfoLoader instance()
	{
		if (null == s_instance)
			s_instance = new FighterInfoLoader();
		return s_instance;
	}

	// The table is read once; _reload reads it again.
	public void load(bool _reload)
	{
		if (null != m_fighters && !_reload)
			return;
		m_fighters = DataTable.load<Dictionary<string, _Fighter>>("common/Data/fighter");
	}

	public _Fighter get_data(string _key)
	{
		return m_fighters[_key];
	}
}
