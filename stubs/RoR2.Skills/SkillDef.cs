// Stand-in for the game's skill definitions (RoR2.Skills).
using UnityEngine;

namespace RoR2.Skills
{
    public partial class SkillDef : ScriptableObject { }
    public partial class SteppedSkillDef : SkillDef { }
    public partial class SkillFamily : ScriptableObject { }
}
