/*
 * Groups seven values, each of an obscured type, so none is held unmasked in memory.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class UserSecureData
{
	public ObscuredInt secureKey;
	public ObscuredInt randomS;
	public ObscuredUInt randomM;
	public ObscuredUInt randomK;
	public ObscuredString name;
	public ObscuredString name2;
	public ObscuredInt version;
}
