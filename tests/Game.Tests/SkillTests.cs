/*
 * Checks heroes, skill slots, hon summons, in-game items and the free chest in stage 1's battle.
 * SkillTests runs the player process with play's command list, cuts its output with screens and
 * checks each piece in order. Its helper own first writes the grants the lobby would have made,
 * using the game's own calls. SkillRuleTests loads the game into this process and starts the same
 * battle. It then moves time forward with run and acts through taps, clicks and direct calls on
 * live objects. Both take the battle commands from BattleTests and monster spawning from
 * BattleRuleTests.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	/// <summary>Heroes, skill slots, hon summons, items and the free chest, through the player from the title's first run (stage 1).</summary>
	public class SkillTests
	{
		const string BOTTOM = "Canvas/Menu_Root/dlgBottom/";
		const string BATTLE = "scene/scroll/sceneRoot/battle";
		const string START = BattleTests.START;
		const string BOOK = "Canvas/inventory/scrollContent/item";
		/// <summary>
		/// play and screens are BattleTests' own, so these runs reach the battle and split output
		/// the same way the battle tests do.
		/// </summary>
		static string[] play(params string[] commands) { return BattleTests.play(commands); }
		static string[] screens(string output) { return BattleTests.screens(output); }

		/// <summary>
		/// What the lobby would have given before this run (the title's first run still ahead), made by the
		/// game's own calls and saved by it.
		/// </summary>
		internal static void own(string dir, Action<GameDomain, dynamic, dynamic> set)
		{
			GameDomain.prepare(dir, false, (game, globals, data) =>
			{
				set(game, globals, data);
				// The grants are saved by the game's own save call inside the callback, so the
				// started game reads them from the folder.
				data.save(false);
			});
		}

		internal static dynamic unit(GameDomain game, int id, string type, int level)
		{
			// Built by reflection with the id, the kind and the level.
			return Activator.CreateInstance(game.type("UnitUserData"), id, type, level);
		}

		[Fact]
		public void heroes_walk_the_hero_path_where_sent_but_not_onto_a_site_and_fire_their_blast_and_trap()
		{
			using (var player = new PlayerRun())
			{
				// Hero 2 is owned and made the second hero, so both hero panels take part.
				own(player.m_dataDir, (game, globals, data) => { data.m_userData.add_unit(unit(game, 2, "Hero", 0)); globals.secondHeroIndex = 2; });
				const string HERO = "scene/scroll/sceneRoot/touch/hero1(Clone)";
				string output = player.run(play(START, "click " + BOTTOM + "hero1/btnHero1", "touch 520 350", "wait 1", "where " + HERO, "show " + BOTTOM + "hero1",
					"touch 1090 360", "wait 3", "where " + HERO, "wait 5", "where " + HERO, "show " + BOTTOM + "hero1",
					"wait 13", "click " + BOTTOM + "hero1/btnActive1Root/btnActive1", "touch 470 270", "wait 1.2", "show " + BATTLE, "show " + BOTTOM + "hero1",
					"wait 4", "click " + BOTTOM + "hero2/btnActive2Root/btnActive2", "touch 944 470", "wait 1.5", "show " + BATTLE, "show " + BOTTOM + "hero2",
					"click " + BOTTOM + "hero2/btnHero2", "show " + BOTTOM + "hero2", "click " + BOTTOM + "hero2/btnHero2X", "show " + BOTTOM + "hero2"));
				// The indexes follow the show commands in order: s[0] holds what came before the
				// first show, and each later piece holds a show's output with the where results
				// after it.
				string[] s = screens(output);
				Assert.Contains(HERO + " at -100 -70", s[0]);			// a tap on site 5 leaves the hero where it stands, still selected
				Assert.Contains("btnHero1X", s[1]);
				Assert.Matches("(?m) at 1[34]\\d -70$", s[1]);			// three seconds on: along the graph (h0 to h1), not straight to h2
				Assert.Matches("(?m) at 4(49|50) 0$", s[1]);
				// By the second show, after the walk, the hero's cancel button is gone.
				Assert.DoesNotContain("btnHero1X", s[2]);
				Assert.Matches("eff_h1_s2 <BltSkill>[\\s\\S]*imgExp[\\s\\S]*Eff_Cannon_Crack", s[3]);		// the blast at its Spine event
				// Right after the blast, the active button is disabled.
				Assert.Contains("btnActive1 <RawImage texture=icon_skill_hero1_1> <Button interactable=False>", s[4]);
				Assert.Contains("blt_Trap <BltTrap>", s[5]);		// landed ahead of the monsters, waiting
				Assert.Contains("btnActive2 <RawImage texture=icon_skill_hero2_1> <Button interactable=False>", s[6]);
				Assert.Contains("btnHero2X", s[7]);			// hero 2 selected, then its move cancelled
				Assert.DoesNotContain("btnHero2X", s[8]);
			}
		}

		[Fact]
		public void the_reinforcement_slot_summons_mercenaries_and_the_thunderbolt_strikes_each_then_recharges_with_the_tutorial_pointing()
		{
			using (var player = new PlayerRun())
			{
				// The pointer is read at 6 s, before slot 1 is used, and again after the recharge,
				// before slot 2.
				string[] s = screens(player.run(play(START, "wait 6", "where TutorialProc/imgPointer", "click " + BOTTOM + "btnSlot1", "touch 400 270", "wait 1.5",
					"show " + BATTLE, "show " + BOTTOM + "btnSlot1", "wait 15", "show " + BOTTOM + "btnSlot1",
					"wait 9", "where TutorialProc/imgPointer", "click " + BOTTOM + "btnSlot2", "show " + BOTTOM + "btnSlot2",
					"touch 140 580", "wait 1", "show " + BATTLE, "show " + BOTTOM + "btnSlot2")));
				Assert.Contains("imgPointer at 560 60", s[0]);			// at the slot once it is ready
				// Slot 1's tap at 400 270 brings the summon effect and at least two mer1 entries.
				Assert.Matches("EFF_SummonMercenary[^\\n]*\\n\\s+mer1 <MercenaryProc>[\\s\\S]*mer1 <MercenaryProc>", s[1]);
				Assert.Matches("btnSlot1 [^\\n]*interactable=False[^\\n]*\\n\\s+imgProg <Image fillAmount=0\\.[89]", s[2]);		// 15 s to recharge
				// 15 s later the slot is ready again, with an empty progress bar.
				Assert.Matches("btnSlot1 [^\\n]*interactable=True[^\\n]*\\n\\s+imgProg <Image fillAmount=0>", s[3]);
				Assert.Contains("imgPointer at 720 60", s[3]);
				Assert.Contains("ThunderBolt_Icon", s[4]);
				Assert.Matches("Skill_ThunderBolt[\\s\\S]*sprGold", s[5]);		// wave 2's first monsters, near the portal, struck: their coins
				Assert.Matches("btnSlot2 [^\\n]*interactable=False[^\\n]*\\n\\s+imgProg <Image fillAmount=0\\.9", s[6]);
			}
		}

		[Fact]
		public void hon_picks_spend_the_soul_pool_a_cancel_refunds_it_and_the_path_end_sends_them_back_up_the_path()
		{
			using (var player = new PlayerRun())
			{
				own(player.m_dataDir, (game, globals, data) => data.m_userData.add_unit(unit(game, 13, "Hon", 1)));
				const string HON = BOTTOM + "hon/";
				// Three picks of slot 0, a cancel, then one pick sent by the path button, with the
				// monster followed for three seconds.
				string output = player.run(play(START, "wait 1", "click " + HON + "honSlot0", "click " + HON + "honSlot0", "click " + HON + "honSlot0", "show " + HON.TrimEnd('/'),
					"show Canvas/boundary", "click " + HON + "btnHonCancel", "show " + HON.TrimEnd('/'), "click " + HON + "honSlot0", "click Canvas/boundary/Button_HonPath(Clone)",
					"wait 0.5", "where " + BATTLE + "/mon13", "wait 3", "where " + BATTLE + "/mon13", "show Canvas/boundary"));
				string[] s = screens(output);
				Assert.Contains("not interactable: " + HON + "honSlot0", s[0]);		// the third pick: 1 point left, 3 needed
				// After two picks of 3, the pool of 7 shows 1, the slot is disabled and its count
				// reads 2.
				Assert.Matches("txtHonCost <Text \"1\">[\\s\\S]*honSlot0 [^\\n]*interactable=False>\\n\\s+textCost <Text \"3\">\\n\\s+textCount <Text \"2\">", s[1]);
				Assert.Contains("Button_HonPath(Clone)", s[2]);
				// The cancel refunds both picks: the pool is 7 again and the count is empty.
				Assert.Matches("txtHonCost <Text \"7\">[\\s\\S]*honSlot0 [^\\n]*interactable=True>\\n\\s+textCost <Text \"3\">\\n\\s+textCount <Text \"\">", s[3]);
				// The x of mon13 from each where, first after 0.5 s, then after 3 s more.
				int[] x = Regex.Matches(s[3], "mon13 at (-?\\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
				Assert.InRange(x[0], 560, 680);				// from the path's end (620) back toward its start
				Assert.True(x[1] < x[0] - 80);
				// The path button is gone once the pick was sent.
				Assert.DoesNotContain("Button_HonPath", s[4]);
			}
		}

		[Fact]
		public void the_item_book_opens_with_wave_1_an_item_is_used_by_a_tap_and_bought_for_jade_unless_too_little_is_left()
		{
			using (var player = new PlayerRun())
			{
				// One of item 1 and 40 jade.
				own(player.m_dataDir, (game, globals, data) => { data.m_userData.add_item(1, "InGame", 1, 0); globals.curGems = 40; });
				// The first click on the item book comes before START and is refused; the second
				// opens it once the battle runs.
				string[] s = screens(player.run(play("click " + BOTTOM + "btnItemBook", START, "wait 1", "click " + BOTTOM + "btnItemBook", "wait 1", "show " + BOOK + "0",
					"click " + BOOK + "0/btnItem", "show " + BOOK + "0", "show TickerMessage", "touch 640 360", "wait 2.5", "show Canvas/Menu_Root/dlgTop/Gold", "show " + BOOK + "0",
					"click " + BOOK + "0/btnItem/Button_Buy", "click " + BOOK + "1/btnItem/Button_Buy", "show " + BOOK + "0", "show Canvas/Menu_Root/dlgTop/Gem", "show TickerMessage")));
				Assert.Contains("not interactable: " + BOTTOM + "btnItemBook", s[0]);
				// The book's first row shows item 1's icon and a count of 1.
				Assert.Matches("icon_item_ingame_01>\\n\\s+imgNumBG\\n\\s+txtVal <Text \"1\">", s[1]);
				// Clicking the item arms it, showing imgX.
				Assert.Contains("imgX", s[2]);
				Assert.Contains("Touch the map to drop the gold.", s[3]);
				Assert.Contains("textGold <Text \"420\">", s[4]);		// 220 + the item's 200
				Assert.Matches("txtVal <Text \"30\">\\n\\s+Button_Buy", s[5]);		// none left: its price and the buy button
				// Buying item 0 for 30 of the 40 jade brings its count back to 1 and leaves 10
				// jade.
				Assert.Matches("txtVal <Text \"1\">", s[6]);
				Assert.Contains("curGems <TextMeshProUGUI \"10\">", s[7]);		// the big bomb's 60 refused
				Assert.Contains("Not enough jade.", s[8]);
			}
		}

		[Fact]
		public void the_free_chest_plays_a_rewarded_video_then_pays_its_jade_and_saves()
		{
			using (var player = new PlayerRun())
			{
				string[] s = screens(player.run(play("click Canvas/Menu_Root/dlgTop/btnFreeChest", "wait 1", "show CanvasPopup/popupItemInfo", "show Canvas/Menu_Root/dlgTop/Gem")));
				// The item info popup shown after the video lists the 25 jade.
				Assert.Contains("description <Text \"You received:\\nJade x25\">", s[1]);
				Assert.Contains("curGems <TextMeshProUGUI \"25\">", s[2]);
				GameDomain.saved(player.m_dataDir, (globals, data) =>
				{
					Assert.Equal(25, (int)globals.curGems);
					// The saved FreeChest value reads "0" once the jade is paid.
					Assert.Equal("0", (string)data.m_userData.m_seure["FreeChest"]);
				});
			}
		}
	}

	/// <summary>The rules the heroes, skills and items rest on, in the game loaded in this process.</summary>
	[Collection("in-process")]
	public class SkillRuleTests : IDisposable
	{
		const string BOTTOM = "Canvas/Menu_Root/dlgBottom/";
		/// <summary>
		/// One folder per test, as xUnit makes a new instance for each.
		/// </summary>
		readonly string m_dir = Path.Combine(Path.GetTempPath(), "game-skill-" + Guid.NewGuid().ToString("N"));
		public void Dispose() { try { Directory.Delete(m_dir, true); } catch (IOException) { } }

		/// <summary>The title's first run into stage 1, after the lobby's grants made by set; the first wave called unless asked not to.</summary>
		GameDomain battle(Action<GameDomain, dynamic, dynamic> set = null, bool callWave = true)
		{
			// With no set, the folder is not written before the start.
			if (set != null) SkillTests.own(m_dir, set);
			GameDomain game = GameDomain.started(m_dir, BattleTests.play());
			// The follow-start button calls wave 1 at once; with callWave false, the battle is
			// left before it.
			if (callWave)
				game.command("click Canvas/boundary/Button_FollowStart(Clone)");
			return game;
		}

		/// <summary>
		/// Delegates to BattleRuleTests with this game's KgGameLogic.
		/// </summary>
		static dynamic spawn(GameDomain game, string name, float wavedTime) { return BattleRuleTests.spawn(game, game.instance("KgGameLogic"), name, wavedTime); }

		/// <summary>A player's tap on the battle point (x, y).</summary>
		static void tap(GameDomain game, float x, float y) { game.command(string.Format(System.Globalization.CultureInfo.InvariantCulture, "touch {0} {1}", x + 640, y + 360)); }
		/// <summary>
		/// Taps where the monster stands now.
		/// </summary>
		static void tap(GameDomain game, dynamic mon) { tap(game, (float)mon.transform.localPosition.x, (float)mon.transform.localPosition.y); }

		[Fact]
		public void a_dead_hero_locks_its_buttons_until_it_revives_and_a_skill_aimed_off_the_paths_is_refused_without_cooldown()
		{
			using (GameDomain game = battle())
			{
				dynamic hero = game.instance("KgGameLogic").m_curHero.GetComponent(game.type("HeroProc"));
				// 21 s into the battle, then a hit of 1000 leaves the hero dead.
				game.run(21f);
				hero.damage(null, 1000f);
				Assert.Matches("btnHero1 [^\n]*interactable=False[\\s\\S]*btnActive1 [^\n]*interactable=False", game.command("show " + BOTTOM + "hero1"));
				// Still dead 10 s after the hit, alive 1 s later at 300 hp.
				game.run(10f);
				Assert.True((bool)hero.is_dead());
				game.run(1f);
				Assert.False((bool)hero.is_dead());
				Assert.Equal(300f, (float)hero.m_fHp);
				Assert.Matches("btnHero1 [^\n]*interactable=True[\\s\\S]*btnActive1 [^\n]*interactable=True", game.command("show " + BOTTOM + "hero1"));
				game.command("click " + BOTTOM + "hero1/btnActive1Root/btnActive1");
				// A point off the paths: the skill is refused, with no cancel mark, no cooldown,
				// touch mode back to 0 and no blast in the battle.
				tap(game, 500f, -300f);
				game.run(0.5f);
				string shown = game.command("show " + BOTTOM + "hero1");
				Assert.DoesNotContain("btnActive1X", shown);
				Assert.Contains("imgProg <Image fillAmount=0>", shown);
				Assert.Equal(0, (int)game.instance("KgGameLogic").get_touch_mode());
				Assert.DoesNotContain("eff_h1_s2", game.command("show scene/scroll/sceneRoot/battle"));
			}
		}

		[Fact]
		public void hero_1s_blast_hurts_a_monster_at_its_point_at_once_and_hero_2s_trap_waits_until_one_comes_near()
		{
			using (GameDomain game = battle((g, globals, data) => { data.m_userData.add_unit(SkillTests.unit(g, 2, "Hero", 0)); globals.secondHeroIndex = 2; }))
			{
				game.run(27.5f);		// wave 2 called (its call clears a pending aim)
				var list = (System.Collections.IEnumerable)game.type("MonProc").GetField("s_listMonster").GetValue(null);
				// Every monster on the field is killed, walking a ToList copy of the static list,
				// so only the two spawned ones remain.
				foreach (dynamic m in list.Cast<object>().ToList()) m.damage(null, 1000f);
				// Two mon10 spawned with wave times 15.5 and 5: the first for the blast, the
				// second for the trap.
				dynamic first = spawn(game, "mon10", 15.5f), second = spawn(game, "mon10", 5f);
				game.command("click " + BOTTOM + "hero1/btnActive1Root/btnActive1");
				tap(game, first);
				game.run(0.5f);
				Assert.InRange((float)first.m_fHp, 99f, 260f);		// 60 to 100 less the fall-off, doubled by a critical
				game.command("click " + BOTTOM + "hero2/btnActive2Root/btnActive2");
				tap(game, -248f, 100f);			// on the path, 2.6 s ahead of the second
				game.run(1.5f);
				// 1.5 s after the tap the trap has not fired, and the second is untouched at 300.
				Assert.Equal(300f, (float)second.m_fHp);
				Assert.Contains("blt_Trap <BltTrap>", game.command("show scene/scroll/sceneRoot/battle"));
				game.run(2f);
				Assert.InRange((float)second.m_fHp, 139f, 251f);		// 50 to 80 in full, doubled by a critical
				// The trap is gone once it fired.
				Assert.DoesNotContain("blt_Trap", game.command("show scene/scroll/sceneRoot/battle"));
			}
		}

		[Fact]
		public void meteor_upgrades_add_thunderbolt_damage_and_a_stun_and_shorten_its_cooldown_and_a_second_press_cancels_at_no_cost()
		{
			using (GameDomain game = battle((g, globals, data) =>
			{
				data.add_upgrade_user_data(0, "Meteor", 1);	// ap +20
				data.add_upgrade_user_data(1, "Meteor", 2);	// cooldown -5 % and -10 %
				data.add_upgrade_user_data(2, "Meteor", 1);	// stun 0.5 s
			}))
			{
				game.run(25f);
				// At 25 s the meteor slot is still recharging.
				Assert.Contains("not interactable", game.command("click " + BOTTOM + "btnSlot2"));
				game.run(1f);		// 30 s less 15 %: 25.5 s
				game.command("click " + BOTTOM + "btnSlot2");
				// The second press cancels: no cancel mark stays and the progress bar is empty, so
				// no cooldown began.
				game.command("click " + BOTTOM + "btnSlot2");
				Assert.DoesNotContain("btnSlot2X", game.command("show " + BOTTOM.TrimEnd('/')));
				Assert.Contains("imgProg <Image fillAmount=0>", game.command("show " + BOTTOM + "btnSlot2"));
				dynamic mon = spawn(game, "mon10", 15.5f);
				game.command("click " + BOTTOM + "btnSlot2");
				tap(game, mon);
				game.run(0.4f);
				Assert.Equal(100f, (float)mon.m_fHp, 3);		// 300 less 180 + 20
				// The 0.5 s stun holds at 0.4 s and is over by 0.9 s.
				Assert.True((bool)mon.m_isNeutralized);
				game.run(0.5f);
				Assert.False((bool)mon.m_isNeutralized);
			}
		}

		[Fact]
		public void the_soul_pool_regains_a_point_every_ten_seconds_up_to_seven_sooner_with_hon_energy_and_the_hon_slot_upgrade_opens_slot_2()
		{
			using (GameDomain game = battle((g, globals, data) =>
			{
				data.m_userData.add_unit(SkillTests.unit(g, 13, "Hon", 1));
				data.m_userData.add_unit(SkillTests.unit(g, 1, "Hon", 1));
				globals.set_hon_index(1, 1);
				data.add_upgrade_user_data(0, "Hon", 1);	// one more slot
				data.add_upgrade_user_data(1, "Hon", 1);	// regeneration -10 %
			}))
			{
				game.run(1f);
				// The slot upgrade opens slot 1, where the pick costs 1.
				Assert.Matches("honSlot1 [^\n]*interactable=True>\n\\s+textCost <Text \"1\">", game.command("show " + BOTTOM + "hon"));
				dynamic scene = game.instance("KgGameLogic").m_scenePlay;
				scene.on_btn_summon_hon(0);
				scene.on_btn_summon_hon(1);
				game.command("click Canvas/boundary/Button_HonPath(Clone)");
				// 7 less slot 0's 3 and slot 1's 1 leaves 3.
				Assert.Equal(3, (int)scene.m_honCost);
				scene.on_btn_update_hon();		// the pool's panel opened: still one regeneration
				game.run(8.9f);		// 9.3 s less 10 %, then 0.7 s
				Assert.Equal(3, (int)scene.m_honCost);
				game.run(0.3f);
				// One point back at 9.2 s.
				Assert.Equal(4, (int)scene.m_honCost);
				game.run(60f);
				// 60 s more would give six points, but the pool stops at 7.
				Assert.Equal(7, (int)scene.m_honCost);
				// Picks waiting for their path while the pool regains a point: the refund stops at 7.
				scene.on_btn_summon_hon(0);
				scene.on_btn_summon_hon(1);
				game.run(9.2f);
				// 3 + 1 taken from 7 leaves 3, and the point regained makes 4.
				Assert.Equal(4, (int)scene.m_honCost);
				scene.on_cancel_summon_hon();
				// The refund of 4 would make 8, but it stops at 7.
				Assert.Equal(7, (int)scene.m_honCost);
			}
		}

		[Fact]
		public void a_free_chest_already_earned_pays_at_once_and_frees_the_screen()
		{
			// FreeChest is already "1" and no wave is called, so the chest pays at the click.
			using (GameDomain game = battle((g, globals, data) => data.m_userData.m_seure["FreeChest"] = "1", false))
			{
				game.command("click Canvas/Menu_Root/dlgTop/btnFreeChest");
				Assert.Equal(25, (int)game.instance("Globals").curGems);
				// The screen cover is hidden again after the payout.
				Assert.False((bool)game.instance("KgGameLogic").m_scenePlay.m_cover.activeSelf);
			}
		}

		/// <summary>
		/// Each case pairs an item id with the command that arms it: a book row click, or a message
		/// sent to GameLogic for items 2 and 6.
		/// </summary>
		[Theory]
		[InlineData(1, "click Canvas/inventory/scrollContent/item0/btnItem")]
		[InlineData(2, "send GameLogic on_btn_add_life_item")]
		[InlineData(3, "click Canvas/inventory/scrollContent/item3/btnItem")]
		[InlineData(4, "click Canvas/inventory/scrollContent/item1/btnItem")]
		[InlineData(5, "click Canvas/inventory/scrollContent/item2/btnItem")]
		[InlineData(6, "send GameLogic on_btn_mega_bomb_item")]
		[InlineData(7, "click Canvas/inventory/scrollContent/item4/btnItem")]
		public void each_item_works_on_a_tap_and_uses_one_and_the_count_left_is_saved(int id, string arm)
		{
			// Two of the item, so one is left after use.
			using (GameDomain game = battle((g, globals, data) => data.m_userData.add_item(id, "InGame", 2, 0)))
			{
				dynamic logic = game.instance("KgGameLogic");
				// Opens the item book and waits a second before arming.
				game.command("click " + BOTTOM + "btnItemBook");
				game.run(1f);
				dynamic mon = spawn(game, "mon10", 15.5f);
				// Gold and lives before use, for the checks on items 1 and 2.
				int gold = (int)logic.get_game_gold(), life = (int)logic.m_curGameLife;
				game.command(arm);
				tap(game, mon);
				game.run(1f);
				// The monster's x 1 s after the tap; for item 3 it must be the same 3.5 s later.
				float x = (float)mon.transform.localPosition.x;
				game.run(3.5f);
				if (id == 3)
					Assert.Equal(x, (float)mon.transform.localPosition.x);		// frozen from 0.5 s to 5 s
				game.run(1f);
				switch (id)
				{
					case 1: Assert.Equal(gold + 200, (int)logic.get_game_gold()); break;
					case 2: Assert.Equal(life + 5, (int)logic.m_curGameLife); break;
					case 3: Assert.True((float)mon.transform.localPosition.x > x); break;
					case 7: Assert.Equal(150f, (float)mon.m_fHp, 3); break;			// 150 of its 300
					default: Assert.True((bool)mon.is_dead()); break;				// 300, 600 and 2000
				}
				// One of the two is used.
				Assert.Equal(1, (int)game.instance("DataManager").m_userData.find_item(id, "InGame").cnt);
			}
			// Read after the game is disposed, from what it saved.
			GameDomain.saved(m_dir, (globals, data) => Assert.Equal(1, (int)data.m_userData.find_item(id, "InGame").cnt));
		}

		[Theory]
		[InlineData(10, 2, "Spearman")]
		[InlineData(20, 3, "Bowman")]
		[InlineData(30, 4, "Priest")]
		public void clearing_stage_10_20_or_30_the_first_time_brings_a_new_mercenary_before_the_win(int level, int mercenary, string name)
		{
			using (GameDomain game = battle(null, false))
			{
				dynamic logic = game.instance("KgGameLogic");
				dynamic globals = game.instance("Globals");
				globals.m_level = level;		// stage 1's battle stands in for the stage
				// Marking the last wave as reached lets check_game_end treat the stage as won.
				logic.m_idCurWave = (int)logic.m_waveCount;
				logic.gameObject.SendMessage("check_game_end");
				game.run(2f);
				Assert.Contains("nameMon <Text \"" + name + "\">", game.command("show CanvasPopup/popupNewMercenary"));
				// The game is paused while the new mercenary popup shows.
				Assert.True((bool)game.type("KgGameLogic").GetMethod("is_game_paused").Invoke(null, null));
				// The new mercenary is owned at level 1.
				Assert.Equal(1, (int)game.instance("DataManager").get_unit_user_data(mercenary, "Mercenary", false).gLv);
				game.command("click CanvasPopup/popupNewMercenary/btnClose");
				game.run(1f);
				Assert.Contains("popupWin <PopupWin>", game.command("show CanvasPopup"));
				// Clearing the static game-over flag lets a second check run, and no mercenary
				// popup comes this time: it shows only on the first clear.
				game.type("KgGameLogic").GetField("s_isGameOver").SetValue(null, false);
				logic.gameObject.SendMessage("check_game_end");
				game.run(2f);
				Assert.DoesNotContain("popupNewMercenary", game.command("show CanvasPopup"));
			}
		}
	}
}
