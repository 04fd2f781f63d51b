/*
 * Drives the game through PlayerRun scripts of waits, shows, clicks and key presses, then checks
 * the printed output for the title scene's popups, opened URLs and the scene each path leads to.
 * Several tests call run twice on one PlayerRun, so the first run's saved state and cached
 * downloads decide what the later run shows. Setting GAME_SERVER to "none" cuts the game off from
 * the servers. The last test points it at a TestServer with hand-made answers instead.
 */
using Xunit;

namespace Game.Tests
{
	/// <summary>The title scene from the program's start, with the terms, GDPR and more-games popups.</summary>
	public class TitleTests
	{
		[Fact]
		public void a_first_korean_run_asks_for_the_terms_then_opens_the_battle()
		{
			using (var player = new PlayerRun())
			{
				// The terms popup is expected on this first Korean run, so the accept click comes
				// before the title's touch button.
				player.m_env["GAME_LANGUAGE"] = "Korean";
				string output = player.run("wait 1", "show CanvasPopup", "click CanvasPopup/popupAcceptTerms/btnAccept", "wait 1",
					"show Canvas", "click Canvas/SceneStartVelrovo/touch", "wait 1");
				Assert.Contains("popupAcceptTerms <PopupAcceptTerms>", output);
				Assert.Contains("txtVersion <Text \"Ver 1.0.0\">", output);
				Assert.Contains("touch <Image fillAmount=1> <Button interactable=True>", output);
				Assert.Contains("scene: play", output);
			}
		}

		[Fact]
		public void a_later_run_shows_more_games_then_opens_the_lobby()
		{
			using (var player = new PlayerRun())
			{
				// This first run only gets past the title, so that the next run counts as a later
				// one.
				player.run("wait 1", "click Canvas/SceneStartVelrovo/touch", "wait 1");
				// The waits of just over a second let the cross-promotion popup open before it is
				// closed. The more-games popup follows, and its first app button and start button
				// are clicked.
				string output = player.run("wait 1.1", "click CanvasPopup/popupCrossPromotion/root/btnClose", "wait 1", "show CanvasPopup/popupMoreGame", "click CanvasPopup/popupMoreGame/root/btnApp0",
					"click CanvasPopup/popupMoreGame/root/btnStart", "wait 1", "click Canvas/SceneStartVelrovo/touch", "wait 1");
				Assert.Contains("rawAppIcon2 <RawImage texture=", output);
				Assert.Contains("open url: market://details?id=com.example.game", output);
				Assert.Contains("scene: lobbyVelrovo", output);
				// The cross-promotion list's images are cached in the data folder.
				Assert.True(System.IO.File.Exists(System.IO.Path.Combine(player.m_dataDir, "game1_row.png")));
			}
		}

		[Fact]
		public void a_later_run_shows_the_cross_promotion_cached_by_the_first_whose_button_opens_the_store_and_escape_closes_it()
		{
			using (var player = new PlayerRun())
			{
				player.run("wait 1", "click Canvas/SceneStartVelrovo/touch", "wait 1");
				// With the servers stopped, only the first run's cached list and images can show it.
				player.m_env["GAME_SERVER"] = "none";
				string output = player.run("wait 1.1", "show CanvasPopup/popupCrossPromotion", "click CanvasPopup/popupCrossPromotion/root/btnGo");
				Assert.Contains("rawCrossPromotion <RawImage texture=", output);
				Assert.Contains("open url: market://details?id=com.example.game", output);
				// A further run opens the same cached popup, and Escape is expected to close it
				// and leave the title's touch button showing.
				output = player.run("wait 1.1", "show CanvasPopup/popupCrossPromotion", "key Escape", "wait 0.5", "show");
				Assert.Contains("rawCrossPromotion <RawImage texture=", output);
				// The output is cut to what follows the last "[start]" marker, which the final
				// show prints. This keeps out the earlier listing that still held
				// popupCrossPromotion.
				output = output.Substring(output.LastIndexOf("[start]"));
				Assert.DoesNotContain("popupCrossPromotion", output);
				Assert.Contains("touch <Image", output);
			}
		}

		[Fact]
		public void an_eu_run_shows_the_gdpr_notice_whose_no_closes_and_yes_quits()
		{
			using (var player = new PlayerRun())
			{
				// A country code inside the EU brings up the GDPR notice before the title can be
				// used.
				player.m_env["GAME_COUNTRY"] = "DE";
				string output = player.run("wait 1", "show CanvasPopup/popupGDPR1", "click CanvasPopup/popupGDPR1/btnLearnMore",
					"click CanvasPopup/popupGDPR1/btnNo", "wait 1", "show Canvas");
				Assert.Contains("btnYes <Button interactable=True>", output);
				Assert.Contains("open url: http://gdprinfo.example", output);
				Assert.Contains("touch <Image", output);
				// After Yes quits, the trailing show prints no "[start]" listing, which the last
				// assertion relies on.
				output = player.run("wait 1", "click CanvasPopup/popupGDPR1/btnYes", "show");
				Assert.Contains("application quit", output);
				Assert.DoesNotContain("[start]", output);
			}
		}

		[Fact]
		public void with_the_servers_stopped_a_later_run_skips_more_games()
		{
			using (var player = new PlayerRun())
			{
				// This is set before the first run too, so neither run can fetch the more-games
				// list and nothing is cached for the second.
				player.m_env["GAME_SERVER"] = "none";
				player.run("wait 1", "click Canvas/SceneStartVelrovo/touch", "wait 1");
				string output = player.run("wait 1.5", "show Canvas");
				Assert.Contains("touch <Image", output);
				Assert.DoesNotContain("rawAppIcon", output);
			}
		}

		[Fact]
		public void a_cross_promotion_image_that_fails_leaves_the_others_shown_and_too_few_games_for_the_slots_skip_more_games()
		{
			// Loads the bundled more-games list and trims its PACKAGE array to two entries. That
			// is too few for the popup's slots, so more games is expected to be skipped.
			var more = System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Servers", "data", "cdn", "new_morelist", "hard", "morelist.json")));
			var apps = more["PACKAGE"].AsArray();
			while (apps.Count > 2) apps.RemoveAt(2);
			// The server answers the list path with this text and morelist.json with the trimmed
			// list. Any .png path gets the blank image unless it contains "gone", which gets a
			// 404.
			string list = "{\"notilistcnt\":2,\"notilist\":[{\"url\":\"http://cdn.example/cross/shown_row\",\"id\":\"com.example.shown\"},{\"url\":\"http://cdn.example/cross/gone_row\",\"id\":\"com.example.gone\"}]}";
			using (var server = new TestServer(path => path == "/ExtNotify/ExtNotify.aspx" ? TestServer.utf8(list) : path.EndsWith("morelist.json") ? TestServer.utf8(more.ToJsonString())
				: path.EndsWith(".png") && !path.Contains("gone") ? TestServer.BLANK_PNG : null))
			using (var player = new PlayerRun())
			{
				GameDomain.prepare(player.m_dataDir, true, null);
				// Points the game's server setting at this TestServer's loopback URL.
				player.m_env["GAME_SERVER"] = server.m_url;
				string output = player.run("wait 1.1", "show CanvasPopup/popupCrossPromotion", "click CanvasPopup/popupCrossPromotion/root/btnGo", "wait 1.5", "show CanvasPopup",
					"click Canvas/SceneStartVelrovo/touch", "wait 1");
				Assert.Contains("rawCrossPromotion <RawImage texture=", output);
				Assert.Contains("open url: market://details?id=com.example.shown", output);
				// No app icons appear, because two games can't fill the more-games slots. The
				// touch then goes straight to the lobby.
				Assert.DoesNotContain("rawAppIcon", output);
				Assert.Contains("scene: lobbyVelrovo", output);
			}
		}
	}
}
