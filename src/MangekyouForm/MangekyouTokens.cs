/*
 * Registers the display text for the Mangekyou form and its four skills, in English and in
 * Spanish, under one shared token prefix. Init runs AddEnglish and then AddSpanish. Each
 * description is joined from MangekyouStaticValues at the moment Init runs, so the numbers shown
 * follow the constants. P turns coefficients into whole percentages. Spanish text goes through the
 * AddSpanish overload, which registers the same string for every code in spanishLanguages.
 */
using SasukeMangekyouMod.Modules;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm
{
    public static class MangekyouTokens
    {
        /// <summary>
        /// Each Spanish token is added once per code here, so both codes get identical text, and
        /// adding a code here covers every Spanish entry.
        /// </summary>
        private static readonly string[] spanishLanguages = { "es-419", "es-ES" };

        /// <summary>
        /// Turns a coefficient into whole-percent text: 1.5 gives "150", 0.15 gives "15" and 0.3
        /// gives "30". The "0" format rounds to an integer and adds no percent sign, so callers
        /// append it.
        /// </summary>
        private static string P(float coefficient) { return (100f * coefficient).ToString("0"); }

        public static void Init()
        {
            AddEnglish();
            AddSpanish();
        }

        private static void AddEnglish()
        {
            // Keys are this prefix plus a suffix. AddSpanish uses the same prefix and suffixes, so
            // both languages fill the same keys.
            const string p = "QUANENIA_SASUKEMANGEKYOU_";

            // English entries use the two-argument Language.Add with no language code, unlike the
            // Spanish ones.
            Language.Add(p + "MANGEKYOU_NAME", "Awakened Mangekyo");
            // With the current constants this reads 25% to enter, a dodge every 3s, 15% faster, a
            // 5% drain and 6s of blur. The X key and the faster drain are fixed words, not values.
            Language.Add(p + "MANGEKYOU_DESCRIPTION",
                "From " + MangekyouStaticValues.enterThreshold.ToString("0") + "% of the gauge. " +
                "You <style=cIsDamage>mark whatever you look at</style>, your <style=cIsUtility>precognition</style> dodges a hit every " +
                MangekyouStaticValues.precognitionCooldown.ToString("0") + "s, and you're " + P(MangekyouStaticValues.moveSpeedBonus) + "% faster. " +
                "The gauge drains " + MangekyouStaticValues.drainPerSecond.ToString("0") +
                "% a second, faster as you use the eye. Turn back with X" +
                ": what's left <style=cIsDamage>stokes your black flames</style>. Burn it out and your <style=cIsHealth>sight blurs for " +
                MangekyouStaticValues.blindDuration.ToString("0") + "s</style>.");

            Language.Add(p + "MANGEKYOU_PRIMARY_NAME", "Mangekyo Kusanagi");
            // Renders 3 cuts at 150% each and a dive of 400% in 6m. finisherSlashes is an int and
            // is joined without a format.
            Language.Add(p + "MANGEKYOU_PRIMARY_DESCRIPTION",
                "<style=cIsUtility>Agile.</style> Five quicker blows; with the last you sheathe the sword and " +
                MangekyouStaticValues.finisherSlashes + " cuts land for <style=cIsDamage>" + P(MangekyouStaticValues.finisherSlashDamageCoefficient) +
                "%</style> each, setting <style=cIsDamage>marked enemies alight</style>. " +
                "In the air, looking down, a dive for <style=cIsDamage>" + P(MangekyouStaticValues.diveDamageCoefficient) + "%</style> in " +
                MangekyouStaticValues.diveRadius.ToString("0") + "m.");

            Language.Add(p + "MANGEKYOU_SECONDARY_NAME", "Genjutsu: Sharingan");
            // Renders up to 6 targets, 3s, +30% and a cost of 10%.
            Language.Add(p + "MANGEKYOU_SECONDARY_DESCRIPTION",
                "The enemy at your crosshair and the marked ones in sight (up to " + MangekyouStaticValues.genjutsuMaxTargets +
                ") are <style=cIsUtility>paralyzed for " + MangekyouStaticValues.genjutsuDuration.ToString("0") +
                "s</style> (bosses: slowed) and take <style=cIsDamage>+" + P(MangekyouStaticValues.genjutsuDamageBonus) +
                "%</style> from you. Costs " + MangekyouStaticValues.genjutsuGaugeCost.ToString("0") + "% of the gauge.");

            Language.Add(p + "MANGEKYOU_UTILITY_NAME", "Shunshin: Execution");
            // Renders 25m, 400% and 2 charges. The word "double" is written out and does not
            // follow executionTrappedMultiplier.
            Language.Add(p + "MANGEKYOU_UTILITY_DESCRIPTION",
                "Appear behind the marked enemy nearest your crosshair (" + MangekyouStaticValues.executionRange.ToString("0") +
                "m) and cut it: <style=cIsDamage>" + P(MangekyouStaticValues.executionDamageCoefficient) +
                "%</style>, double if paralyzed. <style=cIsDamage>A kill gives the charge back.</style> " +
                MangekyouStaticValues.executionCharges + " charges.");

            Language.Add(p + "MANGEKYOU_SPECIAL_NAME", "Amaterasu: Unbounded Gaze");
            // Renders a 3s hold, 10% of the gauge a second and 12 flames.
            Language.Add(p + "MANGEKYOU_SPECIAL_DESCRIPTION",
                "<style=cIsDamage>Ignite.</style> Tap: Amaterasu. <style=cIsUtility>Hold</style> (up to " +
                MangekyouStaticValues.stareMaxHold.ToString("0") + "s): whatever you look at burns, for " +
                MangekyouStaticValues.stareGaugePerSecond.ToString("0") + "% of the gauge a second. Up to " +
                MangekyouStaticValues.formFlameLimit + " flames while awakened.");
        }

        /// <summary>
        /// Mirrors AddEnglish key for key with the same constants. A value added to one language's
        /// text has to be added to the other by hand.
        /// </summary>
        private static void AddSpanish()
        {
            const string p = "QUANENIA_SASUKEMANGEKYOU_";

            AddSpanish(p + "MANGEKYOU_NAME", "Mangekyō despierto");
            // The Spanish text puts a space before units (" s", " m"), where the English does not.
            AddSpanish(p + "MANGEKYOU_DESCRIPTION", "Desde el " + MangekyouStaticValues.enterThreshold.ToString("0") + "% de la barra. <style=cIsDamage>Marcas todo lo que miras</style>, tu <style=cIsUtility>precognición</style> esquiva un golpe cada " +
                MangekyouStaticValues.precognitionCooldown.ToString("0") + " s y vas un " + P(MangekyouStaticValues.moveSpeedBonus) + "% más rápido. " +
                "La barra baja un " + MangekyouStaticValues.drainPerSecond.ToString("0") + "% por segundo, más si usas el ojo. Vuelve con X" +
                ": lo que quede <style=cIsDamage>aviva tus llamas negras</style>. Si la vacías, <style=cIsHealth>vista nublada " +
                MangekyouStaticValues.blindDuration.ToString("0") + " s</style>.");

            AddSpanish(p + "MANGEKYOU_PRIMARY_NAME", "Kusanagi del Mangekyō");
            AddSpanish(p + "MANGEKYOU_PRIMARY_DESCRIPTION", "<style=cIsUtility>Ágil.</style> Cinco golpes más rápidos; en el último envainas y caen " +
                MangekyouStaticValues.finisherSlashes + " cortes de <style=cIsDamage>" + P(MangekyouStaticValues.finisherSlashDamageCoefficient) + "%</style> que <style=cIsDamage>prenden a los marcados</style>. " +
                "En el aire, mirando abajo, un picado de <style=cIsDamage>" + P(MangekyouStaticValues.diveDamageCoefficient) + "%</style> en " + MangekyouStaticValues.diveRadius.ToString("0") + " m.");

            AddSpanish(p + "MANGEKYOU_SECONDARY_NAME", "Genjutsu: Sharingan");
            AddSpanish(p + "MANGEKYOU_SECONDARY_DESCRIPTION", "El enemigo de tu mira y los marcados a la vista (hasta " + MangekyouStaticValues.genjutsuMaxTargets +
                ") quedan <style=cIsUtility>paralizados " + MangekyouStaticValues.genjutsuDuration.ToString("0") +
                " s</style> (los jefes, ralentizados) y reciben <style=cIsDamage>+" + P(MangekyouStaticValues.genjutsuDamageBonus) +
                "%</style> de ti. Cuesta un " + MangekyouStaticValues.genjutsuGaugeCost.ToString("0") + "% de la barra.");

            AddSpanish(p + "MANGEKYOU_UTILITY_NAME", "Shunshin: Ejecución");
            AddSpanish(p + "MANGEKYOU_UTILITY_DESCRIPTION", "Apareces tras el marcado más cercano a tu mira (" +
                MangekyouStaticValues.executionRange.ToString("0") + " m) y lo cortas: <style=cIsDamage>" + P(MangekyouStaticValues.executionDamageCoefficient) +
                "%</style>, el doble si está paralizado. <style=cIsDamage>Si muere, recuperas la carga.</style> " + MangekyouStaticValues.executionCharges + " cargas.");

            AddSpanish(p + "MANGEKYOU_SPECIAL_NAME", "Amaterasu: mirada sin límite");
            AddSpanish(p + "MANGEKYOU_SPECIAL_DESCRIPTION", "<style=cIsDamage>Prende fuego.</style> Pulsada: Amaterasu. <style=cIsUtility>Mantenida</style> (hasta " +
                MangekyouStaticValues.stareMaxHold.ToString("0") + " s): arde todo lo que miras, a un " + MangekyouStaticValues.stareGaugePerSecond.ToString("0") +
                "% de la barra por segundo. Despierto, hasta " + MangekyouStaticValues.formFlameLimit + " llamas.");
        }

        /// <summary>
        /// Registers the text under every code in spanishLanguages using the three-argument
        /// Language.Add. The order of the codes does not affect the text.
        /// </summary>
        private static void AddSpanish(string token, string text)
        {
            for (int i = 0; i < spanishLanguages.Length; i++)
                Language.Add(token, text, spanishLanguages[i]);
        }
    }
}
