// Stand-in for DOTween's plug-in options (DG.Tweening.Plugins.Options): the settings a vector tween carries.
namespace DG.Tweening.Plugins.Options
{
	public struct VectorOptions
	{
		public bool snapping;
	}
}
