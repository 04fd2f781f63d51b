/*
 * Tests the battle in two ways. BattleTests give PlayerRun a script of commands, each one prefixed
 * with INTO_BATTLE through play. They then split the printed output with screens at every
 * "\n[play]" marker, so s[0] is the text before the first marker and the asserts read s[1], s[2]
 * and onward in the order of the script's show commands. BattleRuleTests load the game in this
 * process with GameDomain and replay the same INTO_BATTLE commands. They then reach the game's
 * objects through dynamic and reflection to set fields, spawn monsters and run game time forward,
 * each test in its own temporary data folder that Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	/// <summary>The battle: a stage from setup to win or lose, through the player from the title's first run (stage 10 from the lobby).</summary>
	public class BattleTests
	{
		/// <summary>
		/// A site number is appended to these paths, so SITES + 3 taps btnSite3 on stage 1's map;
		/// the _10 and _11 forms do the same on those stages' maps.
		/// </summary>
		const string SITES = "click scene/scroll/sceneRoot/CanvasLevel_1(Clone)/btnSites/btnSite";
		const string SITES_10 = "click scene/scroll/sceneRoot/CanvasLevel_10(Clone)/btnSites/btnSite";
		const string SITES_11 = "click scene/scroll/sceneRoot/CanvasLevel_11(Clone)/btnSites/btnSite";
		const string BUILD = "click CanvasPopup/popupSite_build/imgBG/btnBuild";
		internal const string START = "click Canvas/boundary/Button_FollowStart(Clone)";
		const string SPEED = "click Canvas/Menu_Root/dlgTop/btnSpeed";
		/// <summary>
		/// Played ahead of every PlayerRun script and by into_battle, so each test starts from the
		/// same point in stage 1's battle.
		/// </summary>
		static readonly string[] INTO_BATTLE = { "wait 1", "click Canvas/SceneStartVelrovo/touch", "wait 7", "key Escape", "wait 1" };

		/// <summary>
		/// play() with no arguments gives INTO_BATTLE alone, which is what into_battle replays.
		/// </summary>
		internal static string[] play(params string[] commands) { return INTO_BATTLE.Concat(commands).ToArray(); }
		internal static string[] screens(string output) { return output.Split("\n[play]"); }
		// A tap beside the closed popup (btnPopupX) frees the sites again.
		static string[] build(int site, string kind = "AT", string sites = SITES) { return new[] { sites + site, BUILD + kind, BUILD + kind, "click CanvasPopup/btnPopupX" }; }
		/// <summary>
		/// Each call is a START tap and 5 seconds of waiting, so call_waves(2) gives START, wait 5,
		/// START, wait 5.
		/// </summary>
		static string[] call_waves(int times) { return Enumerable.Repeat(new[] { START, "wait 5" }, times).SelectMany(x => x).ToArray(); }

		[Fact]
		public void waves_start_by_button_or_countdown_leaks_cost_lives_speed_cycles_and_pause_resumes_restarts_and_quits()
		{
			using (var player = new PlayerRun())
			{
				// SPEED is tapped three times with a show after each, then twice more, so s[2] to
				// s[4] read X2, X3 and X1 and the battle then runs at X3. The pause popup is s[5],
				// and s[6] and s[7] are the top bar five seconds apart while paused.
				string[] s = screens(player.run(play("show Canvas", SPEED, "show Canvas/Menu_Root/dlgTop/btnSpeed", SPEED, "show Canvas/Menu_Root/dlgTop/btnSpeed",
					SPEED, "show Canvas/Menu_Root/dlgTop/btnSpeed", SPEED, SPEED, START, "wait 2", "click Canvas/Menu_Root/dlgTop/btnPause", "wait 1", "show CanvasPopup", "show Canvas/Menu_Root/dlgTop",
					"wait 5", "show Canvas/Menu_Root/dlgTop", "click CanvasPopup/popupPause/btnResume", "wait 40", "show", "click Canvas/Menu_Root/dlgTop/btnPause",
					"click CanvasPopup/popupPause/btnRestart", "wait 8", "key Escape", "wait 1", "click CanvasPopup/popupPause/btnQuit", "wait 3")));
				// Before any wave the bar reads 0 of 6 waves and 20 lives.
				Assert.Contains("waveCount <Text \"0/6\">", s[1]);
				Assert.Contains("Text_Value <Text \"20\">", s[1]);
				Assert.Contains("Button_FollowStart(Clone) <Image fillAmount=1> <Button interactable=True>", s[1]);
				Assert.Contains("X2", s[2]);
				Assert.Contains("X3", s[3]);
				Assert.Contains("X1", s[4]);
				Assert.Contains("popupPause <PopupPause>", s[5]);
				Assert.Contains("waveCount <Text \"1/6\">", s[6]);
				// Nothing on the bar changes across 5 seconds of pause.
				Assert.Equal(s[6], s[7]);
				// s[8] runs from the show after resuming to the end of the output, so it also
				// holds the restart's and the quit's scene loads, which the last regex matches in
				// that order.
				Assert.DoesNotContain("popupPause", s[8]);
				Assert.DoesNotContain("waveCount <Text \"1/6\">", s[8]);
				Assert.DoesNotContain("Text_Value <Text \"20\">", s[8]);
				Assert.Contains("mon1 <MonProc>", s[8]);
				Assert.Matches("scene: loading\\s+scene: play[\\s\\S]*scene: loading\\s+scene: lobbyVelrovo", s[8]);
			}
		}

		[Fact]
		public void on_stage_11_a_previewed_tower_builds_upgrades_to_grade_4_fires_and_sells_and_a_locked_site_opens_for_gold()
		{
			using (var player = new PlayerRun())
			{
				// Stages are marked cleared through clear_stages with ten 3s before the player
				// starts; the script then enters stage 11 from the lobby through area2/gate0.
				GameDomain.prepare(player.m_dataDir, true, (game, globals, data) => LobbyTests.clear_stages(globals, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3));
				const string TOWER = "click scene/scroll/sceneRoot/touch/", MENU = "show CanvasPopup/popupSite_upgrade", UPGRADE = "click CanvasPopup/popupSite_upgrade/btnUpgrade";
				// The first BUILD tap previews the tower (s[2]) and the second builds it. The
				// script clicks AT_1, then AT_2, AT_3 and AT_4 on the one tower built, so each
				// upgrade is expected to rename it by its grade.
				var c = new List<string> { "click Canvas/canvasMap/area2/gate0", "wait 1", "click CanvasPopup/popupMapSelect/objMainDlg/btnPlay", "wait 8", "show CanvasPopup/popupOkCancel",
					"click CanvasPopup/popupOkCancel/popupOk/btnOk", "wait 1", SITES_11 + 3, BUILD + "AT", "show", BUILD + "AT", "wait 1", "show Canvas/Menu_Root/dlgTop/Gold",
					TOWER + "AT_1/ui/btnTower", MENU, UPGRADE, "wait 1", TOWER + "AT_2/ui/btnTower", MENU, UPGRADE, "wait 1", SPEED, SPEED, START, "wait 1", "key Escape" };
				// Waves called early pay the gold for grade 4 while monsters are still on the road.
				c.AddRange(call_waves(5));
				c.AddRange(new[] { TOWER + "AT_3/ui/btnTower", MENU, UPGRADE });
				// Five shows 0.3 seconds apart become s[7] to s[11]; at least one of them must
				// catch a grade 4 arrow in flight.
				c.AddRange(Enumerable.Repeat(new[] { "wait 0.3", "show scene/scroll/sceneRoot/battle" }, 5).SelectMany(x => x));
				// After the sale, site 5's repair popup gives its price in s[13], and the last
				// show checks the site's sprite and that no AT_4 remains.
				c.AddRange(new[] { TOWER + "AT_4/ui/btnTower", MENU, "click CanvasPopup/popupSite_upgrade/btnSell", "wait 1",
					SITES_11 + 5, "show CanvasPopup/popupSite_repair", "click CanvasPopup/popupSite_repair/btnRepair", "wait 1", "show scene/scroll/sceneRoot" });
				string[] s = screens(player.run(PlayerRun.lobby(c.ToArray())));
				Assert.Contains("txtMsg <Text \"Grade 4 towers are now open.\">", s[1]);
				Assert.Contains("textArcherInfo <TextMeshProUGUI \"Archer: damage 4, every 0.8 s\">", s[2]);
				Assert.Matches("AT_1 <ArcherTower>\\s+skeletonUnit <SkeletonAnimation>\\s+imgArea", s[2]);
				Assert.Contains("textGold <Text \"320\">", s[3]);
				// s[4] and s[5] are the upgrade prices at grades 1 and 2; s[6] is the upgrade to
				// grade 4, open once the early waves have paid enough gold.
				Assert.Contains("txtPrice <Text \"110\">", s[4]);
				Assert.Contains("txtPrice <Text \"160\">", s[5]);
				Assert.Matches("btnUpgrade <Image fillAmount=1> <Button interactable=True>\\s+txtPrice <Text \"220\">", s[6]);
				Assert.Contains(s.Skip(7).Take(5), screen => screen.Contains("blt_arrow_4 <BltArrow>"));
				// The last grade offers no upgrade; it sells for its own price.
				Assert.DoesNotContain("btnUpgrade", s[12]);
				Assert.Contains("txtPrice <Text \"390\">", s[12]);
				Assert.Contains("txtPrice <Text \"150\">", s[13]);
				Assert.Contains("Img_Site <SpriteRenderer sprite=Site_On>", s[14]);
				Assert.DoesNotContain("AT_4 <ArcherTower>", s[14]);
			}
		}

		[Fact]
		public void a_barracks_rally_point_takes_a_touch_by_the_road_within_its_reach_and_its_soldiers_go_there()
		{
			using (var player = new PlayerRun())
			{
				// where prints the unit as "war1 at x y", and the regex below reads two such lines
				// in order.
				const string SOLDIER = "where scene/scroll/sceneRoot/battle/war1";
				string output = player.run(play(build(3, "BT").Concat(new[] { "wait 3", "click scene/scroll/sceneRoot/touch/BT_1/ui/btnTower",
					"show CanvasPopup/popupSite_upgrade", "click CanvasPopup/popupSite_upgrade/btnRallyPoint", "touch 740 270", "wait 2", SOLDIER, "touch 392 380", "wait 3", SOLDIER }).ToArray()));
				// The road at 100 -90 is out of reach: the soldiers stay by the tower; at -248 20 it is near: they go there.
				Assert.Matches("war1 at -2\\d\\d [6-9]\\d\\s+\\S*war1 at -2[2-7]\\d [1-5]\\d", output);
				// Stage 1 allows grade 1 only: the menu offers no upgrade.
				Assert.DoesNotContain("btnUpgrade", output);
			}
		}

		[Fact]
		public void beating_every_wave_wins_stars_and_a_reward_box_then_next_opens_stage_2()
		{
			using (var player = new PlayerRun())
			{
				// Two SPEED taps leave the game at X3, as the first test's screens show.
				var c = new List<string> { SPEED, SPEED };
				c.AddRange(build(3).Concat(build(5)).Concat(build(2)));
				c.Add(START);
				// Towers go up on sites 3, 5 and 2 before the first wave, then one more on 6, 7, 1
				// and 8 every 15 seconds.
				foreach (int site in new[] { 6, 7, 1, 8 }) c.AddRange(new[] { "wait 15" }.Concat(build(site)));
				// The win popup is s[1] and the box's reward is s[2]; after Next, s[3] shows stage
				// 2's bar with 8 waves and the 20 gems from the reward.
				c.AddRange(new[] { "wait 50", "show CanvasPopup", "click CanvasPopup/popupWin/body/btnBox", "wait 5", "show CanvasPopup", "click CanvasPopup/popupWin/btnNext", "wait 8", "show Canvas" });
				string[] s = screens(player.run(play(c.ToArray())));
				Assert.Matches("popupWin <PopupWin>\\s+body\\s+star0 <Image fillAmount=1>\\s+star1", s[1]);
				Assert.Matches("itemCard0 <ItemCard>\\s+rawIcon <RawImage texture=icon_gem>\\s+txtCount <Text \"x20\">", s[2]);
				Assert.Contains("btnNext <Image fillAmount=1> <Button interactable=True>", s[2]);
				Assert.Contains("waveCount <Text \"0/8\">", s[3]);
				Assert.Contains("curGems <TextMeshProUGUI \"20\">", s[3]);
			}
		}

		[Fact]
		public void the_first_clear_of_stage_10_brings_the_new_mercenary_before_the_win_and_saves_it()
		{
			using (var player = new PlayerRun())
			{
				// Nine stages are marked cleared, and gate4 of area0 opens stage 10 from the
				// lobby.
				GameDomain.prepare(player.m_dataDir, true, (game, globals, data) => LobbyTests.clear_stages(globals, 3, 3, 3, 3, 3, 3, 3, 3, 3));
				var c = new List<string> { "click Canvas/canvasMap/area0/gate4", "wait 1", "click CanvasPopup/popupMapSelect/objMainDlg/btnPlay", "wait 8", SPEED, SPEED };
				foreach (var b in new[] { (5, "AT"), (6, "AT"), (3, "MT"), (2, "AT") }) c.AddRange(build(b.Item1, b.Item2, SITES_10));
				c.AddRange(new[] { START, "wait 1", "key Escape" });		// the hon tutorial of stage 5 on
				foreach (int site in new[] { 7, 1, 8, 4 }) c.AddRange(new[] { "wait 15" }.Concat(build(site, "AT", SITES_10)));
				// The new-mercenary popup comes first, as s[1], with no win popup yet; the win
				// popup shows only after it is closed, as s[2].
				c.AddRange(new[] { "wait 60", "show CanvasPopup", "click CanvasPopup/popupNewMercenary/btnClose", "wait 1", "show CanvasPopup" });
				string[] s = screens(player.run(PlayerRun.lobby(c.ToArray())));
				Assert.Contains("nameMon <Text \"Spearman\">", s[1]);
				Assert.DoesNotContain("popupWin", s[1]);
				Assert.Contains("popupWin <PopupWin>", s[2]);
				// saved reads the data folder after the run; unit 2 of kind Mercenary must be
				// stored at gLv 1.
				GameDomain.saved(player.m_dataDir, (globals, data) => Assert.Equal(1, (int)data.get_unit_user_data(2, "Mercenary", false).gLv));
			}
		}

		[Fact]
		public void losing_every_life_offers_a_continue_for_jade_restart_and_the_menus()
		{
			using (var player = new PlayerRun())
			{
				var c = new List<string> { SPEED, SPEED };
				// Waves are called with no towers built, so monsters leak until the lives run out.
				// The first continue fails for lack of jade; the ticker's show starts s[2], which
				// also holds the restart's scene load. The second loss leads to the upgrade button
				// and the lobby scene in s[3].
				c.AddRange(call_waves(12));
				c.AddRange(new[] { "wait 20", "show CanvasPopup", "click CanvasPopup/popupLose/btnContinue", "show TickerMessage", "click CanvasPopup/popupLose/btnRestart", "wait 9" });
				c.AddRange(call_waves(12));
				c.AddRange(new[] { "wait 20", "show CanvasPopup", "click CanvasPopup/popupLose/btnUpgrade", "wait 3" });
				string[] s = screens(player.run(play(c.ToArray())));
				Assert.Contains("textContinue <TextMeshProUGUI \"-300\">", s[1]);
				Assert.Contains("\"Not enough jade.\"", s[2]);
				Assert.Matches("scene: loading\\s+scene: play", s[2]);
				Assert.Contains("popupLose <PopupLose>", s[3]);
				Assert.Matches("scene: loading\\s+scene: lobbyVelrovo", s[3]);
			}
		}
	}

	/// <summary>The rules the battle rests on, in the game loaded in this process.</summary>
	[Collection("in-process")]
	public class BattleRuleTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets its own folder name under
		/// the system temp path.
		/// </summary>
		readonly string m_dir = Path.Combine(Path.GetTempPath(), "game-data-" + Guid.NewGuid().ToString("N"));

		static dynamic into_battle(GameDomain game)
		{
			// The game must be started before commands are sent; after INTO_BATTLE the battle
			// logic is looked up by its type name.
			game.start();
			foreach (string c in BattleTests.play()) game.command(c);
			return game.instance("KgGameLogic");
		}

		/// <summary>
		/// Reads MonProc's static s_listMonster by reflection and wraps each entry as dynamic,
		/// building a new list on every call.
		/// </summary>
		static List<dynamic> monsters(GameDomain game) { return ((System.Collections.IEnumerable)game.type("MonProc").GetField("s_listMonster").GetValue(null)).Cast<dynamic>().ToList(); }

		/// <summary>A monster on path 1, placed as if it had walked _wavedTime seconds.</summary>
		internal static dynamic spawn(GameDomain game, dynamic logic, string name, float wavedTime)
		{
			// Path 0's points are copied into an array of the game's own Vector3 type, built with
			// Activator and Array.CreateInstance, each scaled by 1.25 into battle units: a point
			// at (80, -40) becomes (100, -50).
			dynamic path = game.instance("AMap").get_path_points(0);
			Type vt = game.type("UnityEngine.Vector3");
			Array pts = Array.CreateInstance(vt, path.Length);
			for (int i = 0; i < path.Length; i++) pts.SetValue(Activator.CreateInstance(vt, (float)path[i].localPosition.x * 1.25f, (float)path[i].localPosition.y * 1.25f, 0f), i);
			// The monster comes from the game's pool and is parented with worldPositionStays
			// false, so its local values stay as they are under the battle root before start_wave
			// places it on the path.
			dynamic go = game.instance("PrefabPool").pop_unit(name, "avatar", "/Monster/");
			go.transform.SetParent(logic.m_rootBattle, false);
			dynamic mon = go.GetComponent(game.type("MonProc"));
			mon.start_wave(1, (dynamic)pts, path, name, wavedTime, 0f);
			return mon;
		}

		/// <summary>
		/// Sets a public instance field by reflection; a name that is not found makes GetField
		/// return null, and the call throws NullReferenceException.
		/// </summary>
		static void set(object o, string field, object value) { o.GetType().GetField(field).SetValue(o, value); }

		[Fact]
		public void a_blast_is_cut_by_defence_doubled_by_a_critical_a_kill_pays_gold_and_an_exit_costs_the_monsters_lives()
		{
			using (var game = new GameDomain(m_dir))
			{
				dynamic logic = into_battle(game);
				// mon3 starts at 40 hp, as the numbers below show: one blast cut to 10 leaves 30.
				dynamic mon = spawn(game, logic, "mon3", 0f);
				// The hero's blast of ap 13 on the monster's point, ended by the game's finalize_skill.
				object param = Activator.CreateInstance(game.type("_FuncParam")), skill = Activator.CreateInstance(game.type("_AgentSkill"));
				// The containers are made from the field types of the game's own classes so that
				// they match what finalize_skill reads; ap is given as a one-string array.
				var dic = (System.Collections.IDictionary)Activator.CreateInstance(param.GetType().GetField("param").FieldType);
				dic["ap"] = new[] { "13" };
				set(param, "param", dic);
				var funcs = (System.Collections.IDictionary)Activator.CreateInstance(skill.GetType().GetField("funcs").FieldType);
				funcs["blast"] = param;
				set(skill, "funcs", funcs);
				set(skill, "bullet", "blast");
				dynamic blast = ((dynamic)Activator.CreateInstance(game.type("UnityEngine.GameObject"), "blast")).AddComponent(game.type("BltSkill"));
				blast.m_parent = logic.m_curHero.GetComponent(game.type("HeroProc"));
				blast.transform.SetParent(logic.m_rootBattle, false);
				blast.transform.localPosition = mon.transform.localPosition;
				blast.m_skill = (dynamic)skill;
				logic.finalize_skill(blast.gameObject);
				Assert.Equal(30f, (float)mon.m_fHp, 3);		// 13 × 100 / (100 + dp 30) = 10
				set(skill, "isCritical", true);
				blast.m_skill = (dynamic)skill;
				// The critical doubles the cut blast from 10 to 20, so 30 − 20 leaves 10.
				logic.finalize_skill(blast.gameObject);
				Assert.Equal(10f, (float)mon.m_fHp, 3);
				int gold = (int)logic.get_game_gold();
				// A hit of 100 kills; 2 seconds later the monster is gone from the list and the
				// kill has paid 5 gold.
				mon.damage(null, 100f);
				Assert.True((bool)mon.is_dead());
				game.run(2f);
				Assert.DoesNotContain(mon, monsters(game));
				Assert.Equal(gold + 5, (int)logic.get_game_gold());
				// mon10, placed 1000 seconds down the road, is already past the end; its exit
				// takes the lives from 20 to 15.
				spawn(game, logic, "mon10", 1000f);
				game.run(0.5f);
				Assert.Equal(15, (int)logic.m_curGameLife);
			}
		}

		[Theory]
		[InlineData("AT_1")]
		[InlineData("BT_1")]
		[InlineData("CT_1")]
		[InlineData("MT_1")]
		public void each_tower_kind_hurts_the_monsters_passing_in_its_range(string key)
		{
			using (var game = new GameDomain(m_dir))
			{
				dynamic logic = into_battle(game);
				dynamic site = logic.m_mapCanvas.transform.Find("btnSites/btnSite1");
				// The tower goes straight onto site 1 at grade 1 through build_tower, without the
				// popup.
				logic.build_tower(key, site.position, site.GetComponent(game.type("UnityEngine.UI.Button")), 1);
				int gold = (int)logic.get_game_gold();
				logic.start_wave();
				game.run(12f);
				// Hurt a monster still walking, or killed one (a kill pays gold).
				Assert.True(monsters(game).Any(m => (float)m.m_fHp < 40f) || (int)logic.get_game_gold() > gold);
				// The barracks must also have its soldier war1 holding back a monster.
				if (key == "BT_1") Assert.Contains(monsters(game), m => m.m_blocker != null && m.m_blocker.name == "war1");
			}
		}

		[Theory]
		[InlineData(18, 0, 3)]
		[InlineData(10, 0, 2)]
		[InlineData(9, 0, 1)]
		[InlineData(1, 1, 4)]	// Challenge
		public void a_win_gives_stars_by_the_lives_left_and_saves_them(int life, int difficulty, int stars)
		{
			using (var game = new GameDomain(m_dir))
			{
				dynamic logic = into_battle(game);
				// Difficulty is set from the enum's number: 0 for the first three cases, 1 for the
				// challenge case.
				game.instance("Globals").m_eDifficulty = (dynamic)Enum.ToObject(game.type("Globals+DIFFICULTY"), difficulty);
				logic.m_curGameLife = life;
				// Setting the wave counter to the last wave makes check_game_end, called by
				// SendMessage, find the stage won; the 2 seconds let the win popup open.
				logic.m_idCurWave = (int)logic.m_waveCount;
				logic.gameObject.SendMessage("check_game_end");
				game.run(2f);
				// From the cases: 18 lives left give 3 stars, 10 give 2 and 9 give 1, while a
				// challenge win with 1 life gives 4; the count is also saved as stage 1's stars.
				Assert.Equal(stars, (int)logic.m_cntClearStar);
				Assert.Equal(stars, (int)game.instance("Globals").get_clear_state_star(1));
				Assert.Contains("popupWin <PopupWin>", game.command("show CanvasPopup"));
			}
		}

		[Fact]
		public void the_first_clear_pays_the_first_reward_a_later_one_the_default_and_both_the_random_one_all_saved()
		{
			using (var game = new GameDomain(m_dir))
			{
				dynamic logic = into_battle(game);
				dynamic globals = game.instance("Globals");
				int gems = (int)globals.curGems, gold = (int)globals.curGold;
				logic.m_idCurWave = (int)logic.m_waveCount;
				logic.gameObject.SendMessage("check_game_end");
				game.run(2f);
				// The first clear leaves m_defaultRewards null and pays 20 gems and 300 gold, plus
				// whatever Money the random rewards hold.
				Assert.Null(logic.m_defaultRewards);
				Assert.Equal(gems + 20, (int)globals.curGems);
				int random = ((System.Collections.IEnumerable)logic.m_randomRewards).Cast<dynamic>().Where(r => r.type == "Money").Sum(r => (int)r.cnt);
				Assert.Equal(gold + 300 + random, (int)globals.curGold);
				gold = (int)globals.curGold;
				// s_isGameOver is reset so that check_game_end runs a second time; this clear
				// counts as a later one, with m_firstRewards null, and pays 100 gold plus the
				// random Money.
				game.type("KgGameLogic").GetField("s_isGameOver").SetValue(null, false);
				logic.gameObject.SendMessage("check_game_end");
				game.run(2f);
				Assert.Null(logic.m_firstRewards);
				random = ((System.Collections.IEnumerable)logic.m_randomRewards).Cast<dynamic>().Where(r => r.type == "Money").Sum(r => (int)r.cnt);
				Assert.Equal(gold + 100 + random, (int)globals.curGold);
			}
			// Checked after the game is disposed, from the data saved in the same folder.
			GameDomain.saved(m_dir, (globals, data) => Assert.Equal(20, (int)globals.curGems));
		}

		[Fact]
		public void calling_a_wave_early_pays_three_gold_a_second_left_on_its_countdown()
		{
			using (var game = new GameDomain(m_dir))
			{
				dynamic logic = into_battle(game);
				game.command("click Canvas/boundary/Button_FollowStart(Clone)");
				// After the first wave starts, 16 seconds leave the next countdown partly run, so
				// its fill lies between 0.1 and 0.9.
				game.run(16f);
				dynamic prog = logic.m_listStart[0].transform.Find("imgDisabled").GetComponent(game.type("UnityEngine.UI.Image"));
				float rest = (float)prog.fillAmount;
				Assert.InRange(rest, 0.1f, 0.9f);
				int gold = (int)logic.get_game_gold();
				game.command("click Canvas/boundary/Button_FollowStart(Clone)");
				game.run(2f);
				// rest × 20 is taken as the seconds left, each paying 3 gold: a fill of 0.4 gives
				// (int)(0.4 × 3 × 20) = 24. The early call also moves the counter to wave 2.
				Assert.Equal(gold + (int)(rest * 3 * 20), (int)logic.get_game_gold());
				Assert.Equal(2, (int)logic.m_idCurWave);
			}
		}

		[Fact]
		public void a_continue_costs_jade_doubling_each_time_and_brings_the_lives_back()
		{
			using (var game = new GameDomain(m_dir))
			{
				dynamic logic = into_battle(game);
				// 1000 jade covers both continues; a monster spawned past the road's end with one
				// life left loses the game within a second.
				game.instance("Globals").curGems = 1000;
				logic.m_curGameLife = 1;
				spawn(game, logic, "mon1", 1000f);
				game.run(1f);
				Assert.Contains("textContinue <TextMeshProUGUI \"-300\">", game.command("show CanvasPopup"));
				// A monster 150 past the road's end, in battle units: the continue kills it.
				dynamic end = game.instance("AMap").get_path_points(0)[game.instance("AMap").get_path_points(0).Length - 1].localPosition;
				dynamic near = spawn(game, logic, "mon1", 0f);
				near.transform.localPosition = (dynamic)Activator.CreateInstance(game.type("UnityEngine.Vector3"), (float)end.x * 1.25f + 150f, (float)end.y * 1.25f, 0f);
				// The continue takes 300 jade, kills the monster near the road's end, brings the
				// lives back to 20 and unpauses the game.
				game.command("click CanvasPopup/popupLose/btnContinue");
				Assert.True((bool)near.is_dead());
				Assert.Equal(700, (int)game.instance("Globals").curGems);
				Assert.Equal(20, (int)logic.m_curGameLife);
				Assert.False((bool)game.type("KgGameLogic").GetMethod("is_game_paused").Invoke(null, null));
				Assert.DoesNotContain("popupLose", game.command("show CanvasPopup"));
				logic.m_curGameLife = 1;
				spawn(game, logic, "mon1", 1000f);
				game.run(1f);
				// The second continue costs double: 600.
				Assert.Contains("textContinue <TextMeshProUGUI \"-600\">", game.command("show CanvasPopup"));
			}
		}

		[Fact]
		public void a_point_by_a_straight_stretch_of_road_is_on_the_path_only_within_reach()
		{
			using (var game = new GameDomain(m_dir))
			{
				// Stage 6's roads end in a level stretch (y 20 in battle units) up to x 620.
				object map = game.type("UnityEngine.Resources").GetMethod("Load", new[] { typeof(string), typeof(Type) }).Invoke(null, new object[] { "stage/stage6/CanvasLevel_6", game.type("UnityEngine.GameObject") });
				dynamic amap = game.instance("AMap");
				amap.set_map_path(((dynamic)map).transform);
				int group = -1;
				// Starting with group -1, (300, 60) lies 40 above the stretch at y 20 and gives a
				// path index of 0 or more; (300, 300) lies 280 away and gives -1.
				Assert.True((int)amap.get_available_path((dynamic)Activator.CreateInstance(game.type("UnityEngine.Vector3"), 300f, 60f, 0f), ref group) >= 0);
				Assert.Equal(-1, (int)amap.get_available_path((dynamic)Activator.CreateInstance(game.type("UnityEngine.Vector3"), 300f, 300f, 0f), ref group));
			}
		}

		/// <summary>
		/// DirectoryNotFoundException derives from IOException, so a test that never wrote to its
		/// folder still disposes without error.
		/// </summary>
		public void Dispose() { try { Directory.Delete(m_dir, true); } catch (IOException) { } }
	}
}
