// Stand-in for the game's artifacts (RoR2.Artifacts): imported by the code, no member is used.
namespace RoR2.Artifacts
{
    public static class CommandArtifactManager { }
}
