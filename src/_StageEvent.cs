// A monster reaching point idx_event_point of path id_src_path sends strEventMonId down
// id_dest_path (1-based path ids).
public struct _StageEvent
{
	public int id_src_path;
	public int idx_event_point;
	public string strEventMonId;
	public int id_dest_path;
}
