/*
 * Tests the lobby's infinity popup and its chapter modes. Each test first seeds a fresh data
 * folder through a disposed GameDomain run that writes records into the coupon table. It then
 * either plays a PlayerRun script and reads its printed output, or keeps a GameDomain loaded. In
 * the loaded case it mixes player commands with dynamic calls on Globals, DataManager, SceneLobby
 * and the battle logic. GameDomain.saved then loads the same folder anew, so its checks see only
 * what was written to disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	/// <summary>The infinity and chapter modes from the lobby's popup into a battle, then the milestone and mode rules.</summary>
	[Collection("in-process")]
	public class InfinityTests : IDisposable
	{
		/// <summary>
		/// A per-instance folder keeps each test's saved data apart. Dispose removes it and ignores
		/// an IOException, such as a folder that was never created.
		/// </summary>
		readonly string m_dir = Path.Combine(Path.GetTempPath(), "game-infinity-" + Guid.NewGuid().ToString("N"));
		public void Dispose() { try { Directory.Delete(m_dir, true); } catch (IOException) { } }

		/// <summary>
		/// DLG is the dialog path that show commands print. INF is the same path with a trailing
		/// slash, used as the prefix for its children.
		/// </summary>
		const string DLG = "CanvasPopup/popupInfinity/objMainDlg", INF = DLG + "/";
		/// <summary>
		/// A row number is appended to this prefix: rewardItem6 is the seventh row, since the count
		/// starts at 0.
		/// </summary>
		const string ROWS = INF + "objCommon/rewardList/content/rewardItem";
		/// <summary>
		/// These are the lobby commands plus a press of the infinity button and a one-second wait
		/// for the popup. Both popup and the PlayerRun test use them.
		/// </summary>
		static readonly string[] LOBBY = PlayerRun.lobby("click Canvas/RightBottom/btnInfinity", "wait 1");

		/// <summary>A data folder past the title's first run, with these records in the coupon table.</summary>
		static void prepare(string dir, params string[] coupon)
		{
			GameDomain.prepare(dir, true, (game, globals, data) =>
			{
				// The arguments are read as key/value pairs, so they must come in even counts. For
				// example, ("infinity_wave", "6", "infinity_score", "20") stores two records.
				for (int i = 0; i < coupon.Length; i += 2) data.m_userData.m_coupon[coupon[i]] = coupon[i + 1];
				// Saving before the domain is disposed lets the next load over the folder read
				// these records.
				data.save_etc_data4();
			});
		}

		/// <summary>The game in this process with the lobby's infinity popup open.</summary>
		GameDomain popup(params string[] coupon)
		{
			prepare(m_dir, coupon);
			// prepare has already disposed its domain, so this one starts with clean statics, as a
			// new run would.
			return GameDomain.started(m_dir, LOBBY);
		}

		/// <summary>
		/// Clicks a mode tab and lets half a second of game time pass so the dialog can refresh.
		/// Returns the dialog's printed subtree.
		/// </summary>
		static string mode(GameDomain game, string name)
		{
			game.command("click " + INF + "modes/" + name);
			game.run(0.5f);
			return game.command("show " + DLG);
		}

		/// <summary>Each milestone row: '-' not reached, 'o' to claim, 'x' claimed.</summary>
		static string rows(string shown)
		{
			// Splitting on the row names leaves the text before the first row as element 0, hence
			// Skip(1). The last chunk runs to the end of the output. For example, rows printed
			// with a get button, with a get button and a check mark, and with neither give "ox-".
			return string.Concat(Regex.Split(shown, @"rewardItem\d+ ").Skip(1).Select(r => !r.Contains("Button_Get") ? '-' : r.Contains("Raw_Check") ? 'x' : 'o'));
		}

		[Fact]
		public void the_popup_shows_records_switches_modes_saves_picks_and_plays_a_mode()
		{
			using (var player = new PlayerRun())
			{
				prepare(player.m_dataDir, "infinity_wave", "6", "infinity_score", "20");
				// Splitting at each newline followed by '[' separates the printed blocks. s[1] is
				// the infinity show, s[2] runs from the chapter1 show through the hero pick and
				// play, and s[3] is the battle's site button.
				string[] s = player.run(LOBBY.Concat(new[] { "show " + DLG, "click " + INF + "modes/chapter1", "wait 0.5", "show " + DLG,
					"click " + INF + "objCommon/heroSlot1", "wait 0.5", "click CanvasPopup/popupInfinity/changeHero/selectHeroSlot1",
					"click CanvasPopup/popupInfinity/changeHero/srHero/tgHeroList/2", "click CanvasPopup/popupInfinity/changeHero/btnClose",
					"click " + INF + "modes/infinity", "wait 0.5", "click " + INF + "objCommon/btnPlay", "wait 8", "show scene/scroll/sceneRoot/CanvasLevel_infinity(Clone)/btnSites/btnSite1" })
					.ToArray()).Split("\n[");
				// Best reports both records, while Record reports only the wave.
				Assert.Contains("txtInfo0 <TextMeshProUGUI \"Best: wave 6, score 20\">", s[1]);
				Assert.Contains("txtRecord <TextMeshProUGUI \"Record: wave 6\">", s[1]);
				Assert.Contains("txtTitle <TextMeshProUGUI \"Chapter 1\">", s[2]);
				Assert.Contains("imgMiniMap1 <RawImage texture=Battle_BG_chapter1>", s[2]);
				// The scene changes caused by play are printed after the chapter1 show, so they
				// land in s[2].
				Assert.Matches("scene: loading\\s+scene: play", s[2]);
				Assert.Contains("btnSite1 <Image", s[3]);
				// The hero picked in slot 1 stays saved after switching back to infinity and
				// playing.
				GameDomain.saved(player.m_dataDir, (globals, data) => Assert.Equal(2, (int)globals.secondHeroIndex));
			}
		}

		[Fact]
		public void a_milestone_opens_below_the_record_a_chapters_last_at_it_and_pays_once_stored()
		{
			// Seeds these records: infinity wave 50, chapter1 wave 30 (a chapter's final wave) and
			// chapter2 wave 29.
			using (GameDomain game = popup("infinity_wave", "50", "chapter1_wave", "30", "chapter2_wave", "29"))
			{
				dynamic globals = game.instance("Globals");
				// At infinity wave 50, ten rows are open to claim and the eleventh is not reached.
				Assert.Equal("oooooooooo-", rows(game.command("show " + DLG)));
				Assert.Equal("ooooooo", rows(mode(game, "chapter1")));
				int gems = (int)globals.curGems;
				// The click and the direct on_btn_get_reward call both target the same seventh
				// row. A rise of exactly 1000 gems shows the reward was paid once.
				game.command("click " + ROWS + "6/Button_Get");
				dynamic popup = game.instance("SceneLobby").m_popupInfinity;
				popup.on_btn_get_reward(popup.m_rewardList.m_scrollContent.GetChild(6));
				Assert.Equal(gems + 1000, (int)globals.curGems);
				Assert.Equal("oooooox", rows(game.command("show " + DLG)));
				// Chapter2 at wave 29 leaves its last row unreached, so that row needs the final
				// wave 30.
				Assert.Equal("oooooo-", rows(mode(game, "chapter2")));
			}
			GameDomain.saved(m_dir, (globals, data) =>
			{
				// The claim is stored under the row's wave key, and the unclaimed row 25 gets no
				// key.
				Assert.Equal("30", (string)data.m_userData.m_coupon["chapter1_reward_30"]);
				Assert.False((bool)data.m_userData.m_coupon.ContainsKey("chapter1_reward_25"));
			});
		}

		[Fact]
		public void a_closed_chapter_hides_the_mode_and_opening_the_new_chapter_clears_both_badges_for_good()
		{
			using (GameDomain game = popup())
			{
				// With no records seeded, the new-chapter badge shows both on the lobby button and
				// inside the popup.
				Assert.Contains("newChapterMark", game.command("show Canvas/RightBottom/btnInfinity"));
				Assert.Contains("newChapter <RawImage>", game.command("show " + DLG));
				// A closed chapter's tab prints no common panel at all.
				Assert.DoesNotContain("objCommon", mode(game, "chapter5"));
				string shown = mode(game, "chapter4");
				Assert.Contains("txtTitle <TextMeshProUGUI \"Chapter 4\">", shown);
				Assert.DoesNotContain("newChapter", shown);
				Assert.DoesNotContain("newChapterMark", game.command("show Canvas/RightBottom/btnInfinity"));
				// The stored preference reads 4 once chapter4 is opened, which keeps both badges
				// off on later runs. The 0 argument is only the default for a missing key.
				Assert.Equal(4, (int)game.type("UnityEngine.PlayerPrefs").GetMethod("GetInt").Invoke(null, new object[] { "new_chapter", 0 }));
			}
		}

		[Fact]
		public void a_chapter_is_won_after_its_thirty_waves_infinity_never_ends_and_a_loss_keeps_the_best_wave_and_score()
		{
			using (GameDomain game = popup("infinity_wave", "12", "infinity_score", "5"))
			{
				dynamic data = game.instance("DataManager");
				// Picks a mode, presses play and runs 8 seconds through loading into the battle.
				// Returns the battle logic singleton.
				dynamic battle(string name)
				{
					mode(game, name);
					game.command("click " + INF + "objCommon/btnPlay");
					game.run(8f);
					return game.instance("KgGameLogic");
				}
				dynamic logic = battle("infinity");
				Assert.Equal(50, (int)logic.m_waveCount);
				// Wave 60 is past the 50 counted waves, yet no win popup appears, because infinity
				// has no end.
				logic.m_idCurWave = 60;
				logic.gameObject.SendMessage("check_game_end");
				game.run(2f);
				Assert.DoesNotContain("popupWin", game.command("show CanvasPopup"));
				// A loss at wave 8 with 30 kills keeps the best wave of 12, since 12 is above 8.
				// The score of 30 beats the stored 5 and replaces it.
				logic.m_idCurWave = 8;
				logic.m_killedLife = 30;
				logic.record_wave();
				Assert.Equal("12", (string)data.m_userData.m_coupon["infinity_wave"]);
				Assert.Equal("30", (string)data.m_userData.m_coupon["infinity_score"]);
				// The test returns to the lobby and reopens the popup before starting the chapter
				// battle.
				game.instance("LoadScene").on_lobby_scene();
				game.run(6f);
				game.command("click Canvas/RightBottom/btnInfinity");
				game.run(1f);
				logic = battle("chapter1");
				Assert.Equal(30, (int)logic.m_waveCount);
				// Reaching wave 30 of a 30-wave chapter shows the win popup and records wave 30.
				logic.m_idCurWave = 30;
				logic.gameObject.SendMessage("check_game_end");
				game.run(2f);
				Assert.Contains("popupWin <PopupWin>", game.command("show CanvasPopup"));
				Assert.Equal("30", (string)data.m_userData.m_coupon["chapter1_wave"]);
			}
		}
	}
}
