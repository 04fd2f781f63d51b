// A milestone reward of the endless and chapter modes: count of item id of type, for reaching wave.
public struct _InfinityReward
{
	public int wave;
	public int id;
	public string type;
	public int count;
}
