// The battle items the shop grants by name, by their "InGame" item id.
public enum InGameShopItem
{
	Bomb = 7,
}
