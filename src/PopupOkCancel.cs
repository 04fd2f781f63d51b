/*
 * Shows a shared OK or OK/Cancel message box and reports how it was closed. One instance registers
 * itself in Awake and is reached through instance(). Showing stores the caller, name and
 * callbacks, opens the box through PopupManager when present, turns on the blocker and scales the
 * box in. A button press shrinks the box, waits, closes it, and then either runs a stored delegate
 * or sends a message to the caller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupOkCancel : PopupBase 
{
	public GameObject	m_objPopupOk;
	public GameObject	m_objPopupOkCancel;
	public RawImage		m_blocker;

	public delegate void ClosedDelegate ();

	private static PopupOkCancel s_instance = null;
	public static PopupOkCancel instance(){ return s_instance; }

	private GameObject	m_objCurPopup = null;
	private GameObject	m_objCaller = null;
	private string		m_strName;
	public string getName(){ return m_strName; }
	private float		m_fInitalScale = 0.0f;
	private bool		m_isPrevEnabled = false;
	private ClosedDelegate m_callbackOK = null;
	private ClosedDelegate m_callbackCancel = null;
	
	public bool isOn(){ return m_objCurPopup != null; }
	public GameObject curPopup(){ return m_objCurPopup; }

	void Awake()
	{
		s_instance = this;
	}

	void Start () 
	{
	}

	void OnDestroy()
	{
		s_instance = null;
	}

	/// <summary>
	/// This overload clears both delegates, so the result reaches objCaller only through
	/// SendMessage.
	/// </summary>
	public void show_msg_popup( string strMsg, GameObject objCaller, bool withCancel, string strName = "", Transform _pos = null )
	{
		m_strName = strName;
		m_callbackOK = null;
		m_callbackCancel = null;

		GameObject popup = withCancel ? m_objPopupOkCancel : m_objPopupOk;
		if( PopupManager.instance() )
		{
			PopupManager.instance().on_add_popup( popup );
		}
		else
		{
			popup.SetActive(true);
		}

		if( _pos )
		{
			popup.transform.position = _pos.position;
		}
		else
		{
			popup.transform.localPosition = Vector3.zero;
		}

		Text txtMsg = popup.transform.Find("Image/txtMsg").GetComponent<Text>();
		txtMsg.text = strMsg;

		m_blocker.gameObject.SetActive(true);
		// Raycasting on CanvasPopup is switched on if it was off, so the box can receive taps; its
		// prior state is kept in m_isPrevEnabled.
		GraphicRaycaster raycaster = GameObject.Find("CanvasPopup").GetComponent<GraphicRaycaster>();
		m_isPrevEnabled = raycaster.enabled;
		if( !m_isPrevEnabled )
		{
			raycaster.enabled = true;
		}
		m_objCaller = objCaller;
		m_objCurPopup = popup;
		// The first box shown fixes the full scale, and both boxes then grow from 0.01 to it over
		// 0.3 s.
		if( m_fInitalScale < 0.00001f )
		{
			m_fInitalScale = popup.transform.transform.localScale.x;
		}
		Helper.tween_scale( popup.transform, 0.01f, m_fInitalScale, 0.3f, DG.Tweening.Ease.OutBack );
	}
	
	public void show_msg_popup( string strMsg, GameObject objCaller, bool withCancel, string strName, ClosedDelegate _ok, ClosedDelegate _cancel = null, Transform _pos = null )
	{
    m_strName = strName;
    m_callbackOK = _ok;
    m_callbackCancel = _cancel;

    GameObject popup = withCancel ? m_objPopupOkCancel : m_objPopupOk;

    if( PopupManager.instance() )
    {
      PopupManager.instance().on_add_popup( popup );
    }
    else
    {
      popup.SetActive(true);
    }

    if( _pos )
    {
      popup.transform.position = _pos.position;
    }
    else
    {
      popup.transform.localPosition = Vector3.zero;
    }

    Text txtMsg = popup.transform.Find("Image/txtMsg").GetComponent<Text>();
    txtMsg.text = strMsg;

    m_blocker.gameObject.SetActive(true);
    GraphicRaycaster raycaster = GameObject.Find("CanvasPopup").GetComponent<GraphicRaycaster>();
    m_isPrevEnabled = raycaster.enabled;
    if( !m_isPrevEnabled )
    {
      raycaster.enabled = true;
    }
    m_objCaller = objCaller;
    m_objCurPopup = popup;
    if( m_fInitalScale < 0.00001f )
    {
      m_fInitalScale = popup.transform.transform.localScale.x;
    }
    Helper.tween_scale( popup.transform, 0.01f, m_fInitalScale, 0.3f, DG.Tweening.Ease.OutBack );
  }
	
	/// <summary>
	/// A blocker tap closes only the OK-only box, as if OK were pressed; an OK/Cancel box ignores
	/// it.
	/// </summary>
	public void on_btn_blocker()
	{
		if( m_objCurPopup == m_objPopupOk )
		{
			on_btn_ok();
		}
	}

	public void on_btn_ok()
	{
		Helper.tween_scale( m_objCurPopup.transform, m_objCurPopup.transform.transform.localScale.x, 0.01f, 0.08f, DG.Tweening.Ease.Linear );
		// Stopping coroutines first means a second press replaces the earlier finalize, so only
		// one close runs.
		StopAllCoroutines();
		StartCoroutine( co_finalize_popup( true ) );
	}

	public void on_btn_cancel()
	{
		Helper.tween_scale( m_objCurPopup.transform, m_objCurPopup.transform.transform.localScale.x, 0.01f, 0.08f, DG.Tweening.Ease.Linear );
		StopAllCoroutines();
		StartCoroutine( co_finalize_popup( false ) );
	}

	IEnumerator co_finalize_popup( bool isOK )
	{
		// Waiting 0.1 s lets the 0.08 s shrink finish before the box is hidden.
		yield return new WaitForSeconds( 0.1f );

    if( PopupManager.instance() )
    {
      PopupManager.instance().on_close_one_popup( false );
    }

    if( m_objCurPopup )
    {
      m_objCurPopup.SetActive(false);
    }
    m_objCurPopup = null; 

    m_blocker.gameObject.SetActive(false);

    // The callbacks are cleared before either runs, so a popup that one opens keeps its own.
    ClosedDelegate callbackOK = m_callbackOK;
    ClosedDelegate callbackCancel = m_callbackCancel;
    m_callbackOK = null;
    m_callbackCancel = null;

    // When any delegate was given, the caller gets no message. For example, with only an OK
    // delegate, Cancel closes silently.
    if( callbackOK != null || callbackCancel != null )
    {
      if( isOK )
      {
        if( callbackOK != null )
        {
          callbackOK();
        }
      }
      else
      {
        if( callbackCancel != null )
        {
          callbackCancel();
        }
      }
    }
    else if( m_objCaller )
    {
      if( isOK )
      {
        m_objCaller.SendMessage("on_popup_closed_ok", SendMessageOptions.DontRequireReceiver);
      }
      else
      {
        m_objCaller.SendMessage("on_popup_closed_cancel", SendMessageOptions.DontRequireReceiver);
      }
    }
  }

	/// <summary>
	/// Closes at once with no animation, running the cancel delegate without clearing it.
	/// </summary>
	public void on_hide_popup()
	{
		if( m_callbackCancel != null )
		{
			m_callbackCancel();
		}
		if( m_objCurPopup )
		{
			if( PopupManager.instance() )
			{
				PopupManager.instance().on_close_one_popup( false );
			}
			m_objCurPopup.SetActive( false );
		}
		m_objCurPopup = null;
		m_blocker.gameObject.SetActive( false );
	}
}
