// Stand-in for the game (RoR2): the entity state machine that runs the states of a body.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class EntityStateMachine : MonoBehaviour { }
    public partial class GenericSkill : MonoBehaviour { }
    public partial class SkillLocator : MonoBehaviour { }
    public partial class InputBankTest : MonoBehaviour { }
    public partial class UnlockableDef : ScriptableObject { }
}
