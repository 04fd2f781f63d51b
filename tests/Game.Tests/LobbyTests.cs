/*
 * Tests the lobby and its popups in two ways. PlayerRun tests play a command script, assert on the
 * printed output, and often reload the data folder with GameDomain.saved. GameDomain tests keep
 * the game loaded in this process and mix player commands with dynamic calls on Globals,
 * DataManager and SceneLobby. Every test first seeds its folder through prepare, a disposed run
 * past the title. An optional callback there sets gold, stars, units or stored records before the
 * run ends. The shared collection keeps these domains from running side by side.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	/// <summary>The lobby from the program's start, then the rules its screens rest on.</summary>
	[Collection("in-process")]
	public class LobbyTests : IDisposable
	{
		/// <summary>
		/// This folder is used by the GameDomain tests, while the PlayerRun tests use the runner's
		/// m_dataDir.
		/// </summary>
		readonly string m_dir = Path.Combine(Path.GetTempPath(), "game-lobby-" + Guid.NewGuid().ToString("N"));
		public void Dispose() { try { Directory.Delete(m_dir, true); } catch (IOException) { } }

		const string MENU = "Canvas/LeftBottom/Image_MenuAndroid/";
		/// <summary>
		/// Prefix of the map-select popup that a gate opens.
		/// </summary>
		const string MAP = "CanvasPopup/popupMapSelect/";

		/// <summary>A data folder whose title run is behind it (the next touch opens the lobby), set up in-process.</summary>
		static void prepare(string dir, Action<GameDomain, dynamic, dynamic> set = null) { GameDomain.prepare(dir, true, set); }

		/// <summary>
		/// save_star takes no level, so m_level selects one level at a time. For example,
		/// clear_stages(globals, 3, 3, 1) gives levels 1 and 2 three stars each and level 3 one
		/// star.
		/// </summary>
		internal static void clear_stages(dynamic globals, params int[] stars)
		{
			for (int i = 0; i < stars.Length; i++)
			{
				globals.m_level = i + 1;
				globals.save_star(stars[i]);
			}
		}

		/// <summary>The game in this process, in the lobby, over a data folder prepared by an earlier run.</summary>
		GameDomain lobby_game(Action<GameDomain, dynamic, dynamic> set = null)
		{
			// The seeding domain is disposed before this one starts. The returned domain has run
			// the lobby commands and stays loaded until the caller disposes it.
			prepare(m_dir, set);
			return GameDomain.started(m_dir, PlayerRun.lobby());
		}

		static void own(GameDomain game, dynamic data, int id, string type)
		{
			// UnitUserData is a game type, so it is built by reflection. The save lets the next
			// load see the new unit.
			data.m_userData.add_unit((dynamic)Activator.CreateInstance(game.type("UnitUserData"), id, type, 1));
			data.save_etc();
		}

		static string shown(GameDomain game, string path, string pattern)
		{
			// Returns the first capture group of the pattern, or an empty string when the printed
			// subtree does not match.
			return Regex.Match(game.command("show " + path), pattern).Groups[1].Value;
		}

		[Fact]
		public void the_lobby_shows_labels_and_a_badge_the_rating_prompt_pays_the_first_grants_are_saved_and_back_ends_in_quit()
		{
			using (var player = new PlayerRun())
			{
				// Seeds 1500 gold and star counts of 3, 3, 3, 3 and 1 on levels 1 to 5, which the
				// gold and trophy asserts below read back.
				prepare(player.m_dataDir, (game, globals, data) => { globals.curGold = 1500; clear_stages(globals, 3, 3, 3, 3, 1); });
				// The rating OK pays gems, and the option menu is opened. The first Escape closes
				// the option menu, the second brings up the quit question, and the quit OK is
				// pressed.
				string output = player.run(PlayerRun.lobby("show Canvas", "click CanvasPopup/popupStarRating/btnOk", "wait 1",
					"show Canvas/Top/txtCurGem", "click " + MENU + "menuOption", "key Escape", "wait 0.2", "key Escape", "wait 0.2",
					"show CanvasPopup", "click CanvasPopup/popupQuit/btnOk"));
				Assert.Contains("txtCurGold <TextMeshProUGUI \"1,500\">", output);
				Assert.Contains("txtCurTrophy <Text \"4/5\">", output);
				Assert.Matches(@"menuShop [^\n]*\n\s*Raw_New", output);
				// After the rating OK, gems read 100.
				Assert.Contains("txtCurGem <TextMeshProUGUI \"100\">", output);
				Assert.DoesNotContain("popupOption", output);
				Assert.Contains("msg <Text \"Quit the game?\">", output);
				Assert.Contains("application quit", output);
				// The first lobby's grants: hero 2 at level 0 and a piece of hon 13 (its exp, 1 from the new install).
				GameDomain.saved(player.m_dataDir, (globals, data) =>
				{
					Assert.Equal(0, (int)data.get_unit_user_data(2, "Hero", false).gLv);
					Assert.Equal(2, (int)data.get_unit_user_data(13, "Hon", false).gExp);
				});
			}
		}

		[Fact]
		public void a_newer_version_in_the_store_asks_to_update_and_ok_opens_the_store_page()
		{
			using (var player = new PlayerRun())
			{
				prepare(player.m_dataDir);
				// A store version above the installed one makes the lobby ask to update.
				player.m_env["GAME_STORE_VERSION"] = "1.0.1";
				string output = player.run(PlayerRun.lobby("show CanvasPopup/popupOkCancel", "click CanvasPopup/popupOkCancel/objPopupOkCancel/btnOk", "wait 0.5"));
				Assert.Contains("txtMsg <Text \"A new version is in the store. Update now?\">", output);
				Assert.Contains("open url: market://details?id=com.velrovo.hdking", output);
			}
		}

		[Fact]
		public void a_gate_opens_the_stage_whose_pickers_save_and_play_goes_through_loading()
		{
			using (var player = new PlayerRun())
			{
				// One three-star clear on level 1 enables mode1 but leaves mode2 disabled.
				prepare(player.m_dataDir, (game, globals, data) => clear_stages(globals, 3));
				// The script opens reward item 2's info, puts hero 2 in slot 1, and presses play
				// to go through loading.
				string output = player.run(PlayerRun.lobby("click Canvas/canvasMap/area0/gate0", "wait 1", "click " + MAP + "objMainDlg/dropItemList/content/rewardItem2/imgBG",
					"show " + MAP + "objMainDlg", "click " + MAP + "objMainDlg/heroSlot1", "wait 0.5", "click " + MAP + "changeHero/selectHeroSlot1",
					"click " + MAP + "changeHero/srHero/tgHeroList/2", "click " + MAP + "changeHero/btnClose", "show " + MAP + "objMainDlg/heroSlot1",
					"click " + MAP + "objMainDlg/btnPlay", "wait 3"));
				Assert.Contains("txtTitle <TextMeshProUGUI \"1. Village Road\">", output);
				Assert.Contains("txtStory <TextMeshProUGUI \"Monsters are coming down the village road.\">", output);
				Assert.Contains("star2", output);
				Assert.Matches(@"mode1 [^\n]*interactable=True", output);
				Assert.Matches(@"mode2 [^\n]*interactable=False", output);
				Assert.Matches(@"imgItem [^\n]*sprite=icon_gold>\n\s*Price\n\s*Text <Text ""100"">", output);
				Assert.Contains("txtRandomRewardInfo <TextMeshProUGUI \"Food\\nFood\\nSoul stone\\n\">", output);
				Assert.Contains("Raw_Icon <RawImage texture=Icon_Hero_2>", output);
				Assert.Contains("scene: loading", output);
				Assert.Contains("scene: play", output);
			}
		}

		[Fact]
		public void the_free_chest_pays_after_a_video_and_the_trophy_chest_opens_for_five_trophies()
		{
			using (var player = new PlayerRun())
			{
				// Five three-star clears supply the five trophies the trophy chest needs.
				prepare(player.m_dataDir, (game, globals, data) => clear_stages(globals, 3, 3, 3, 3, 3));
				string output = player.run(PlayerRun.lobby("show Canvas/RightBottom/btnFreeChest", "click Canvas/RightBottom/btnFreeChest", "wait 1",
					"show Canvas/RightBottom/btnFreeChest", "show CanvasPopup/popupItemInfo", "click CanvasPopup/popupItemInfo/root/btnClose",
					"click Canvas/Top/btnTrophy", "wait 1", "show CanvasPopup/popupOpenChest", "show Canvas/Top"));
				Assert.Contains("txtFreeChestReward <Text \"x 25\">", output);
				Assert.Contains("description <Text \"You received:\\nJade x25\">", output);
				// One second after the claim the timer reads 09:59, which traces back to a
				// ten-minute cooldown.
				Assert.Contains("txtFreeChestTime <TextMeshProUGUI \"09:59\">", output);
				Assert.Contains("txtCurGem <TextMeshProUGUI \"25\">", output);
				Assert.Matches(@"itemCards0 <ItemCard>\n[^\n]*\n\s*txtCount <Text ""x\d+"">", output);
				// Opening the chest spends all five trophies and disables its button.
				Assert.Contains("txtCurTrophy <Text \"0/5\">", output);
				Assert.Matches(@"btnTrophy [^\n]*interactable=False", output);
			}
		}

		[Fact]
		public void a_free_chest_already_earned_pays_at_once_and_frees_the_lobby()
		{
			// A stored FreeChest value of "1" counts as already earned. The click therefore pays
			// 25 gems at once, and the lobby's cover is left inactive.
			using (GameDomain game = lobby_game((g, globals, data) => { data.m_userData.m_seure["FreeChest"] = "1"; data.save(false); }))
			{
				game.command("click Canvas/RightBottom/btnFreeChest");
				Assert.Equal(25, (int)game.instance("Globals").curGems);
				Assert.False((bool)game.instance("SceneLobby").m_cover.activeSelf);
			}
		}

		[Fact]
		public void a_time_server_answer_that_is_no_date_counts_the_days_from_the_device_clock()
		{
			// The handler answers gettime.php with text that is not a date and returns null for
			// any other path.
			using (var server = new TestServer(path => path == "/gettime.php" ? TestServer.utf8("busy") : null))
			using (var player = new PlayerRun())
			{
				prepare(player.m_dataDir);
				player.m_env["GAME_SERVER"] = server.m_url;
				player.run(PlayerRun.lobby("wait 2"));
				// The stored daily_time is today's UTC date in yyyyMMdd form.
				GameDomain.saved(player.m_dataDir, (globals, data) => Assert.Equal(DateTime.UtcNow.ToString("yyyyMMdd"), (string)data.m_userData.m_seure["daily_time"]));
			}
		}

		[Fact]
		public void a_second_free_chest_within_the_cooldown_is_refused()
		{
			using (var player = new PlayerRun())
			{
				prepare(player.m_dataDir);
				// Forty seconds falls inside the cooldown, so the second click is refused and gems
				// stay at 25.
				string output = player.run(PlayerRun.lobby("click Canvas/RightBottom/btnFreeChest", "wait 1", "click CanvasPopup/popupItemInfo/root/btnClose",
					"wait 40", "click Canvas/RightBottom/btnFreeChest", "wait 1", "show Canvas/Top/txtCurGem"));
				Assert.Contains("not interactable: Canvas/RightBottom/btnFreeChest", output);
				Assert.Contains("txtCurGem <TextMeshProUGUI \"25\">", output);
			}
		}

		[Fact]
		public void the_language_popup_switches_every_label_and_keeps_the_choice()
		{
			using (var player = new PlayerRun())
			{
				prepare(player.m_dataDir);
				// Korean is picked, and a bare show prints the whole scene. Two Escapes close both
				// popups before the option menu is reopened.
				string output = player.run(PlayerRun.lobby("click " + MENU + "menuOption", "click CanvasPopup/popupOption/btnLanguage", "wait 0.1",
					"click CanvasPopup/popupLanguage/langs/toggleKorean", "show", "key Escape", "key Escape", "click " + MENU + "menuOption", "show CanvasPopup/popupOption"));
				Assert.Contains("label <Text \"상점\">", output);
				Assert.Contains("TMP_Title <TextMeshProUGUI \"무한 모드\">", output);
				Assert.Contains("title <Text \"언어\">", output);
				Assert.Matches(@"btnQuit [^\n]*\n\s*label <Text ""종료"">", output);
				// A second run over the same folder still shows the Korean label, so the language
				// choice was saved.
				output = player.run(PlayerRun.lobby("show " + MENU + "menuShop"));
				Assert.Contains("label <Text \"상점\">", output);
			}
		}

		[Fact]
		public void play_games_signs_in_once()
		{
			using (var player = new PlayerRun())
			{
				prepare(player.m_dataDir);
				// GAME_SIGNED_IN lets the sign-in succeed, and GAME_LOG turns on the log line that
				// the test counts.
				player.m_env["GAME_SIGNED_IN"] = "1";
				player.m_env["GAME_LOG"] = "1";
				string output = player.run(PlayerRun.lobby("click " + MENU + "menuOption", "click CanvasPopup/popupOption/btnSignIn", "click CanvasPopup/popupOption/btnSignIn"));
				// Signed in once: a second press finds the account signed in.
				Assert.Single(Regex.Matches(output, "pgs logined~"));
				Assert.DoesNotContain("error:", output);
			}
		}

		[Fact]
		public void a_listed_coupon_pays_and_is_stored_an_unknown_or_short_one_does_not()
		{
			const string COUPON = "CanvasPopup/popupCoupon/root/";
			using (var player = new PlayerRun())
			{
				prepare(player.m_dataDir);
				// SAMPLE is too short and gets the 16-character message. SAMPLECOUPON0001 is
				// listed and pays 100 gems. UNLISTEDCOUPON00 has the right length but is refused.
				string output = player.run(PlayerRun.lobby("click " + MENU + "menuOption", "click CanvasPopup/popupOption/btnCoupon", "wait 0.1",
					"type " + COUPON + "text SAMPLE", "click " + COUPON + "btnOk", "wait 0.5", "show CanvasPopup/popupOkCancel",
					// A double tap closes the message once; the coupon popup stays.
					"click CanvasPopup/popupOkCancel/objPopupOk/btnOk", "click CanvasPopup/popupOkCancel/objPopupOk/btnOk", "wait 0.5",
					"type " + COUPON + "text SAMPLECOUPON0001", "click " + COUPON + "btnOk", "wait 1", "show CanvasPopup/popupItemInfo", "show Canvas/Top/txtCurGem",
					"click CanvasPopup/popupItemInfo/root/btnClose", "wait 0.5",
					"type " + COUPON + "text UNLISTEDCOUPON00", "click " + COUPON + "btnOk", "wait 1", "show CanvasPopup/popupOkCancel", "show Canvas/Top/txtCurGem"));
				Assert.Contains("txtMsg <Text \"Please enter the 16-character coupon code.\">", output);
				Assert.Contains("description <Text \"You received:\\nJade x100\">", output);
				Assert.Contains("txtMsg <Text \"This coupon code is not valid or has already been used.\">", output);
				// The gem count reads 100 both after the valid code and after the unlisted one, so
				// the unlisted code paid nothing.
				Assert.Equal(2, Regex.Matches(output, "txtCurGem <TextMeshProUGUI \"100\">").Count);
				// The accepted code is stored under Coupon_A.
				GameDomain.saved(player.m_dataDir, (globals, data) => Assert.Equal("SAMPLECOUPON0001", (string)data.m_userData.m_coupon["Coupon_A"]));
			}
		}

		[Fact]
		public void stars_choose_the_highest_difficulty_and_gate_the_mode_buttons()
		{
			using (GameDomain game = lobby_game())
			{
				dynamic globals = game.instance("Globals");
				dynamic popup = game.instance("SceneLobby").m_popupMapSelect;
				// Sets level 1's stars and reopens the popup. Returns the checked difficulty digit
				// followed by the interactable modes, for example "1 mode0,mode1" at three stars.
				// Aggregate throws if no mode is interactable.
				string mode(int star)
				{
					globals.m_level = 1;
					globals.save_star(star);
					popup.on_btn_show(1, true);
					game.run(1);
					string modes = game.command("show " + MAP + "objMainDlg/modes");
					return shown(game, MAP + "objMainDlg/modeCheck", @"\n\s*(\d) <RawImage>") + " " +
						Regex.Matches(modes, @"(mode\d) [^\n]*interactable=True").Select(m => m.Groups[1].Value).Aggregate((a, b) => a + "," + b);
				}
				Assert.Equal("0 mode0", mode(0));
				Assert.Equal("1 mode0,mode1", mode(3));
				// A mode the stars have not earned is refused, and a stored difficulty above them falls to Story.
				popup.on_btn_difficulty(popup.m_modeCheck[1]);
				// With three stars the mode2 click is refused, so the check stays on 1 from the
				// mode1 click.
				popup.on_btn_difficulty(popup.m_modeCheck[2]);
				Assert.Equal("1", shown(game, MAP + "objMainDlg/modeCheck", @"\n\s*(\d) <RawImage>"));
				// A stored difficulty of 2 with only three stars reopens checked at 0.
				globals.m_eDifficulty = (dynamic)Enum.ToObject(game.type("Globals+DIFFICULTY"), 2);
				popup.on_btn_show(1, false);
				game.run(1);
				Assert.Equal("0", shown(game, MAP + "objMainDlg/modeCheck", @"\n\s*(\d) <RawImage>"));
				// At four stars, Hard (2) is chosen and mode2 is enabled.
				Assert.Equal("2 mode0,mode1,mode2", mode(4));
				// Hell is chosen at 5 stars; its button stays hidden without the stage's hell level file.
				Assert.Equal("3 mode0,mode1,mode2", mode(5));
			}
		}

		[Fact]
		public void pickers_refuse_locked_or_unowned_units_and_save_the_rest()
		{
			// Hon 2 and mercenary 3 are owned before the run.
			using (GameDomain game = lobby_game((g, globals, data) => { own(g, data, 2, "Hon"); own(g, data, 3, "Mercenary"); }))
			{
				// The script puts hero 2 in slot 1, moves to slot 0 and tries heroes 1, 2 and 3.
				// It then tries mercenaries 2, 3 and 2, and finally picks hon items in slot 0.
				foreach (string c in new[] { "click Canvas/canvasMap/area0/gate0", "wait 1", "click " + MAP + "objMainDlg/heroSlot1", "wait 0.5",
					"click " + MAP + "changeHero/selectHeroSlot1", "click " + MAP + "changeHero/srHero/tgHeroList/2",
					"click " + MAP + "changeHero/selectHeroSlot0", "click " + MAP + "changeHero/srHero/tgHeroList/1",
					"click " + MAP + "changeHero/srHero/tgHeroList/2", "click " + MAP + "changeHero/srHero/tgHeroList/3",
					"click " + MAP + "objMainDlg/mercenarySlot", "wait 0.5", "click " + MAP + "changeMercenary/srMercenary/tgMercenaryList/2",
					"click " + MAP + "changeMercenary/srMercenary/tgMercenaryList/3", "click " + MAP + "changeMercenary/srMercenary/tgMercenaryList/2",
					"click " + MAP + "objMainDlg/honSlot", "wait 0.5", "click " + MAP + "changeHon/selectHonSlot0",
					"click " + MAP + "changeHon/honList/content/honItem2/Image_Card", "click " + MAP + "changeHon/honList/content/honItem1/Image_Card" })
					game.command(c);
				// Hero 2's toggle still reads on at the end of the script.
				Assert.Equal("True", shown(game, MAP + "changeHero/srHero/tgHeroList/2", @"isOn=(\w+)"));
			}
			GameDomain.saved(m_dir, (globals, data) =>
			{
				// Hero 2 moved to the first slot and left the second empty; locked hero 3 and unowned mercenary 2 were refused.
				Assert.Equal(2, (int)globals.firstHeroIndex);
				Assert.Equal(0, (int)globals.secondHeroIndex);
				Assert.Equal(3, (int)globals.firstMercenaryIndex);
				// Hon 3 is not owned, so the slot kept hon 13 until owned hon 2 was picked.
				Assert.Equal(2, (int)globals.get_hon_index(0));
			});
		}

		[Fact]
		public void the_trophy_chest_rolls_from_the_row_its_open_count_reaches()
		{
			using (GameDomain game = lobby_game())
			{
				dynamic globals = game.instance("Globals");
				// Each case gives the open count, the gold range and the gem range. At 0 opens the
				// roll pays 500 to 1000 gold, at 3 opens 20 to 50 gems, and at 6 opens 50 to 100
				// gems.
				foreach (var (opened, gold, gems) in new[] { (0, (500, 1000), (0, 0)), (3, (0, 0), (20, 50)), (6, (0, 0), (50, 100)) })
				{
					// Five trophies are stored and the open count is forced before each open, so
					// the count alone picks the row.
					globals.curTrophy = 5;
					globals.curTrophyOpenCount = opened;
					int gold0 = (int)globals.curGold, gems0 = (int)globals.curGems;
					game.instance("SceneLobby").on_btn_trophy_chest();
					game.run(0.5f);
					Assert.InRange((int)globals.curGold - gold0, gold.Item1, gold.Item2);
					Assert.InRange((int)globals.curGems - gems0, gems.Item1, gems.Item2);
					// Each open spends all trophies and adds one to the open count.
					Assert.Equal(0, (int)globals.curTrophy);
					Assert.Equal(opened + 1, (int)globals.curTrophyOpenCount);
				}
			}
		}

		[Fact]
		public void the_daily_and_first_seven_checks_count_days_from_the_stored_start()
		{
			using (GameDomain game = lobby_game())
			{
				dynamic globals = game.instance("Globals");
				dynamic data = game.instance("DataManager");
				// Returns today's UTC date shifted by d days, in the yyyyMMdd form the stored
				// values use.
				string day(int d) { return DateTime.UtcNow.AddDays(d).ToString("yyyyMMdd"); }
				(int, int) check(string dailyTime, string[] claimed, int first7Time, int first7)
				{
					// The open calls run before the stored values change. The counts read
					// afterwards therefore come from update_ui and the 12 seconds run over the
					// values set below.
					globals.on_open_daily();
					globals.on_open_first7();
					data.m_userData.m_seure["daily_time"] = dailyTime;
					for (int i = 0; i < claimed.Length; i++) data.m_userData.m_seure["daily_reward_" + i] = claimed[i];
					data.m_baseData.first7Time = first7Time;
					data.m_baseData.first7 = first7;
					game.instance("SceneLobby").update_ui();
					game.run(12);
					return ((int)globals.newCountDaily, (int)globals.newCountFirst7);
				}
				// Daily started two days back with one claim, and first7 started yesterday with 2
				// taken, so both views count one new reward.
				Assert.Equal((1, 1), check(day(-2), new[] { "1", "0", "0" }, int.Parse(day(-1)), 2));
				Assert.Equal((0, 0), check(day(-1), new[] { "1", "1", "0" }, int.Parse(day(0)), 2));
				Assert.Equal((0, 0), check(day(3), new[] { "0", "0", "0" }, int.Parse(day(-1)), 7));
			}
		}

		[Fact]
		public void a_menu_asked_for_by_another_scene_opens_once_and_the_upgrade_menu_shows_the_levels()
		{
			// An upgrade for Meteor is seeded at level 2. The game starts with no commands so that
			// m_showMenu can be set before the lobby loads.
			prepare(m_dir, (g, globals, data) => { data.add_upgrade_user_data(1, "Meteor", 2); data.save_etc(); });
			using (GameDomain game = GameDomain.started(m_dir))
			{
				// A nonzero m_showMenu makes the lobby open a menu on arrival. Reading 0
				// afterwards shows the request was used once.
				game.instance("Globals").m_showMenu = 2;
				foreach (string c in PlayerRun.lobby()) game.command(c);
				Assert.Equal(0, (int)game.instance("Globals").m_showMenu);
				string upgrade = game.command("show CanvasPopup/popupUpgrade/Meteor");
				// The first skill row's slider reads the seeded level 2, while the base row, which
				// was not seeded, reads 0.
				Assert.Matches(@"upgradeSkills0 <MenuUpgradeSkill>\n(\s+[^\n]*\n){2}\s*sliderLevel [^\n]*value=2>", upgrade);
				Assert.Matches(@"upgradeBase <MenuUpgradeSkill>\n(\s+[^\n]*\n){3}\s*sliderLevel [^\n]*value=0>", upgrade);
			}
		}
	}
}
