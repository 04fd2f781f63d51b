using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	/// <summary>Job 18: heroes, skill slots, hon summons, items and the free chest, through the player from the title's first run (stage 1).</summary>
	public class SkillTests
	{
		const string BOTTOM = "Canvas/Menu_Root/dlgBottom/";
		const string BATTLE = "scene/scroll/sceneRoot/battle";
		const string START = "click Canvas/boundary/Button_FollowStart(Clone)";
		const string BOOK = "Canvas/inventory/scrollContent/item";
		static readonly string[] INTO_BATTLE = { "wait 1", "click Canvas/SceneStartVelrovo/touch", "wait 7", "key Escape", "wait 1" };

		static string[] play(params string[] commands) { return INTO_BATTLE.Concat(commands).ToArray(); }
		static string[] screens(string output) { return output.Split("\n[play]"); }
		static int count(string screen, string what) { return Regex.Matches(screen, Regex.Escape(what)).Count; }
		static int gold(string screen) { return int.Parse(Regex.Match(screen, "textGold <Text \"(\\d+)\"").Groups[1].Value); }

		/// <summary>
		/// What the lobby would have given before this run (the title's first run still ahead), made by the
		/// game's own calls and saved by it.
		/// </summary>
		internal static void own(string dir, Action<GameDomain, dynamic, dynamic> set)
		{
			using (var game = new GameDomain(dir))
			{
				dynamic data = game.instance("DataManager");
				game.run(0.1f);
				set(game, game.instance("Globals"), data);
				data.save(false);
			}
		}

		internal static dynamic unit(GameDomain game, int id, string type, int level)
		{
			return Activator.CreateInstance(game.type("UnitUserData"), id, type, level);
		}

		[Fact]
		public void heroes_walk_the_hero_path_where_sent_but_not_onto_a_site_and_their_skill_and_trap_hit_monsters()
		{
			using (var player = new PlayerRun())
			{
				own(player.m_dataDir, (game, globals, data) => { data.m_userData.add_unit(unit(game, 2, "Hero", 0)); globals.secondHeroIndex = 2; });
				const string HERO = "scene/scroll/sceneRoot/touch/hero1(Clone)";
				string output = player.run(play(START, "click " + BOTTOM + "hero1/btnHero1", "touch 520 350", "wait 1", "where " + HERO, "show " + BOTTOM + "hero1",
					"touch 1090 360", "wait 3", "where " + HERO, "wait 5", "where " + HERO, "show " + BOTTOM + "hero1",
					"wait 13", "click " + BOTTOM + "hero1/btnActive1Root/btnActive1", "touch 470 270", "wait 1.2", "show " + BATTLE, "show " + BOTTOM + "hero1", "wait 1", "show Canvas/Menu_Root/dlgTop/Gold",
					"wait 3", "click " + BOTTOM + "hero2/btnActive2Root/btnActive2", "touch 740 268", "wait 1", "show " + BATTLE, "wait 4", "show " + BATTLE));
				string[] s = screens(output);
				Assert.Contains(HERO + " at -100 -70", s[0]);			// a tap on site 5 leaves the hero where it stands, still selected
				Assert.Contains("btnHero1X", s[1]);
				Assert.Matches("(?m) at 1[34]\\d -70$", s[1]);			// three seconds on: along the graph (h0 to h1), not straight to h2
				Assert.Matches("(?m) at 4(49|50) 0$", s[1]);
				Assert.DoesNotContain("btnHero1X", s[2]);
				Assert.Matches("eff_h1_s2 <BltSkill>[\\s\\S]*imgExp", s[3]);
				Assert.Contains("btnActive1 <RawImage texture=icon_skill_hero1_1> <Button interactable=False>", s[4]);
				Assert.True(gold(s[5]) >= 225);
				Assert.Contains("blt_Trap <BltTrap>", s[6]);
				Assert.DoesNotContain("blt_Trap", s[7]);
				Assert.Contains("sprBombMark", s[7]);
			}
		}
	}
}
