using System.Collections.Generic;

// A skill function's parameters by name (ap, ap_max, aap, radius ...), one string per level.
public struct _FuncParam
{
	public Dictionary<string, string[]> param;
}
