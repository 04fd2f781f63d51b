/*
 * Drives the lobby's shop, mercenary room and book, and checks the gold, jade, items and units
 * they change. Three tests start the player as a separate process through PlayerRun with a
 * scripted command list. They read its printed output, then reload the saved data folder through
 * GameDomain.saved. The rest load the game into this process with GameDomain.started and read live
 * objects as dynamic values between commands. Each path first writes a data folder with prepare
 * before the game starts from it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	/// <summary>The shop, the mercenary room and the book from the lobby, then the rules they rest on.</summary>
	[Collection("in-process")]
	public class ShopTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each in-process test gets its own folder,
		/// and the GUID keeps folders apart.
		/// </summary>
		readonly string m_dir = Path.Combine(Path.GetTempPath(), "game-shop-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// A delete that fails with an IOException, such as on a file still held open, is ignored
		/// so cleanup does not fail the test.
		/// </summary>
		public void Dispose() { try { Directory.Delete(m_dir, true); } catch (IOException) { } }

		/// <summary>
		/// Object paths in the form the click and show commands take; ROOT and CHEST are built from
		/// SHOP, so moving the store popup means changing only that constant.
		/// </summary>
		const string MENU = "Canvas/LeftBottom/Image_MenuAndroid/";
		const string SHOP = "CanvasPopup/popupStore/";
		const string ROOT = SHOP + "Root/";
		const string CHEST = ROOT + "Scroll_Chest/ScrollContent/";
		const string ROOM = "CanvasPopup/popupMercenaryRoom/";
		const string BOOK = "CanvasPopup/popupBook/";
		/// <summary>
		/// OK closes the popup with one button; ASK_OK confirms the two-button question popup, such
		/// as the offer to go to the gold shop.
		/// </summary>
		const string OK = "CanvasPopup/popupOkCancel/objPopupOk/btnOk";
		const string ASK_OK = "CanvasPopup/popupOkCancel/objPopupOkCancel/btnOk";

		/// <summary>A data folder whose title run is behind it, with gold, gems and what else the test sets.</summary>
		static void prepare(string dir, int gold, int gems, Action<GameDomain, dynamic> set = null)
		{
			// The callback sets gold and gems on the globals object, then hands the game and the
			// data manager to the test's own setup, if one was given.
			GameDomain.prepare(dir, true, (game, globals, data) =>
			{
				globals.curGold = gold;
				globals.curGems = gems;
				set?.Invoke(game, data);
			});
		}

		/// <summary>The game in this process, in the lobby with the shop open.</summary>
		GameDomain shop_game(int gold, int gems, Action<GameDomain, dynamic> set = null)
		{
			// The folder is written before the game starts from it. The lobby commands end by
			// opening the shop and waiting two seconds, so the returned game is ready for chest
			// and tab clicks. The caller disposes it.
			prepare(m_dir, gold, gems, set);
			return GameDomain.started(m_dir, PlayerRun.lobby("click " + MENU + "menuShop", "wait 2"));
		}

		static void own_mercenary(GameDomain game, dynamic data, int id, int level)
		{
			// UnitUserData belongs to the loaded game, so it is found by name and built through
			// reflection with the id, the kind "Mercenary" and the level; save_etc then writes it
			// so the later run sees it owned.
			data.m_userData.add_unit((dynamic)Activator.CreateInstance(game.type("UnitUserData"), id, "Mercenary", 0, level));
			data.save_etc();
		}

		[Fact]
		public void the_shop_sells_chests_for_gold_and_jade_a_free_bomb_for_a_video_shows_chest_info_and_the_unpaid_store_grants_nothing()
		{
			using (var player = new PlayerRun())
			{
				prepare(player.m_dataDir, 1500, 500);
				// The first show reads the silver chest row before any purchase. The gem pack's
				// click at the end meets the unpaid store.
				string output = player.run(PlayerRun.lobby("click " + MENU + "menuShop", "wait 2", "show " + CHEST + "1",
					"click " + CHEST + "1/btnSilverChest", "click CanvasPopup/popupOpenChest/btnClose", "click " + CHEST + "3/btnGhostChest", "click CanvasPopup/popupOpenChest/btnClose",
					"click " + CHEST + "3/btnInfo", "show CanvasPopup/popupChestInfo", "click CanvasPopup/popupChestInfo/root/btnClose",
					"click " + SHOP + "tabs/toggleInGame", "click " + ROOT + "Scroll_InGame/btnFreeBomb", "wait 1", "click " + OK, "wait 0.5", "show " + ROOT + "Scroll_InGame/content/item4",
					"click " + SHOP + "tabs/tglViewGem", "click " + ROOT + "Scroll_Gem/content/gem1/Buy_F/Button_Buy", "show CanvasPopup/popupOkCancel"));
				// Read before the first click, so this is the day's first silver chest price.
				Assert.Contains("TMP_Price <TextMeshProUGUI \"1,000\">", output);
				Assert.Contains("description <Text \"Ghost chest: 50-100 jade and rare food and soul stones.\">", output);
				Assert.Contains("Text_Count <Text \"Owned 1\">", output);
				// The unpaid store's answer to the gem pack; the jade range checked below shows no
				// jade was granted.
				Assert.Contains("txtMsg <Text \"The purchase did not go through. Please try again.\">", output);
				// Runs after the player process has exited, reading back what it saved.
				GameDomain.saved(player.m_dataDir, (globals, data) =>
				{
					// 1500 gold less 1000 and 500 jade less 500, plus the silver chest's 200-500 gold and the ghost chest's 50-100 jade.
					Assert.InRange((int)globals.curGold, 700, 1000);
					Assert.InRange((int)globals.curGems, 50, 100);
					Assert.Equal(1, (int)data.m_userData.find_item(7, "InGame").cnt);
				});
			}
		}

		[Fact]
		public void the_mercenary_room_selects_and_upgrades_with_gold_and_sends_to_the_gold_shop_when_short()
		{
			using (var player = new PlayerRun())
			{
				// Mercenary 2 is owned at level 2, with 3000 gold: enough for one upgrade, not
				// two.
				prepare(player.m_dataDir, 3000, 0, (game, data) => own_mercenary(game, data, 2, 2));
				// The shop opened and closed once before: its menu toggle must open it again.
				string output = player.run(PlayerRun.lobby("click " + MENU + "menuShop", "wait 0.5", "key Escape", "wait 0.5",
					"click " + MENU + "menuHeroRoom", "wait 1", "show " + ROOM + "mercenaryList",
					"click " + ROOM + "mercenaryList/content/mercenary1/Image_Card", "show " + ROOM + "btnUpgrade/txtMercenaryNeedGold", "click " + ROOM + "btnUpgrade", "show " + ROOM.TrimEnd('/'),
					"click " + ROOM + "btnUpgrade", "wait 0.2", "click " + ASK_OK, "wait 0.5", "show " + SHOP + "tabs/tglViewGold"));
				// The first card, mercenary0, lists icon 1 and Lv.1 on the two lines after its
				// card image.
				Assert.Matches(@"mercenary0 [^\n]*\n\s*Image_Card[^\n]*\n\s*rawIcon <RawImage texture=Icon_Mercenary1>\n\s*txtLevel <Text ""Lv.1"">", output);
				Assert.Contains("rawIcon <RawImage texture=Icon_Mercenary4>", output);
				Assert.Contains("mercenaryAvatar <SkeletonGraphic skeleton=D02>", output);
				Assert.Contains("mercenaryName <Text \"Spearman\">", output);
				// The price shown before the upgrade is the gold it takes.
				Assert.Contains("txtMercenaryNeedGold <TextMeshProUGUI \"2,000\">", output);
				// The first upgrade takes level 2 to 3 for the 2000 shown.
				Assert.Contains("mercenaryLevel <Text \"Lv.3\">", output);
				// The second upgrade is refused for want of gold, and the question popup's OK
				// switches the shop to its gold tab.
				Assert.Contains("tglViewGold <Image fillAmount=1> <Toggle isOn=True", output);
				GameDomain.saved(player.m_dataDir, (globals, data) =>
				{
					// Picking the card saved mercenary 2 as the first mercenary.
					Assert.Equal(2, (int)globals.firstMercenaryIndex);
					Assert.Equal(3, (int)data.get_unit_user_data(2, "Mercenary", false).gLv);
					// 3000 less the one 2000 upgrade; the refused second upgrade took nothing.
					Assert.Equal(1000, (int)globals.curGold);
				});
			}
		}

		[Fact]
		public void the_book_lists_monsters_and_towers_and_shows_the_picked_ones_stats_and_model()
		{
			using (var player = new PlayerRun())
			{
				prepare(player.m_dataDir, 0, 0);
				// Picks monster4's card, then the tower tab and tower card 7, waiting 0.2 s before
				// showing the towers.
				string output = player.run(PlayerRun.lobby("click " + MENU + "menuBook", "wait 1", "click " + BOOK + "monsters/monsterList/content/monster4/Image_Card",
					"show " + BOOK + "monsters", "click " + BOOK + "tabs/tglTower", "click " + BOOK + "towers/towerScroll/towerList/card7", "wait 0.2", "show " + BOOK + "towers"));
				Assert.Contains("rawIcon <RawImage texture=Icon_mon40>", output);
				Assert.Contains("spineMonster <SkeletonGraphic skeleton=M05>", output);
				Assert.Contains("monsterName <Text \"Skeleton\">", output);
				Assert.Matches(@"monsterHp <Text ""55"">\n\s*monsterAttack <Text ""2~5"">", output);
				Assert.Matches(@"towerAvatar\n\s*SCT_2\(Clone\)\n\s*skeleton <SkeletonGraphic skeleton=tower>", output);
				Assert.Contains("towerInfo <Text \"Cannon: damage 15, every 3 s, blast radius 65\">", output);
				Assert.Contains("monsterDescription <Text \"Shrugs off magic.\">", output);
				Assert.Contains("towerDescription <Text \"Bigger shells.\">", output);
				// Sixteen tower cards each carry an icon child holding a cloned model whose name
				// matches the pattern.
				Assert.Equal(16, Regex.Matches(output, @"card\d+ <Image[^\n]*\n\s*icon\n\s*S[ABCM]T_\d\(Clone\)").Count);
			}
		}

		[Fact]
		public void silver_chests_cost_1000_2000_then_3000_three_a_day_and_a_new_day_starts_the_count_again()
		{
			// 10000 gold covers all three chests at 1000, 2000 and 3000.
			using (GameDomain game = shop_game(10000, 0))
			{
				dynamic globals = game.instance("Globals");
				dynamic data = game.instance("DataManager");
				foreach (int price in new[] { 1000, 2000, 3000 })
				{
					// The gold change per chest is its payout less its price: for the 2000 chest,
					// -1800 to -1500.
					int gold = (int)globals.curGold;
					game.command("click " + CHEST + "1/btnSilverChest");
					game.command("click CanvasPopup/popupOpenChest/btnClose");
					// The chest pays back 200-500 gold.
					Assert.InRange((int)globals.curGold - gold, 200 - price, 500 - price);
				}
				string row = game.command("show " + CHEST + "1");
				// After the third chest, the row shows the daily limit reached, disables the
				// button and shows the cover.
				Assert.Contains("txtSilverChestLimit <TextMeshProUGUI \"3/3 today\">", row);
				Assert.Contains("btnSilverChest <Image fillAmount=1> <Button interactable=False>", row);
				Assert.Contains("silverChestCover", row);
				int left = (int)globals.curGold;
				// Calling the handler directly gets past the disabled button. It still refuses,
				// taking no gold and leaving the saved count at "3".
				game.instance("PopupShop").on_btn_silver_chest();
				Assert.Equal(left, (int)globals.curGold);
				Assert.Equal("3", (string)data.m_userData.m_seure["silverCount"]);

				// Dating the last silver purchase to yesterday, in yyyyMMdd form, makes the
				// reopened shop count a new day.
				data.m_userData.m_seure["silverTime"] = DateTime.Now.AddDays(-1).ToString("yyyyMMdd");
				game.command("click " + SHOP + "btnClose");
				game.command("click " + MENU + "menuShop");
				game.run(2);
				row = game.command("show " + CHEST + "1");
				Assert.Contains("TMP_Price <TextMeshProUGUI \"1,000\">", row);
				Assert.Contains("txtSilverChestLimit <TextMeshProUGUI \"0/3 today\">", row);
				// The new day resets the saved count and brings the price back to 1000.
				Assert.Equal("0", (string)data.m_userData.m_seure["silverCount"]);
				// Short of gold, the chest sends to the gold shop.
				globals.curGold = 500;
				game.command("click " + CHEST + "1/btnSilverChest");
				game.run(0.2f);
				Assert.Contains("Not enough gold. Go to the gold shop?", game.command("show CanvasPopup/popupOkCancel"));
				game.command("click " + ASK_OK);
				game.run(0.5f);
				Assert.Equal(500, (int)globals.curGold);
				Assert.Contains("tglViewGold <Image fillAmount=1> <Toggle isOn=True", game.command("show " + SHOP + "tabs"));
			}
		}

		[Fact]
		public void gem_prices_are_taken_when_the_gems_are_there_and_refused_with_the_jade_tab_when_not()
		{
			// Jade only, 1000 of it, with no gold.
			using (GameDomain game = shop_game(0, 1000))
			{
				dynamic globals = game.instance("Globals");
				dynamic data = game.instance("DataManager");
				// Switches the tab, clicks the buy button, confirms with OK and gives the purchase
				// half a second to settle.
				void buy(string tab, string button)
				{
					game.command("click " + SHOP + "tabs/" + tab);
					game.command("click " + ROOT + button);
					game.command("click " + OK);
					game.run(0.5f);
				}
				game.command("click " + CHEST + "2/btnGoldChest");
				game.command("click CanvasPopup/popupOpenChest/btnClose");
				// The gold chest takes 300 jade: 1000 to 700.
				Assert.Equal(700, (int)globals.curGems);
				buy("toggleInGame", "Scroll_InGame/content/item0/Buy/Button_Buy");
				Assert.Equal(580, (int)globals.curGems);
				// The first in-game item takes 120 jade and adds five of item 1.
				Assert.Equal(5, (int)data.m_userData.find_item(1, "InGame").cnt);
				int gold = (int)globals.curGold;
				buy("tglViewGold", "Scroll_Gold/content/gold1/Button_Buy");
				Assert.Equal(380, (int)globals.curGems);
				// The gold1 pack turns 200 jade into 5500 gold.
				Assert.Equal(gold + 5500, (int)globals.curGold);
				// Hero 5 asks 900 jade: nothing is taken and the jade tab opens.
				game.command("click " + SHOP + "tabs/togglePackage");
				game.command("click " + ROOT + "Scroll_Package/heroShop/hero2/Button_Buy");
				Assert.Contains("Not enough jade. Go to the jade shop?", game.command("show CanvasPopup/popupOkCancel"));
				game.command("click " + ASK_OK);
				game.run(0.5f);
				Assert.Equal(380, (int)globals.curGems);
				Assert.Null(data.get_unit_user_data(5, "Hero", false));
				Assert.Contains("tglViewGem <Image fillAmount=1> <Toggle isOn=True", game.command("show " + SHOP + "tabs"));
			}
		}

		[Fact]
		public void a_paid_store_grants_the_gem_pack_and_the_package_their_rows_hold()
		{
			using (GameDomain game = shop_game(0, 0))
			{
				// After set_paid is called with true, the purchases below are granted, unlike in
				// the first test.
				game.call("UnityEngine.Purchasing.StandInStore", "set_paid", true);
				dynamic globals = game.instance("Globals");
				dynamic data = game.instance("DataManager");
				game.command("click " + SHOP + "tabs/tglViewGem");
				game.command("click " + ROOT + "Scroll_Gem/content/gem1/Buy_F/Button_Buy");
				// The gem pack grants its 550 jade at the buy click, before the OK.
				Assert.Equal(550, (int)globals.curGems);
				game.command("click " + OK);
				game.run(0.5f);
				game.command("click " + SHOP + "tabs/togglePackage");
				game.command("click " + ROOT + "Scroll_Package/ScrollContent/0/Buy/Button_Buy");
				// The package adds 300 jade (550 to 850), 10000 gold, three of food 15 and hero 3.
				Assert.Equal(850, (int)globals.curGems);
				Assert.Equal(10000, (int)globals.curGold);
				Assert.Equal(3, (int)data.m_userData.find_item(15, "Food").cnt);
				Assert.NotNull(data.get_unit_user_data(3, "Hero", false));
				Assert.Contains("\"Mage package\"\\nPurchase complete.", game.command("show CanvasPopup/popupOkCancel"));
				// The owned hero's package card is no longer for sale.
				Assert.Contains("Button_Buy <Image fillAmount=1> <Button interactable=False>", game.command("show " + ROOT + "Scroll_Package/ScrollContent/0"));
			}
		}

		[Fact]
		public void a_mercenary_upgrade_charges_the_level_price_and_stops_at_level_10()
		{
			// Mercenary 1 at level 9, so one upgrade reaches level 10.
			prepare(m_dir, 10000, 0, (game, data) => own_mercenary(game, data, 1, 9));
			using (GameDomain game = GameDomain.started(m_dir, PlayerRun.lobby("click " + MENU + "menuHeroRoom", "wait 1")))
			{
				dynamic globals = game.instance("Globals");
				game.command("click " + ROOM + "btnUpgrade");
				// Level 9 to 10 costs 4000.
				Assert.Equal(10000 - 4000, (int)globals.curGold);
				game.command("click " + ROOM + "btnUpgrade");
				// At level 10 the button charges nothing.
				Assert.Equal(10000 - 4000, (int)globals.curGold);
				string room = game.command("show " + ROOM.TrimEnd('/'));
				Assert.Contains("mercenaryLevel <Text \"Lv.10\">", room);
				Assert.Contains("txtMercenaryNeedGold <TextMeshProUGUI \"0\">", room);
				Assert.Equal(10, (int)game.instance("DataManager").get_unit_user_data(1, "Mercenary", false).gLv);
			}
		}
	}
}
