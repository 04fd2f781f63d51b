// A tower site closed at the start, by 1-based site id. price opens it; 0 keeps it hidden.
public struct _StageClosedSite
{
	public int id;
	public int price;
}
