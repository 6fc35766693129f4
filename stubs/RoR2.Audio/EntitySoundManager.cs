// Stand-in for the game's networked sounds (RoR2.Audio): imported by the code, no member is used.
namespace RoR2.Audio
{
    public static class EntitySoundManager { }
}
