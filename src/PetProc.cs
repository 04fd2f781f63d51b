using System.Collections.Generic;

/// <summary>
/// A pet fighting beside the heroes; pets pause with the game.
/// </summary>
public class PetProc : Agent
{
	static List<PetProc> s_listPet = new List<PetProc>();

	public static void set_game_pause_pet(bool _pause)
	{
		for (int i = 0; i < s_listPet.Count; i++)
		{
			if (_pause)
				s_listPet[i].pause();
			else
				s_listPet[i].resume(true);
		}
	}

	void OnEnable()
	{
		enable_agent(false);
		s_listPet.Add(this);
	}

	void OnDisable()
	{
		s_listPet.Remove(this);
		disable_agent();
	}
}
