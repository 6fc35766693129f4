// Stand-in for the game's entity states (EntityStates): the base states that the mod's skill states derive from.
namespace EntityStates
{
    public partial class EntityState { }
    public partial class BaseState : EntityState { }
    public partial class BaseSkillState : BaseState { }
    public partial class GenericCharacterMain : BaseState { }
}
