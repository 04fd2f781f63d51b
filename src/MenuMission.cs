/*
 * Drives the lobby's chapter map screen. Start sizes the horizontal scroll limit to the screen,
 * marks locked and new chapters through init_mission, picks the current level from Globals, and
 * selects that level's chapter toggle. on_go_chapter(int) places a chapter's map gates under their
 * area roots, copies their positions into the spline, moves the camera to the first map's view and
 * centers the scroll map on the gates. m_prevStartMapID keeps the shown chapter's first map id so
 * that repeat selections skip this work.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

using BezierSolution;

public class MenuMission : MonoBehaviour {
	/// <summary>
	/// Chapters with an id at or above this get the new marks until one of them is opened.
	/// </summary>
	public const int NEW_CHAPTER = 14;

	public RectTransform m_rtScrollMap;
	public RectTransform m_rtScrollList;
	public Transform m_trScrollContent;

	public Transform[] m_chapters;

	public MenuMapGate[] m_mapGates;
	public BezierSpline m_spline;

	public GameObject m_newMark;
	public GameObject m_newMark2;

	public int MAX_MAP_COUNT_IN_CHAPTER = 5;

	/// <summary>
	/// Largest offset, either way, that the scroll map may be shifted horizontally; Start
	/// recomputes it from the screen.
	/// </summary>
	private float m_limit = 425;

	private int m_curChapterID = 1;
	private float m_prevStartMapID = -1;

	// Use this for initialization
	System.Collections.IEnumerator Start() 
	{
		this.m_spline.Initialize(5);

		// Screen width scaled to a 720-high reference: 1920x1080 gives 1280, and the limit becomes
		// 1065 - 640 = 425.
		int width = Screen.width * 720 / Screen.height;
		m_limit = 1065 - ((float)width) / 2;

		yield return null;

		init_mission();

		yield return new WaitForSeconds(0.5f);

		int newStage = PlayerPrefs.GetInt("new_stage", 0);
		m_newMark.SetActive( true && newStage < NEW_CHAPTER );
		m_newMark2.SetActive( true && newStage < NEW_CHAPTER );

		if (Globals.instance().m_isBattle) {
			// After a won battle, the level advances when the next map has no stars yet; outside
			// battle it jumps to the next map id.
			if (Globals.instance().m_isWinBattle && Globals.instance().get_clear_state_star((int)Globals.instance().m_level + 1) == 0) {
				Globals.instance().m_level++;
			}
		} else {
			Globals.instance().m_level = Globals.instance().get_next_map_id();
		}

		if(Globals.instance().m_level > Globals.instance().m_stageMax) {
			Globals.instance().m_level = Globals.instance().m_stageMax;
		}

		Globals.instance().m_isBattle = false;
		Globals.instance().m_isWinBattle = false;

		// Five maps per chapter: level 7 gives 6/5 + 1 = chapter 2, at index 1.
		int chpt = ((int)Globals.instance().m_level-1)/5 + 1;
		Toggle chapter = m_chapters[ chpt-1 ].GetComponent<Toggle>();
		if (chapter) {
			// A toggle that is already on reports no change when set, so the chapter is opened
			// directly.
			if (chapter.isOn) {
				on_go_chapter(chpt);
			} else {
				chapter.isOn = true;
			}
		}

	}

	// Update is called once per frame
	void Update () {
	
	}

	public void init_mission() {
		m_prevStartMapID = -1;

		// Index of the last unlocked chapter: a last map id of 12 gives 11/5 = 2, so chapters
		// after index 2 show the lock.
		int chapterMax = (Globals.instance().get_last_map_id()-1) / MAX_MAP_COUNT_IN_CHAPTER;

		for (int i = 0; i < m_chapters.Length; i++) {
			Transform shadow = m_chapters[i].Find("Image_Shadow");
			Transform imgLock = m_chapters[i].Find("Raw_Lock");

			imgLock.gameObject.SetActive( ( chapterMax < i ) );

			int mapID = i * MAX_MAP_COUNT_IN_CHAPTER + 1;

			bool newLevel = true;
			// The shadow stays on unless one of the chapter's five maps reports a clear state
			// above 5.
			for( int j = 0; j < 5; j++ ) {
				if (Globals.instance().get_clear_state_star(mapID+j) > 5) {
					newLevel = false;
					break;
				}
			}
			shadow.gameObject.SetActive( newLevel );
		}
	}

	void update_chapter_gate() {
		int areaId = 0;

		int mapID = (m_curChapterID-1) * MAX_MAP_COUNT_IN_CHAPTER + 1;
		float fLeft = 0;
		for (int i = 0; i < m_mapGates.Length; i++) {
			int id = mapID+i;

			_MapSelectInfo info = SceneLobby.instance().find_stage_by_id(id);
			areaId = info.areaID;

			// Camera 이동
			if( i == 0 ) {
				Camera.main.transform.localPosition = new Vector3( info.cx, info.cy, info.cz );
			}

			m_mapGates[i].init_map_gate(id);
			m_mapGates[i].transform.SetParent(SceneLobby.instance().m_canvasAreaRoots[areaId].transform, false);
			m_mapGates[i].transform.localPosition = new Vector3(info.x, info.y);

			m_spline[i].position = m_mapGates[i].transform.position;

			fLeft += m_rtScrollMap.InverseTransformPoint( m_mapGates[i].transform.position ).x;
		}

		// Gates and spline are refreshed every call, but the map scrolls only when the chapter's
		// first map changes.
		if (m_prevStartMapID != mapID) {
			m_prevStartMapID = mapID;

			// Negative mean of the gate x positions, so the map shifts opposite to center them:
			// gates at 100, 200 and 300 give -200, then clamped to ±m_limit.
			fLeft /= -m_mapGates.Length;
			if(fLeft > m_limit) {
				fLeft = m_limit;
			} else if (fLeft < -m_limit) {
				fLeft = -m_limit;
			}

			if (m_rtScrollMap) {
				m_rtScrollMap.localPosition = new Vector3(fLeft, 0);
			}
		}

		m_spline.DrawSplineWithLineRenderer(true);
	}

	public void on_go_map(int _level) {
		int index = ( _level-1)/5;
		// Rows hold five levels each, 492 units apart: level 11 is row 2, at y 984.
		float y = index * 492;

		m_trScrollContent.localPosition = new Vector3(0, y);
	}

	public void on_go_chapter(Toggle _toggle) {
		if (!_toggle.isOn) { return; }

		// The toggle's object name must be the chapter number; int.Parse throws on anything else.
		int id = int.Parse( _toggle.name );

		if (m_newMark.activeSelf && id >= NEW_CHAPTER) {
			PlayerPrefs.SetInt("new_stage", NEW_CHAPTER);
			PlayerPrefs.Save();

			m_newMark.SetActive(false);
			m_newMark2.SetActive(false);
		}

		on_go_chapter(id);
	}

	public void on_go_chapter_set(Toggle _toggle) {

		if (!_toggle.isOn) {
			_toggle.isOn = true;
		}

		int id = int.Parse( _toggle.name );

		if (m_newMark.activeSelf && id >= NEW_CHAPTER) {
			PlayerPrefs.SetInt("new_stage", NEW_CHAPTER);
			PlayerPrefs.Save();

			m_newMark.SetActive(false);
			m_newMark2.SetActive(false);
		}

		on_go_chapter(id);

		ScrollRect scroll = m_rtScrollList.GetComponent<ScrollRect>();
		// Maps chapter 1 to about 0.91 and chapter 11 to 0, the bottom of the list.
		scroll.verticalNormalizedPosition = 1 - (id) / 11.0f;

	}

	public void on_go_chapter(int _curChapterID) {
		int mapID = (_curChapterID-1) * MAX_MAP_COUNT_IN_CHAPTER + 1;

		if (m_prevStartMapID != mapID) {
			m_prevStartMapID = mapID;

			int areaId = 0;
			float fLeft = 0;
			for (int i = 0; i < m_mapGates.Length; i++) {
				int id = mapID+i;

				_MapSelectInfo info = SceneLobby.instance().find_stage_by_id(id);
				areaId = info.areaID;

				// Camera 이동
				if( i == 0 ) {
					Camera.main.transform.localPosition = new Vector3( info.cx, info.cy, info.cz );
				}

				m_mapGates[i].init_map_gate(id);

				m_mapGates[i].transform.SetParent(SceneLobby.instance().m_canvasAreaRoots[areaId].transform, false);
				m_mapGates[i].transform.localPosition = new Vector3(info.x, info.y);

				m_spline[i].position = m_mapGates[i].transform.position;

				fLeft += m_rtScrollMap.InverseTransformPoint( m_mapGates[i].transform.position ).x;
			}

			fLeft /= -m_mapGates.Length;
			if(fLeft > m_limit) {
				fLeft = m_limit;
			} else if (fLeft < -m_limit) {
				fLeft = -m_limit;
			}

			if (m_rtScrollMap) {
				m_rtScrollMap.localPosition = new Vector3(fLeft, 0);
			}

			m_spline.DrawSplineWithLineRenderer(true);
		}
	}

}
