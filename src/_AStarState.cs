/// <summary>
/// Search state of an AStarNode; Pool (the default) is not yet reached in this search.
/// </summary>
public enum _AStarState
{
	Pool,
	Open,
	Close,
}
