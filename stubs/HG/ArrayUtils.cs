// Stand-in for the game's helper library (HG): imported by the code, no member is used.
namespace HG
{
    public static class ArrayUtils { }
}
