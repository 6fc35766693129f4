// Stand-in for the game's networking layer (RoR2.Networking): imported by the code, no member is used.
namespace RoR2.Networking
{
    public class NetworkManagerSystem : UnityEngine.MonoBehaviour { }
}
