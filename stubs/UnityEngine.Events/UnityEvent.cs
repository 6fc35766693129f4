// Stand-in for Unity events (UnityEngine.Events): imported by the code, no member is used.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
