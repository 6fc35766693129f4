/*
 * Registers the character's display text under one token prefix in English and in two Spanish
 * locales. Each description builds its numbers from SasukeStaticValues at registration time, so a
 * balance change updates the text, but only when Init runs again. AddEnglish and AddSpanish hold
 * matching token sets. English text goes through the two-argument Language.Add. Spanish text goes
 * through a helper that writes each token once per Spanish locale code. Pct turns damage
 * coefficients into whole percentages.
 */
using System;
using SasukeMangekyouMod.Modules;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    public static class SasukeTokens
    {
        /// <summary>
        /// English is added first, then Spanish. Each Spanish token gets its own language code, so
        /// the order does not decide which text wins.
        /// </summary>
        public static void Init()
        {
            AddEnglish();
            AddSpanish();
        }

        private static void AddEnglish()
        {
            // The prefix plus suffix must match the tokens other code asks for. For example,
            // prefix plus SKIN_PONCHO_NAME gives the name token SasukeSkins passes for the poncho
            // skin.
            string prefix = "QUANENIA_SASUKEMANGEKYOU_";
            // Each tip ends with Z + Z, which leaves a blank line between tips in the description.
            string Z = Environment.NewLine;
            // The color tag after the first sentence tints all the tips that follow it.
            string desc = "Taka Sasuke reads every move with his Sharingan: he cuts in, steps aside at the last instant, and burns down whatever he has marked.<color=#CCD3E0>" + Z + Z
                            + "< ! > Every enemy you hurt is marked (a red tomoe). Amaterasu sets alight the one at your crosshair and the marked ones in sight." + Z + Z
                            + "< ! > The black flames never go out and leap to the next enemy. Every hit on what burns makes its flame stronger, with no limit." + Z + Z
                            + "< ! > Shunshin right as an attack lands: a perfect dodge gives the charge back and a sure crit." + Z + Z
                            + "< ! > Hold Chidori to draw Chidori-to, which cuts through everything." + Z + Z
                            + "< ! > The Susanoo's ribcage saves you once from a hit that would leave you nearly dead." + Z + Z
                            + "< ! > Chakra control: hold Jump against a wall to run on it." + Z + Z
                            + "< ! > Precise hits, perfect dodges and kills fill your Mangekyo: press X to awaken it. Close it with X before it burns out, or your sight blurs." + Z + Z;

            Language.Add(prefix + "NAME", "Sasuke (Taka)");
            Language.Add(prefix + "DESCRIPTION", desc);
            Language.Add(prefix + "SUBTITLE", "The Avenger of the Mangekyo");
            Language.Add(prefix + "LORE", "He killed his brother and learned the truth too late. Now he wears the clouds of the Akatsuki and his brother's eyes burn in his own: whatever they look at, the black flames take.");
            Language.Add(prefix + "OUTRO_FLAVOR", "..and so he left, his hatred still burning.");
            Language.Add(prefix + "OUTRO_FAILURE", "..and so he vanished, his revenge unfinished.");

            Language.Add(prefix + "SKIN_PONCHO_NAME", "Poncho");

            Language.Add(prefix + "PASSIVE_NAME", "Mangekyo Sharingan");
            // A percentage field is multiplied by 100 and formatted with "0". Traced: 0.3 * 100
            // gives "30% health", 0.20 * 100 gives "+20%", and 2f and 45f print as "2" and "45".
            Language.Add(prefix + "PASSIVE_DESCRIPTION",
                $"<style=cIsHealing>Susanoo</style>: a hit that would leave you under <style=cIsHealth>{SasukeStaticValues.susanooHealthThreshold * 100f:0}% health</style> is blocked and you're <style=cIsUtility>invulnerable for {SasukeStaticValues.susanooDuration:0}s</style> (recharges in {SasukeStaticValues.susanooCooldown:0}s). " +
                $"<style=cIsDamage>Sharingan</style>: every enemy you hurt is <style=cIsDamage>marked</style> for {SasukeStaticValues.markDuration:0}s and takes <style=cIsDamage>+{SasukeStaticValues.markedJutsuDamageBonus * 100f:0}%</style> from your Chidori and Amaterasu.");

            Language.Add(prefix + "PRIMARY_KUSANAGI_NAME", "Kusanagi");
            // The jab at 1.6 gives "160%" and the cuts at 1.0 give "2x100%". The finisher at 3.5
            // gives "350%". The stun chance is already a percentage, so it is formatted without
            // Pct and prints "30%". The dive at 3 gives "300%" in "5m".
            Language.Add(prefix + "PRIMARY_KUSANAGI_DESCRIPTION", $"<style=cIsUtility>Agile.</style> A jab for <style=cIsDamage>{Pct(SasukeStaticValues.kusanagiJabDamageCoefficient)}%</style>, cuts and kicks for <style=cIsDamage>2x{Pct(SasukeStaticValues.kusanagiDamageCoefficient)}%</style> and a Chidori cut for <style=cIsDamage>{Pct(SasukeStaticValues.kusanagiFinisherDamageCoefficient)}%</style> ({SasukeStaticValues.kusanagiFinisherStunChance:0}% to stun). " +
                $"In the air, looking down, a lightning dive: <style=cIsDamage>{Pct(SasukeStaticValues.diveDamageCoefficient)}%</style> in {SasukeStaticValues.diveRadius:0}m.");

            Language.Add(prefix + "SECONDARY_CHIDORI_NAME", "Chidori");
            // chidoriRadius has no format specifier, so it prints with its decimals using the
            // current culture: "3.5m" in English, but possibly "3,5m" where the culture uses a
            // decimal comma. The dash distances use "0" and print "14m" and "20m".
            Language.Add(prefix + "SECONDARY_CHIDORI_DESCRIPTION", $"<style=cIsDamage>Stunning.</style> Charge up to {SasukeStaticValues.chidoriDashDistance:0}m: <style=cIsDamage>{Pct(SasukeStaticValues.chidoriDamageCoefficient)}%</style> in {SasukeStaticValues.chidoriRadius}m. " +
                $"Hold for <style=cIsUtility>Chidori-to</style>: {SasukeStaticValues.chidoriBladeDashDistance:0}m cutting through every enemy for <style=cIsDamage>{Pct(SasukeStaticValues.chidoriBladeDamageCoefficient)}%</style>.");

            Language.Add(prefix + "UTILITY_SHUNSHIN_NAME", "Shunshin");
            // shunshinCharges is an int and prints as "2" with no format.
            Language.Add(prefix + "UTILITY_SHUNSHIN_DESCRIPTION", $"Step {SasukeStaticValues.shunshinDistance:0}m, <style=cIsUtility>invulnerable</style>. {SasukeStaticValues.shunshinCharges} charges. " +
                $"<style=cIsDamage>Perfect dodge</style>: if an attack would have hit you, the charge comes back and your next hit is a <style=cIsDamage>sure crit</style>.");

            Language.Add(prefix + "SPECIAL_AMATERASU_NAME", "Amaterasu");
            // Traced: an intensity of 0.03 gives "+3%", a burn of 1.9 gives "190% a second", and
            // the hit at 1 gives "100%". amaterasuMaxFlames prints as "5".
            Language.Add(prefix + "SPECIAL_AMATERASU_DESCRIPTION", $"<style=cIsDamage>Ignite.</style> The enemy you look at and the marked ones in sight burn: <style=cIsDamage>{Pct(SasukeStaticValues.amaterasuHitDamageCoefficient)}%</style>, then <style=cIsDamage>{Pct(SasukeStaticValues.amaterasuBurnDamageCoefficient)}% a second</style> until they die; then the flames leap on. " +
                $"Every hit of yours on a burning enemy: <style=cIsDamage>+{Pct(SasukeStaticValues.amaterasuIntensityPerHit)}%</style> burn, no limit. Up to {SasukeStaticValues.amaterasuMaxFlames} flames at once.");
        }

        /// <summary>
        /// This method mirrors AddEnglish token for token and builds the same numbers in the same
        /// way. Only the wording changes, and the units are written with a space, as in "5 m".
        /// </summary>
        private static void AddSpanish()
        {
            string prefix = "QUANENIA_SASUKEMANGEKYOU_";
            string Z = Environment.NewLine;
            string desc = "Sasuke de Taka lee cada movimiento con su Sharingan: entra cortando, se aparta en el último instante y quema todo lo que ha marcado.<color=#CCD3E0>" + Z + Z
                            + "< ! > Cada enemigo al que hieres queda marcado (un tomoe rojo). Amaterasu prende al de tu mira y a los marcados a la vista." + Z + Z
                            + "< ! > Las llamas negras no se apagan y saltan al siguiente enemigo. Cada golpe a lo que arde hace su llama más fuerte, sin límite." + Z + Z
                            + "< ! > Usa el Shunshin justo cuando un ataque te va a dar: la esquiva perfecta te devuelve la carga y un crítico seguro." + Z + Z
                            + "< ! > Mantén el Chidori para el Chidori-tō, que atraviesa todo." + Z + Z
                            + "< ! > El costillar del Susanoo te salva una vez de un golpe que te dejaría casi muerto." + Z + Z
                            + "< ! > Control del chakra: mantén Saltar contra una pared para correr por ella." + Z + Z
                            + "< ! > Los golpes precisos, las esquivas perfectas y las bajas llenan tu Mangekyō: pulsa X para despertarlo. Ciérralo con X antes de que se vacíe, o se te nublará la vista." + Z + Z;

            // These calls go to the two-argument AddSpanish overload. That overload writes each
            // token once for every code in spanishLanguages.
            AddSpanish(prefix + "NAME", "Sasuke (Taka)");
            AddSpanish(prefix + "DESCRIPTION", desc);
            AddSpanish(prefix + "SUBTITLE", "El vengador del Mangekyō");
            AddSpanish(prefix + "LORE", "Mató a su hermano y supo la verdad demasiado tarde. Ahora viste las nubes de Akatsuki y los ojos de su hermano arden en los suyos: lo que miran, lo toman las llamas negras.");
            AddSpanish(prefix + "OUTRO_FLAVOR", "..y así se fue, con su odio aún ardiendo.");
            AddSpanish(prefix + "OUTRO_FAILURE", "..y así desapareció, con su venganza a medias.");

            AddSpanish(prefix + "SKIN_PONCHO_NAME", "Poncho");

            AddSpanish(prefix + "PASSIVE_NAME", "Mangekyō Sharingan");
            AddSpanish(prefix + "PASSIVE_DESCRIPTION",
                $"<style=cIsHealing>Susanoo</style>: un golpe que te dejaría bajo el <style=cIsHealth>{SasukeStaticValues.susanooHealthThreshold * 100f:0}% de vida</style> se bloquea y quedas <style=cIsUtility>invulnerable {SasukeStaticValues.susanooDuration:0} s</style> (se recarga en {SasukeStaticValues.susanooCooldown:0} s). " +
                $"<style=cIsDamage>Sharingan</style>: cada enemigo al que hieres queda <style=cIsDamage>marcado</style> {SasukeStaticValues.markDuration:0} s y recibe <style=cIsDamage>+{SasukeStaticValues.markedJutsuDamageBonus * 100f:0}%</style> de tu Chidori y tu Amaterasu.");

            AddSpanish(prefix + "PRIMARY_KUSANAGI_NAME", "Kusanagi");
            AddSpanish(prefix + "PRIMARY_KUSANAGI_DESCRIPTION", $"<style=cIsUtility>Ágil.</style> Un puñetazo de <style=cIsDamage>{Pct(SasukeStaticValues.kusanagiJabDamageCoefficient)}%</style>, tajos y patadas de <style=cIsDamage>2x{Pct(SasukeStaticValues.kusanagiDamageCoefficient)}%</style> y un tajo con Chidori de <style=cIsDamage>{Pct(SasukeStaticValues.kusanagiFinisherDamageCoefficient)}%</style> ({SasukeStaticValues.kusanagiFinisherStunChance:0}% de aturdir). " +
                $"En el aire, mirando abajo, un picado de rayo: <style=cIsDamage>{Pct(SasukeStaticValues.diveDamageCoefficient)}%</style> en {SasukeStaticValues.diveRadius:0} m.");

            AddSpanish(prefix + "SECONDARY_CHIDORI_NAME", "Chidori");
            AddSpanish(prefix + "SECONDARY_CHIDORI_DESCRIPTION", $"<style=cIsDamage>Aturde.</style> Embistes hasta {SasukeStaticValues.chidoriDashDistance:0} m: <style=cIsDamage>{Pct(SasukeStaticValues.chidoriDamageCoefficient)}%</style> en {SasukeStaticValues.chidoriRadius} m. " +
                $"Mantenlo para el <style=cIsUtility>Chidori-tō</style>: {SasukeStaticValues.chidoriBladeDashDistance:0} m que atraviesan a todos los enemigos con <style=cIsDamage>{Pct(SasukeStaticValues.chidoriBladeDamageCoefficient)}%</style>.");

            AddSpanish(prefix + "UTILITY_SHUNSHIN_NAME", "Shunshin");
            AddSpanish(prefix + "UTILITY_SHUNSHIN_DESCRIPTION", $"Un paso de {SasukeStaticValues.shunshinDistance:0} m, <style=cIsUtility>invulnerable</style>. {SasukeStaticValues.shunshinCharges} cargas. " +
                $"<style=cIsDamage>Esquiva perfecta</style>: si un ataque te iba a dar, recuperas la carga y tu siguiente golpe es <style=cIsDamage>crítico seguro</style>.");

            AddSpanish(prefix + "SPECIAL_AMATERASU_NAME", "Amaterasu");
            AddSpanish(prefix + "SPECIAL_AMATERASU_DESCRIPTION", $"<style=cIsDamage>Prende fuego.</style> El enemigo que miras y los marcados a la vista arden: <style=cIsDamage>{Pct(SasukeStaticValues.amaterasuHitDamageCoefficient)}%</style> y luego <style=cIsDamage>{Pct(SasukeStaticValues.amaterasuBurnDamageCoefficient)}% por segundo</style> hasta que mueren; entonces las llamas saltan. " +
                $"Cada golpe tuyo a un enemigo que arde: <style=cIsDamage>+{Pct(SasukeStaticValues.amaterasuIntensityPerHit)}%</style> de quemadura, sin límite. Hasta {SasukeStaticValues.amaterasuMaxFlames} llamas a la vez.");
        }

        /// <summary>
        /// The value is multiplied by 100 and rounded to a whole number by the "0" format. Traced:
        /// 1.9 gives 190 and 0.03 gives 3. A coefficient below 0.005, such as 0.004, would print
        /// "0".
        /// </summary>
        private static string Pct(float coefficient)
        {
            return (100f * coefficient).ToString("0");
        }

        /// <summary>
        /// These are the Latin American and Spain Spanish codes. Each Spanish token is registered
        /// under both of them.
        /// </summary>
        private static readonly string[] spanishLanguages = new string[] { "es-419", "es-ES" };

        /// <summary>
        /// Only the parameter list sets this overload apart from the parameterless AddSpanish
        /// above. The loop adds the same text once per language code.
        /// </summary>
        private static void AddSpanish(string token, string text)
        {
            foreach (string lang in spanishLanguages) Language.Add(token, text, lang);
        }
    }
}
