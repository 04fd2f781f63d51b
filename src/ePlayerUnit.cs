// The shop's package cards by card index (the card's name and its "Package" row). The values follow
// the item table: a card whose unit PopupShop.refresh_hero_list checks sits on the row granting it.
public enum ePlayerUnit
{
	Hero_6 = 0,
	Hero_7 = 1,
	Hero_8 = 2,
	Mercenary_10 = 3,
	Hero_9 = 4,
	Hero_11 = 5,
	Mercenary_13 = 6,
	Mercenary_11 = 7,
	Hero_10 = 8,
	Mercenary_8 = 9,
	Mercenary_9 = 10,
	Mercenary_12 = 11,
}
