using UnityEngine;

/// <summary>
/// The battle's "new monster" panel; KgGameLogic only keeps a reference to it.
/// </summary>
public class NewMonList : MonoBehaviour
{
}
