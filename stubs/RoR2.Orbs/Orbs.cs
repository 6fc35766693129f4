// Stand-in for the game's orbs (RoR2.Orbs): imported by the code, no member is used.
namespace RoR2.Orbs
{
    public class OrbManager : UnityEngine.MonoBehaviour { }
}
