// What an Agent stands for in the battle; a trap flies and explodes as a bullet.
public enum E_UNIT_TYPE
{
	NONE,
	BULLET,
}
