/*
 * An id and count pair; UserData.m_listClearedStage holds a list of them.
 */
using System;

[Serializable]
public struct _DataIC
{
	public int id;
	public int cnt;

	public _DataIC(int _id, int _cnt)
	{
		id = _id;
		cnt = _cnt;
	}
}
