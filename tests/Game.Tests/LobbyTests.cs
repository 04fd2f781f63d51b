using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	/// <summary>Jobs 6, 7, 8, 9, 14 and 15: the lobby from the program's start, then the rules its screens rest on.</summary>
	[Collection("in-process")]
	public class LobbyTests
	{
		const string MENU = "Canvas/LeftBottom/Image_MenuAndroid/";
		const string MAP = "CanvasPopup/popupMapSelect/";

		/// <summary>A data folder whose title run is behind it (the next touch opens the lobby), set up in-process.</summary>
		static void prepare(string dir, Action<GameDomain, dynamic, dynamic> set = null)
		{
			using (var game = new GameDomain(dir))
			{
				dynamic data = game.instance("DataManager");
				game.run(0.1f);
				dynamic globals = game.instance("Globals");
				globals.firstRun = false;
				set?.Invoke(game, globals, data);
			}
		}

		static void clear_stages(dynamic globals, params int[] stars)
		{
			for (int i = 0; i < stars.Length; i++)
			{
				globals.m_level = i + 1;
				globals.save_star(stars[i]);
			}
		}

		/// <summary>The title's touch, then the commands in the lobby.</summary>
		static string[] lobby(params string[] commands)
		{
			return new[] { "wait 1", "click CanvasPopup/popupMoreGame/root/btnStart", "wait 1", "click Canvas/SceneStartVelrovo/touch", "wait 2" }.Concat(commands).ToArray();
		}

		static void to_lobby(GameDomain game)
		{
			game.start();
			foreach (string c in lobby()) game.command(c);
		}

		[Fact]
		public void the_lobby_shows_labels_badges_and_the_rating_prompt_grants_and_back_ends_in_quit()
		{
			using (var player = new PlayerRun())
			{
				prepare(player.m_dataDir, (game, globals, data) => { globals.curGold = 1500; clear_stages(globals, 3, 3, 3, 3, 1); });
				string output = player.run(lobby("show Canvas", "show CanvasPopup/popupStarRating", "click CanvasPopup/popupStarRating/btnOk", "wait 1",
					"show Canvas/Top", "click " + MENU + "menuOption", "key Escape", "wait 0.2", "show CanvasPopup", "key Escape", "wait 0.2",
					"show CanvasPopup/popupQuit", "click CanvasPopup/popupQuit/btnOk"));
				Assert.Contains("txtCurGold <TextMeshProUGUI \"1,500\">", output);
				Assert.Contains("txtCurStar <TextMeshProUGUI \"13\">", output);
				Assert.Contains("txtCurTrophy <Text \"4/5\">", output);
				Assert.Contains("Image_MenuAndroid", output);
				Assert.DoesNotContain("Image_MenuIOS", output);
				Assert.Matches(@"menuQuest [^\n]*\n\s*Raw_New", output);
				Assert.Matches(@"menuShop [^\n]*\n\s*Raw_New", output);
				Assert.Contains("msg <Text \"Enjoying the game?", output);
				Assert.Contains("open url: market://details?id=", output);
				Assert.Contains("txtCurGem <TextMeshProUGUI \"100\">", output);
				Assert.DoesNotContain("popupOption", output);
				Assert.Contains("msg <Text \"Quit the game?\">", output);
				Assert.Contains("application quit", output);
			}
		}

		[Fact]
		public void a_gate_opens_the_stage_whose_pickers_save_and_play_goes_through_loading()
		{
			using (var player = new PlayerRun())
			{
				prepare(player.m_dataDir, (game, globals, data) => clear_stages(globals, 3));
				string output = player.run(lobby("click Canvas/canvasMap/area0/gate0", "wait 1", "click " + MAP + "objMainDlg/dropItemList/content/rewardItem2/imgBG",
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
				prepare(player.m_dataDir, (game, globals, data) => clear_stages(globals, 3, 3, 3, 3, 3));
				string output = player.run(lobby("show Canvas/RightBottom/btnFreeChest", "click Canvas/RightBottom/btnFreeChest", "wait 1",
					"show Canvas/RightBottom/btnFreeChest", "show CanvasPopup/popupItemInfo", "click CanvasPopup/popupItemInfo/root/btnClose",
					"click Canvas/Top/btnTrophy", "wait 1", "show CanvasPopup/popupOpenChest", "show Canvas/Top"));
				Assert.Contains("txtFreeChestReward <Text \"x 25\">", output);
				Assert.Contains("description <Text \"You received:\\nJade x25\">", output);
				Assert.Contains("txtFreeChestTime <TextMeshProUGUI \"09:59\">", output);
				Assert.Contains("txtCurGem <TextMeshProUGUI \"25\">", output);
				Assert.Matches(@"itemCards0 <ItemCard>\n[^\n]*\n\s*txtCount <Text ""x\d+"">", output);
				Assert.Contains("txtCurTrophy <Text \"0/5\">", output);
				Assert.Matches(@"btnTrophy [^\n]*interactable=False", output);
			}
		}

		[Fact]
		public void the_language_popup_switches_every_label_and_keeps_the_choice()
		{
			using (var player = new PlayerRun())
			{
				prepare(player.m_dataDir);
				string output = player.run(lobby("click " + MENU + "menuOption", "click CanvasPopup/popupOption/btnLanguage", "wait 0.1",
					"click CanvasPopup/popupLanguage/langs/toggleKorean", "show", "key Escape", "key Escape", "click " + MENU + "menuOption", "show CanvasPopup/popupOption"));
				Assert.Contains("label <Text \"상점\">", output);
				Assert.Contains("TMP_Title <TextMeshProUGUI \"무한 모드\">", output);
				Assert.Contains("title <Text \"언어\">", output);
				Assert.Matches(@"btnQuit [^\n]*\n\s*label <Text ""종료"">", output);
				output = player.run(lobby("show " + MENU + "menuShop"));
				Assert.Contains("label <Text \"상점\">", output);
			}
		}

		[Fact]
		public void play_games_signs_in_and_shows_the_leaderboard_and_achievements()
		{
			using (var player = new PlayerRun())
			{
				prepare(player.m_dataDir);
				player.m_env["GAME_SIGNED_IN"] = "1";
				player.m_env["GAME_LOG"] = "1";
				string output = player.run(lobby("click " + MENU + "menuOption", "click CanvasPopup/popupOption/btnSignIn",
					"click CanvasPopup/popupOption/btnLeaderboard", "click CanvasPopup/popupOption/btnAchievement"));
				Assert.Contains("pgs logined~", output);
				Assert.Contains("Play Games leaderboards:", output);
				Assert.Contains("Play Games achievements:", output);
			}
		}

		[Fact]
		public void a_listed_coupon_pays_once_and_is_stored_an_unknown_or_short_one_does_not()
		{
			const string COUPON = "CanvasPopup/popupCoupon/root/";
			using (var player = new PlayerRun())
			{
				prepare(player.m_dataDir);
				string output = player.run(lobby("click " + MENU + "menuOption", "click CanvasPopup/popupOption/btnCoupon", "wait 0.1",
					"type " + COUPON + "text SAMPLE", "click " + COUPON + "btnOk", "wait 0.5", "show CanvasPopup/popupOkCancel",
					"click CanvasPopup/popupOkCancel/objPopupOk/btnOk", "wait 0.5",
					"type " + COUPON + "text SAMPLECOUPON0001", "click " + COUPON + "btnOk", "wait 1", "show CanvasPopup/popupItemInfo", "show Canvas/Top/txtCurGem",
					"click CanvasPopup/popupItemInfo/root/btnClose", "wait 0.5",
					"type " + COUPON + "text SAMPLECOUPON0001", "click " + COUPON + "btnOk", "wait 1", "show CanvasPopup/popupOkCancel", "show Canvas/Top/txtCurGem"));
				Assert.Contains("txtMsg <Text \"Please enter the 16-character coupon code.\">", output);
				Assert.Contains("description <Text \"You received:\\nJade x100\">", output);
				Assert.Contains("txtMsg <Text \"This coupon code is not valid or has already been used.\">", output);
				Assert.Equal(2, Regex.Matches(output, "txtCurGem <TextMeshProUGUI \"100\">").Count);
				using (var game = new GameDomain(player.m_dataDir))
				{
					game.instance("DataManager");
					game.run(0.1f);
					Assert.Equal("SAMPLECOUPON0001", (string)game.instance("DataManager").m_userData.m_coupon["Coupon_A"]);
				}
			}
		}
	}
}
