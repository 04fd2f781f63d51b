/*
 * Shows a newly gained mercenary while the game is paused: enabling hides the tutorial, clears the
 * play selection and pauses game logic, and disabling resumes it. set_key loads the unit's Spine
 * avatar under a D-prefixed two-digit key, collects its tappable motions, starts a looping idle
 * and sets the name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;

public class PopupNewMercenary : PopupBase 
{
	public SkeletonGraphic m_spineMon;
	public Text m_nameMon;
	public Text m_descriptionMon;

	private string m_key;
	private int m_honIndex;

	private List<string> m_listHonMotion = new List<string>();

	void OnEnable()
	{
		on_pause();
	}

	void OnDisable()
	{
		on_play();
	}

	public void set_key( int _index )
	{
		m_honIndex = _index;
		update_hon();
	}

	public void on_pause()
	{
		TutorialProc.instance().hide();
		KgGameLogic.instance().m_scenePlay.clear_selected();
		KgGameLogic.instance().pause();
	}

	public void on_play()
	{
		KgGameLogic.instance().resume();
	}
	
	public void on_btn_mon_clicked()
	{
		// Plays one random motion once, then queues a looping idle so the avatar settles back.
		int motionIndex = Random.Range(0, m_listHonMotion.Count);
		m_spineMon.AnimationState.SetAnimation(0, m_listHonMotion[motionIndex], false);
		m_spineMon.AnimationState.AddAnimation(0, "idle", true, 0f);
	}

	void update_hon()
	{
    string key = string.Format("D{0:D2}", m_honIndex);
    m_spineMon.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", key, "/Warrior/");
    m_spineMon.Initialize(true);

    //motion
    m_listHonMotion.Clear();
    ExposedList<Spine.Animation> listAnim = m_spineMon.SkeletonData.Animations;
    for (int i = 0; i < listAnim.Count; i++)
    {
      Spine.Animation animation = listAnim.Items[i];
      if (animation.Name == "idle" || animation.Name == "death" || animation.Name == "revive")
      {
        continue;
      }
      m_listHonMotion.Add(animation.Name);
    }
    m_spineMon.AnimationState.SetAnimation(0, "idle", true);
    m_nameMon.text = LocalTextLoader.instance().get_string("Mercenary" + m_honIndex + ".name");
  }
}
