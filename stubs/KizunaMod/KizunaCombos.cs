// Stand-in for KizunaMod's combos: each combo's timeline and sizes, shared by both partners' parts, and its geometry.
using System.Collections.Generic;
using UnityEngine;

namespace KizunaMod
{
    public class KizunaCombo
    {
        public string name;
        public float duration, radius;
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public KizunaCombo(string name, float duration, float radius, params (string key, float value)[] values)
        {
            this.name = name; this.duration = duration; this.radius = radius;
            foreach (var (key, value) in values) this.values[key] = value;
        }

        public float this[string key] => values.TryGetValue(key, out var value) ? value
            : throw new KeyNotFoundException($"combo {name} has no value '{key}'");
    }

    public static class KizunaCombos
    {
        static readonly Dictionary<string, KizunaCombo> combos = new Dictionary<string, KizunaCombo>();
        public static void Add(KizunaCombo combo) => combos[combo.name] = combo;
        public static KizunaCombo Get(string name) => name != null && combos.TryGetValue(name, out var combo) ? combo : null;

        static KizunaCombos()
        {
            Add(new KizunaCombo("EntonRasenShuriken", 3.4f, 10f, ("damage", 8f), ("sphereShare", 0.4f), ("takaSide", 3f), ("standDistance", 6f),
                ("takaBack", 2f), ("eye", 0.4f), ("ignite", 1.2f), ("burst", 1.6f), ("explode", 2.8f)));
            Add(new KizunaCombo("HawkCrossCut", 3.2f, 10f, ("damage", 7f), ("backOffset", -2f), ("startBefore", 4f), ("flashB", 0.3f),
                ("cutCount", 8f), ("cuts", 0.6f), ("cutInterval", 0.12f), ("sheathe", 1.9f), ("cross", 2.3f), ("burst", 2.5f),
                ("endSide", 3f), ("endBefore", -5f), ("cutReach", 3.5f), ("cutDamage", 1.5f), ("cutRadius", 8f)));
            Add(new KizunaCombo("TeamSevenFuma", 3.4f, 10f, ("damage", 7f), ("takaSide", 3f), ("standDistance", 6f), ("eye", 0.3f),
                ("throw", 0.9f), ("split", 1.4f), ("hits", 1.6f), ("hitCount", 4f), ("hitInterval", 0.2f), ("hitRadius", 3f),
                ("hitDamage", 1f), ("fumaRadius", 6f), ("burst", 2.8f)));
            Add(new KizunaCombo("BlackKunai", 3.6f, 9f, ("damage", 7f), ("takaSide", 3f), ("standDistance", 6f), ("eye", 0.3f),
                ("ignite", 0.8f), ("release", 1f), ("stick", 1.3f), ("cuts", 1.5f), ("cutInterval", 0.15f), ("cutCount", 4f),
                ("end", 2.2f), ("pillar", 2.6f), ("burst", 3f), ("endSide", 3f), ("endBefore", -4f), ("cutReach", 3f),
                ("cutDamage", 1.2f), ("cutRadius", 5f)));
            Add(new KizunaCombo("Eclipse", 4f, 12f, ("damage", 8f), ("standSide", -3f), ("standDistance", 7f), ("eye", 0.3f),
                ("ignite", 1.2f), ("close", 1.8f), ("dark", 2.6f), ("burst", 3.4f), ("ringRadius", 10f), ("sunHeight", 8f), ("orbHeight", 2f)));
            Add(new KizunaCombo("KagutsuchiBlade", 3.8f, 10f, ("damage", 8f), ("takaSide", 3f), ("standDistance", 6f), ("takaBack", 2f),
                ("eye", 0.3f), ("ignite", 1f), ("slash1", 1.5f), ("slash2", 2f), ("cutDelay", 0.15f), ("stakes", 2.6f),
                ("burst", 3.1f), ("cutRadius", 6f), ("flameDamage", 1.5f)));
            Add(new KizunaCombo("MirrorAmaterasu", 4.2f, 10f, ("damage", 8f), ("takaSide", -3f), ("standDistance", 7f), ("eye", 0.3f),
                ("reflect", 0.9f), ("reflectGap", 0.1f), ("mirrors", 8f), ("beams", 1.9f), ("beamGap", 0.08f), ("beamTime", 0.5f),
                ("beamRadius", 3f), ("beamDamage", 0.8f), ("mirrorRadius", 9f), ("mirrorHeight", 3f), ("sphere", 2.8f),
                ("sphereHeight", 3f), ("burst", 3.6f)));
            Add(new KizunaCombo("UnquenchedFlames", 3.6f, 10f, ("damage", 7f), ("takaSide", -3f), ("standDistance", 6f), ("eye", 0.3f),
                ("ignite", 1f), ("flames", 1.4f), ("flameCount", 6f), ("flameInterval", 0.15f), ("flameRadius", 3f),
                ("flameDamage", 0.8f), ("burst", 3f)));
        }

        static Vector3 Around(Vector3 center, Vector3 forward, float degrees, float distance, float height) =>
            center + Quaternion.AngleAxis(degrees, Vector3.up) * forward * distance + Vector3.up * height;

        // Cut k ends on alternate sides of the foe, turning a little further round with each cut.
        public static Vector3 HawkCutEnd(KizunaCombo combo, Vector3 target, Vector3 forward, int k) =>
            Around(target, forward, 90f * (k % 2 == 0 ? -1 : 1) + 180f * k / Mathf.Max(1f, combo["cutCount"]), combo["cutRadius"], 0);

        // Cut k: a stance on the ring of the cut radius, half a turn on from the cut before.
        public static Vector3 BlackKunaiCut(KizunaCombo combo, Vector3 target, Vector3 forward, int k) =>
            Around(target, forward, 90f + 180f * k + 360f * k / Mathf.Max(1f, combo["cutCount"] * 2f), combo["cutRadius"], 0);

        // Orb k of nine on the ring; a negative height takes the combo's orb height.
        public static Vector3 EclipseOrb(KizunaCombo combo, Vector3 target, Vector3 forward, int k, float height) =>
            Around(target, forward, 40f * k, combo["ringRadius"], height < 0 ? combo["orbHeight"] : height);

        public static int AmaterasuMirrorCount(KizunaCombo combo) => Mathf.RoundToInt(combo["mirrors"]);
        public static float AmaterasuBeam(KizunaCombo combo, int i) => combo["beams"] + combo["beamGap"] * i;
        public static Vector3 AmaterasuMirror(KizunaCombo combo, Vector3 target, Vector3 forward, int i) =>
            Around(target, forward, 360f * i / Mathf.Max(1, AmaterasuMirrorCount(combo)), combo["mirrorRadius"], combo["mirrorHeight"]);
    }
}
