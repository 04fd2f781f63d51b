using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A card showing an item or unit: its icon, and as the init asks its name, level or count. A unit
/// the player does not own (level 0) shows a grey icon.
/// </summary>
public class ItemCard : MonoBehaviour {
	public RawImage m_rawIcon;
	public Text m_txtName;
	public Text m_txtLevel;
	public Text m_txtCount;

	public void init(int _id, string _type)
	{
		set_icon(_id, _type, true);
		set_text(m_txtName, null);
		set_text(m_txtLevel, null);
		set_text(m_txtCount, null);
	}

	public void init(ItemUserData _item)
	{
		set_icon(_item.id, _item.type, true);
		set_text(m_txtName, null);
		set_text(m_txtLevel, null);
		set_text(m_txtCount, "x" + _item.cnt);
	}

	public void init(UnitUserData _unit)
	{
		set_icon(_unit.id, _unit.type, _unit.gLv > 0);
		set_text(m_txtName, null);
		set_text(m_txtLevel, "Lv." + _unit.gLv);
		set_text(m_txtCount, null);
	}

	public void init_hon_with_name(UnitUserData _hon)
	{
		init(_hon);
		set_text(m_txtName, LocalTextLoader.instance().get_item_name(_hon.id.ToString(), _hon.type));
	}

	// Item art is under 03_Item, unit portraits under Picture. Monsters have no item row; their
	// picture is their hon's, Icon_mon<id>.
	void set_icon(int _id, string _type, bool _owned)
	{
		string pic = _type == "Monster" ? "Icon_mon" + _id : ItemInfoLoader.instance().find_item_by_id(_id, _type).strPicFile;
		Texture tex = BundleManager.instance().load_resource<Texture>("image", pic, "/03_Item/");
		if (tex == null) {
			tex = BundleManager.instance().load_resource<Texture>("image", pic, "/Picture/");
		}
		m_rawIcon.texture = tex;
		m_rawIcon.color = _owned ? Color.white : Color.gray;
	}

	void set_text(Text _text, string _value)
	{
		_text.gameObject.SetActive(_value != null);
		if (_value != null) {
			_text.text = _value;
		}
	}
}
