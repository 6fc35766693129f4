// Stand-in for the game (RoR2): the character body, its buffs and its stats.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class CharacterBody : NetworkBehaviour { }
    public partial class HealthComponent : NetworkBehaviour { }
    public partial class CharacterMaster : NetworkBehaviour { }
    public partial class CharacterMotor : NetworkBehaviour { }
    public partial class CharacterDirection : NetworkBehaviour { }
    public partial class HurtBox : MonoBehaviour { }
    public partial class TeamComponent : NetworkBehaviour { }
    public partial class ModelLocator : MonoBehaviour { }
    public partial class CharacterModel : MonoBehaviour { }
    public partial class DamageInfo { }
    public partial class DamageReport { }
    public partial class BuffDef : ScriptableObject { }
    public partial class ItemDef : ScriptableObject { }
}
