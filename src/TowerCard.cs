/*
 * Fills a tower card from an item id. It replaces the icon's children with the tower's prefab,
 * halts the prefab's animations, shows the tier as level text and clears the select and cover
 * states.
 */
using UnityEngine;
using UnityEngine.UI;

using Spine.Unity;

public class TowerCard : MonoBehaviour {

	public Transform m_icon;
	public Text m_level;

	[HideInInspector]
	public int m_index;

	public GameObject m_select;
	public GameObject m_cover;


	// Use this for initialization
	void Start () 
	{
	
	}
	
	public void init(int _id, string _type = "Tower")
	{
		_ItemInfo _iteminfo = ItemInfoLoader.instance().find_item_by_id(_id, _type);
		// Unknown items, with id 0 or below, leave the card as it was.
		if(0 >= _iteminfo.id) {
			return;
		}

		// Destroy is deferred to the end of the frame, so childCount stays steady while this loop
		// walks the children.
		for (int i = 0; i < m_icon.childCount; i++) {
			GameObject.Destroy( m_icon.GetChild(i).gameObject );
		}

		GameObject _objTower = BundleManager.instance().instantiate_resource<GameObject>("tower", "S"+_iteminfo.dicStat["tower"], null);
		_objTower.transform.SetParent(m_icon, false);
		_objTower.transform.localPosition = new Vector3(0, 0);
		_objTower.SetActive(true);

		for (int i = 0; i < _objTower.transform.childCount; i++) {
			SkeletonGraphic _skeAnimation = _objTower.transform.GetChild(i).GetComponent<SkeletonGraphic>();
			if (_skeAnimation) {
				// Clearing track 0 stops the animation each child skeleton was playing there.
				_skeAnimation.AnimationState.ClearTrack(0);
			}
		}

		if( null != m_level ) {
			_TowerData _towerData = TowerInfoLoader.instance().get_data(_iteminfo.dicStat["tower"]);
			// Shows the tower's tier, for example "Lv.3".
			m_level.text = "Lv." + _towerData.nTier;
		}

		m_select.SetActive(false);
		m_cover.SetActive(false);
	}
}
