/*
 * Tests the loading scene by driving a GameDomain directly. Each test starts the player, sets
 * level 1 on Globals and calls LoadScene.on_play_scene. It then lets game time pass and checks the
 * loading screen mid-way and the play scene afterwards.
 */
using System;
using System.IO;
using Xunit;

namespace Game.Tests
{
	/// <summary>Loading: a scene change goes through the loading scene, which loads the stage's data and opens the next scene.</summary>
	[Collection("in-process")]
	public class LoadingTests : IDisposable
	{
		readonly string m_dir = Path.Combine(Path.GetTempPath(), "game-data-" + Guid.NewGuid().ToString("N"));

		[Fact]
		public void the_loading_scene_shows_a_tip_and_gauge_then_opens_play_with_the_stage_loaded()
		{
			using (var game = new GameDomain(m_dir))
			{
				game.start();
				game.run(1f);
				game.instance("Globals").m_level = 1;
				game.instance("LoadScene").on_play_scene();
				// After 0.1 seconds the loading screen is up with its gauge still at zero. Two
				// more seconds are enough to reach the play scene.
				game.run(0.1f);
				string screen = game.command("show Canvas/SceneLoading");
				Assert.Contains("[loading]", screen);
				Assert.Matches("txt \\S*\\s*<TextMeshProUGUI \"[^\"]+\">|text <TextMeshProUGUI \"[^\"]+\">", screen);
				Assert.Contains("<Image fillAmount=0", screen);
				game.run(2f);
				Assert.Equal("play", (string)game.m_stubs.GetType("StandIn.Engine").GetField("activeScene").GetValue(null));
				dynamic stage = game.instance("StageInfoLoader").m_stage;
				Assert.True(stage.listWaves.Count > 0);
			}
		}

		[Theory]
		[InlineData(0, 2, 0)]	// Hard asked with no stars: Story
		[InlineData(3, 2, 1)]	// Hard asked with 3 stars: Challenge
		[InlineData(4, 3, 2)]	// Hell asked with 4 stars: Hard
		public void the_difficulty_is_capped_by_the_stars_of_the_level(int stars, int asked, int played)
		{
			using (var game = new GameDomain(m_dir))
			{
				game.start();
				game.run(1f);
				// With zero stars no clear is recorded, so level 1 stays uncleared.
				if (stars > 0) game.instance("DataManager").clear_stage(1, stars, true);
				game.instance("Globals").m_level = 1;
				// The enum is built from its integer by reflection because its type lives in the
				// loaded game assembly.
				game.instance("Globals").m_eDifficulty = (dynamic)Enum.ToObject(game.type("Globals+DIFFICULTY"), asked);
				game.instance("LoadScene").on_play_scene();
				// Three seconds cover the loading run in which the asked difficulty is capped.
				game.run(3f);
				Assert.Equal(played, (int)game.instance("Globals").m_eDifficulty);
			}
		}

		public void Dispose() { try { Directory.Delete(m_dir, true); } catch (IOException) { } }
	}
}
