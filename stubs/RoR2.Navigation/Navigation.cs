// Stand-in for the game's navigation graphs (RoR2.Navigation): imported by the code, no member is used.
namespace RoR2.Navigation
{
    public class NodeGraph : UnityEngine.ScriptableObject { }
}
