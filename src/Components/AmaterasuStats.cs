/*
 * Adds up plain and intensity-grown burn damage, the strongest intensity seen and the number of
 * leaps carrying intensity. Report turns these into one line and resets them.
 */
using UnityEngine;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Components;

// how far the flames grew since the last report
public static class AmaterasuStats
{
    static float plain;
    static float grown;
    static float strongest;
    static int heirs;

    public static void Tick(float damage, float intensity)
    {
        plain += damage;
        grown += damage * intensity;
        strongest = Mathf.Max(strongest, intensity);
    }

    public static void Heirs(int count) => heirs += count;

    // one report line, then the counters start over
    public static string Report()
    {
        // For example, plain 100 and grown 25 read as +25%. Max(1, plain) avoids dividing by zero
        // when nothing ticked.
        string line = "\n    flames grown: +" + (100f * grown / Mathf.Max(1f, plain)).ToString("0")
            + "% burn on average (before crits), strongest +" + (100f * strongest).ToString("0")
            + "%, " + heirs + " flames leapt on grown;";
        plain = grown = strongest = 0f;
        heirs = 0;
        return line;
    }
}
