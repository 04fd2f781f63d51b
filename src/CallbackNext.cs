using UnityEngine;

/// <summary>
/// Runs on a popup ScenePlay.show_popup is about to open, before it is shown.
/// </summary>
public delegate void CallbackNext(Transform _popup);
