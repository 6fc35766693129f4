namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components
{
    // Marks the states that hold the Chidori in his hand (SasukeCast keeps it lit while one runs).
    public interface IChidoriState { }
}
