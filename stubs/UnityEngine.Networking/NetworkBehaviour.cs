// Stand-in for Unity's networking layer (UnityEngine.Networking): one machine that is server and local player at once.
namespace UnityEngine.Networking
{
    public partial class NetworkBehaviour : MonoBehaviour { }
    public partial class NetworkIdentity : MonoBehaviour { }
    public partial class NetworkWriter { }
    public partial class NetworkReader { }
    public partial class NetworkServer { }
}
