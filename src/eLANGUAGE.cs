using UnityEngine;

// Languages as Globals.selectedLanguage stores them (SystemLanguage values).
public enum eLANGUAGE
{
	ko = (int)SystemLanguage.Korean,
}
