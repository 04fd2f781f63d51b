// Stand-in for spine-unity (namespace Spine.Unity): SkeletonDataAsset read from a small JSON beside the game's resources, and the SkeletonAnimation / SkeletonGraphic components that play it on game time.
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Spine.Unity
{
	/// <summary>Resources.Load&lt;SkeletonDataAsset&gt;(path) reads &lt;Resources root&gt;/&lt;path&gt;.skel.json (format: SkeletonData.parse); without that file the skeleton has no animations.</summary>
	public class SkeletonDataAsset : ScriptableObject
	{
		SkeletonData m_data = SkeletonData.s_empty;

		public SkeletonData GetSkeletonData(bool quiet) { return m_data; }

#pragma warning disable CA2255
		[ModuleInitializer]
		internal static void register()
		{
			StandIn.Placeholders.s_makers[typeof(SkeletonDataAsset)] = path =>
			{
				string f = Path.Combine(Resources.root(), path + ".skel.json");
				return new SkeletonDataAsset { m_data = File.Exists(f) ? SkeletonData.parse(File.ReadAllText(f)) : SkeletonData.s_empty };
			};
		}
#pragma warning restore CA2255

		// A component's state is its own: a copy made by Instantiate starts a fresh one.
		internal static AnimationState state_of(object owner, SkeletonDataAsset asset, ref AnimationState state, ref Skeleton skeleton)
		{
			if (state == null || state.m_owner != owner)
			{
				state = new AnimationState(asset != null ? asset.m_data : SkeletonData.s_empty, owner);
				skeleton = new Skeleton();
			}
			return state;
		}
	}

	public class SkeletonAnimation : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		public float timeScale = 1f;
		AnimationState m_state;
		Skeleton m_skeleton;

		public AnimationState state { get { return SkeletonDataAsset.state_of(this, skeletonDataAsset, ref m_state, ref m_skeleton); } }
		public Skeleton skeleton { get { SkeletonDataAsset.state_of(this, skeletonDataAsset, ref m_state, ref m_skeleton); return m_skeleton; } }

		void Update() { state.Update(Time.deltaTime * timeScale); }
	}

	public class SkeletonGraphic : UnityEngine.UI.Graphic
	{
		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName;
		AnimationState m_state;
		Skeleton m_skeleton;

		public SkeletonData SkeletonData { get { return skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : null; } }
		public AnimationState AnimationState { get { return SkeletonDataAsset.state_of(this, skeletonDataAsset, ref m_state, ref m_skeleton); } }
		public Skeleton Skeleton { get { SkeletonDataAsset.state_of(this, skeletonDataAsset, ref m_state, ref m_skeleton); return m_skeleton; } }

		public void Initialize(bool overwrite)
		{
			if (overwrite) m_state = null;
			SkeletonDataAsset.state_of(this, skeletonDataAsset, ref m_state, ref m_skeleton);
		}

		void Update() { AnimationState.Update(Time.deltaTime); }
	}
}
