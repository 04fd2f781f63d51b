using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A stage gate on the chapter map: the stage number, its stars (a story clear gives 1 to 3, a
/// harder clear counts as 3) and a lock on stages past the next one to play. Pressing an open gate
/// opens the stage in PopupMapSelect.
/// </summary>
[RequireComponent(typeof(Button))]
public class MenuMapGate : MonoBehaviour {
	public Text m_txtStage;
	public GameObject m_lock;
	public GameObject[] m_stars = new GameObject[3];

	int m_stageID;

	void Awake()
	{
		GetComponent<Button>().onClick.AddListener(on_btn_gate);
	}

	public void init_map_gate(int _stageID)
	{
		m_stageID = _stageID;
		m_txtStage.text = _stageID.ToString();

		bool open = _stageID <= Globals.instance().get_last_map_id();
		m_lock.SetActive(!open);
		GetComponent<Button>().interactable = open;

		int star = Mathf.Min(Globals.instance().get_clear_state_star(_stageID), 3);
		for (int i = 0; i < m_stars.Length; i++) {
			m_stars[i].SetActive(i < star);
		}
	}

	public void on_btn_gate()
	{
		SceneLobby.instance().on_show_map_selected(m_stageID);
	}
}
