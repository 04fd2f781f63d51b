// A stage's gate on the chapter map (SceneLobby.m_mapInfos): area root, gate position and, for a
// chapter's first stage, the camera position.
public struct _MapSelectInfo
{
	public int id;
	public int areaID;
	public float x;
	public float y;
	public float cx;
	public float cy;
	public float cz;
}
