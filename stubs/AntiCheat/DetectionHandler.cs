// Stands in for the anti-cheat plug-in's detection callback type (ObscuredPrefs.onAlterationDetected and kin).
namespace CodeStage.AntiCheat.Detectors
{
	public delegate void DetectionHandler();
}
