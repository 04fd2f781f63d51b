/// <summary>
/// The cannon of grade 3 and up (build_tower picks it for CT_3 and higher); it fires as the lower
/// grades do, with its own bullet from the data.
/// </summary>
public class CannonTower1 : CannonTower
{
}
