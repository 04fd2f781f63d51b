/*
 * Runs the game in-process through GameDomain on a temporary folder, sets gold, gems and an item,
 * and saves them. GameDomain.saved then loads the folder as a new run would, so the test can check
 * what comes back. The second test damages saved files: a bad section should lose only its own
 * data, and a bad userData.dat should reset to a new install. Sharing the "in-process" collection
 * keeps xUnit from running these tests in parallel with others in that collection.
 */
using System;
using System.IO;
using Xunit;

namespace Game.Tests
{
	/// <summary>User data is seeded on a new install, saved encrypted in A/B slot files and read back by a new run.</summary>
	[Collection("in-process")]
	public class UserDataTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own folder.
		/// </summary>
		readonly string m_dir = Path.Combine(Path.GetTempPath(), "game-data-" + Guid.NewGuid().ToString("N"));

		void first_run()
		{
			using (var game = new GameDomain(m_dir))
			{
				game.instance("DataManager");
				game.instance("Globals");
				game.run(0.1f);
				Assert.True((bool)game.instance("DataManager").m_isLoaded);
				dynamic globals = game.instance("Globals");
				globals.curGold = 1234;
				globals.curGems = 56;
				game.instance("DataManager").m_userData.add_item(3, "InGame", 2);
				game.instance("DataManager").save_etc();
			}
		}

		[Fact]
		public void a_new_run_finds_what_the_first_saved()
		{
			first_run();
			Assert.True(File.Exists(Path.Combine(m_dir, "userData.dat")));
			// Gold must not appear as plain text in prefs.txt, since the saved data is encrypted.
			Assert.DoesNotContain("1234", File.ReadAllText(Path.Combine(m_dir, "prefs.txt")));
			GameDomain.saved(m_dir, (globals, data) =>
			{
				Assert.Equal(1234, (int)globals.curGold);
				Assert.Equal(56, (int)globals.curGems);
				Assert.Equal(1, (int)data.get_unit_user_data(1, "Mercenary", false).gLv);
				Assert.NotNull(data.get_unit_user_data(26, "Hon", false));
				Assert.NotNull(data.get_unit_user_data(1, "Hero", false));
				Assert.Equal(2, (int)data.m_userData.find_item(3, "InGame").cnt);
			});
		}

		[Fact]
		public void a_damaged_section_falls_back_to_empty_and_the_others_load_and_a_damaged_key_file_starts_a_new_install()
		{
			first_run();
			// Overwrites whichever of the two slot files exist with five junk bytes.
			foreach (string f in new[] { "userEtcData1.dat", "BuserEtcData1.dat" })
				if (File.Exists(Path.Combine(m_dir, f))) File.WriteAllBytes(Path.Combine(m_dir, f), new byte[] { 1, 2, 3, 4, 5 });
			GameDomain.saved(m_dir, (globals, data) =>
			{
				Assert.Equal(1234, (int)globals.curGold);
				// The item lived in the damaged section, so it is gone, while gold is in another
				// section and survives.
				Assert.Null(data.m_userData.find_item(3, "InGame"));
			});
			// Damaging the key file makes the next load seed a new install: data is still loaded
			// and a hero exists, but gold is no longer 1234.
			File.WriteAllBytes(Path.Combine(m_dir, "userData.dat"), new byte[] { 1, 2, 3, 4, 5 });
			GameDomain.saved(m_dir, (globals, data) =>
			{
				Assert.True((bool)data.m_isLoaded);
				Assert.NotEqual(1234, (int)globals.curGold);
				Assert.NotNull(data.get_unit_user_data(1, "Hero", false));
			});
		}

		/// <summary>
		/// An IOException while deleting is swallowed so that cleanup can't fail the test.
		/// </summary>
		public void Dispose() { try { Directory.Delete(m_dir, true); } catch (IOException) { } }
	}
}
