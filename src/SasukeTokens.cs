/*
 * Registers every display string for the survivor with Language.Add, once in English and once for
 * each of two Spanish locale codes, using keys built from a shared prefix. Init runs the English
 * pass and then the Spanish pass. Each pass builds its own prefix and newline, then adds the
 * identity texts, the skin names and a name and description for each skill. Damage figures are
 * coefficients turned into whole percentages by P. Durations, ranges and counts are literals
 * formatted inside the strings, so the two languages keep matching numbers only if both passes are
 * edited together.
 */
using SasukeMangekyouMod.Modules;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    /// <summary>
    /// Strings are registered under the QUANENIA_SASUKEMANGEKYOU_ prefix. The unlockable defs in
    /// TakaSkillUnlocks look up SECONDARY_ENTON_NAME and UTILITY_NAGASHI_NAME under the same
    /// prefix, so those keys must not be renamed here alone.
    /// </summary>
    public static class SasukeTokens
    {
        // Damage numbers are authored as coefficients and shown as percentages.
        static string P(float coefficient) => (100f * coefficient).ToString("0");

        /// <summary>
        /// The English pass runs before the Spanish one, and each pass adds its own complete set of
        /// keys.
        /// </summary>
        public static void Init()
        {
            AddEnglish();
            AddSpanish();
        }

        static void AddEnglish()
        {
            // Every key is this prefix plus a suffix, so prefix + "NAME" gives
            // QUANENIA_SASUKEMANGEKYOU_NAME. The same literal is repeated in AddSpanish and in
            // TakaSkillUnlocks.Init, so a change here has to be copied to both.
            string prefix = "QUANENIA_SASUKEMANGEKYOU_";
            // Environment.NewLine is the platform's line break, so the blank lines between bullets
            // follow the host system rather than a fixed \n.
            string nl = System.Environment.NewLine;

            // One concatenation builds the whole text: an opening sentence, then a rich-text color
            // tag that tints everything after it, then seven "< ! >" bullets. Each bullet ends in
            // two line breaks, which leaves a blank line between bullets and after the last one.
            string description = "Taka Sasuke reads every move with his Sharingan: he cuts in, steps aside at the last instant, and burns down whatever he has marked." +
                "<color=#CCD3E0>" + nl + nl +
                "< ! > Every enemy you hurt is marked (a red tomoe). Amaterasu sets alight the one at your crosshair and the marked ones in sight." + nl + nl +
                "< ! > The black flames never go out and leap to the next enemy. Every hit on what burns makes its flame stronger, with no limit." + nl + nl +
                "< ! > Shunshin right as an attack lands: a perfect dodge gives the charge back and a sure crit." + nl + nl +
                "< ! > Hold Chidori to draw Chidori-to, which cuts through everything." + nl + nl +
                "< ! > The Susanoo's ribcage saves you once from a hit that would leave you nearly dead." + nl + nl +
                "< ! > Chakra control: hold Jump against a wall to run on it." + nl + nl +
                "< ! > Precise hits, perfect dodges and kills fill your Mangekyo: press X to awaken it. Close it with X before it burns out, or your sight blurs." + nl + nl;

            Language.Add(prefix + "NAME", "Sasuke (Taka)");
            Language.Add(prefix + "DESCRIPTION", description);
            Language.Add(prefix + "SUBTITLE", "The Avenger of the Mangekyo");
            Language.Add(prefix + "LORE", "He killed his brother and learned the truth too late. Now he wears the clouds of the Akatsuki and his brother's eyes burn in his own: whatever they look at, the black flames take.");
            Language.Add(prefix + "OUTRO_FLAVOR", "..and so he left, his hatred still burning.");
            Language.Add(prefix + "OUTRO_FAILURE", "..and so he vanished, his revenge unfinished.");

            Language.Add(prefix + "SKIN_PONCHO_NAME", "Poncho");
            Language.Add(prefix + "SKIN_SCHOOL_NAME", "School");

            // Passives
            Language.Add(prefix + "PASSIVE_NAME", "Mangekyo Sharingan");
            // Percentages here are formatted inline rather than through P. {0.3f * 100f:0} prints
            // 30 and {45f:0} prints 45, because the "0" format rounds to a whole number with no
            // decimals.
            Language.Add(prefix + "PASSIVE_DESCRIPTION",
                "<style=cIsHealing>Susanoo</style>: a hit that would leave you under " +
                $"<style=cIsHealth>{0.3f * 100f:0}% health</style> is blocked and you're " +
                $"<style=cIsUtility>invulnerable for {2f:0}s</style> (recharges in {45f:0}s). " +
                $"<style=cIsDamage>Sharingan</style>: every enemy you hurt is <style=cIsDamage>marked</style> for {6f:0}s and takes " +
                $"<style=cIsDamage>+{20f:0}%</style> from your Chidori and Amaterasu.");

            // Primary
            Language.Add(prefix + "PRIMARY_KUSANAGI_NAME", "Kusanagi");
            // P(1.6f) gives 160, P(1f) gives 100 and P(3.5f) gives 350, so the jab reads 160% and
            // the Chidori cut 350%. The 30% stun chance is a plain literal and is not passed
            // through P.
            Language.Add(prefix + "PRIMARY_KUSANAGI_DESCRIPTION",
                "<style=cIsUtility>Agile.</style>" +
                $" A jab for <style=cIsDamage>{P(1.6f)}%</style>, cuts and kicks for " +
                $"<style=cIsDamage>2x{P(1f)}%</style> and a Chidori cut for <style=cIsDamage>{P(3.5f)}%</style> " +
                $"({30f:0}% to stun). " +
                $"In the air, looking down, a lightning dive: <style=cIsDamage>{P(3f)}%</style> in {5f:0}m.");

            // Secondary
            Language.Add(prefix + "SECONDARY_CHIDORI_NAME", "Chidori");
            // {3.5f} has no format specifier, so it prints with default float formatting as 3.5,
            // using the current culture's decimal separator. The other ranges use :0 and drop
            // decimals.
            Language.Add(prefix + "SECONDARY_CHIDORI_DESCRIPTION",
                $"<style=cIsDamage>Stunning.</style> Charge up to {14f:0}m: <style=cIsDamage>{P(5f)}%</style> in " +
                $"{3.5f}m. " +
                $"Hold for <style=cIsUtility>Chidori-to</style>: {20f:0}m cutting through every enemy for <style=cIsDamage>{P(8f)}%</style>.");

            Language.Add(prefix + "SECONDARY_ENTON_NAME", "Enton: Kagutsuchi");
            // P values are concatenated here, while the rest is interpolated. P(3f) prints 300 for
            // both the arrow and the stake, P(7.6f) prints 760 for the burst, and {2} prints the
            // charge count.
            Language.Add(prefix + "SECONDARY_ENTON_DESCRIPTION",
                "<style=cIsDamage>Ignite.</style> An arrow of Amaterasu where you look: <style=cIsDamage>" + P(3f) + "%</style>, setting the enemy alight. " +
                "If it already burns, a <style=cIsDamage>stake of black fire</style> runs it through as well: <style=cIsDamage>" + P(3f) + "%</style> plus its flame's growth. " +
                $"Hold for <style=cIsUtility>Detonate</style>: every burning enemy bursts in {6f:0}m, spending its flame: " +
                $"<style=cIsDamage>{P(7.6f)}%</style> plus its growth, and it stops burning. {2} charges.");

            // Utility
            Language.Add(prefix + "UTILITY_NAGASHI_NAME", "Chidori Nagashi");
            // P(0.35f) prints 35, so the reduction reads "35% less". The :0.0 format keeps one
            // decimal, so the tick interval prints as 0.4 and the stun as 1.5.
            Language.Add(prefix + "UTILITY_NAGASHI_DESCRIPTION",
                $"Current through your body for {2f:0}s: <style=cIsUtility>can't be frozen</style>, " +
                $"<style=cIsHealing>{P(0.35f)}% less damage</style>, and enemies within {6f:0}m " +
                $"take <style=cIsDamage>{P(1f)}%</style> every {0.4f:0.0}s. " +
                $"Then it bursts in {8f:0}m: <style=cIsDamage>{P(3f)}%</style> plus the damage you took, " +
                $"<style=cIsUtility>stunning</style> {1.5f:0.0}s (bosses are slowed).");
            Language.Add(prefix + "UTILITY_SHUNSHIN_NAME", "Shunshin");
            Language.Add(prefix + "UTILITY_SHUNSHIN_DESCRIPTION",
                $"Step {10f:0}m, <style=cIsUtility>invulnerable</style>. {2} charges. " +
                "<style=cIsDamage>Perfect dodge</style>: if an attack would have hit you, the charge comes back and your next hit is a <style=cIsDamage>sure crit</style>.");
            // This key is not tied to a skill name; it is the perfect-dodge notice text, kept
            // uppercase in both languages.
            Language.Add(prefix + "DODGE_PERFECT", "PERFECT DODGE");

            // Special
            Language.Add(prefix + "SPECIAL_AMATERASU_NAME", "Amaterasu");
            // P(0.03f) prints 3, so each hit shows as +3% burn. The product 100f * 0.03f is not
            // exactly 3 as a float, but the "0" format rounds it. {5} prints the cap of 5 flames.
            Language.Add(prefix + "SPECIAL_AMATERASU_DESCRIPTION",
                "<style=cIsDamage>Ignite.</style> The enemy you look at and the marked ones in sight burn: <style=cIsDamage>" + P(1f) + "%</style>, " +
                "then <style=cIsDamage>" + P(1.9f) + "% a second</style> until they die; then the flames leap on. " +
                $"Every hit of yours on a burning enemy: <style=cIsDamage>+{P(0.03f)}%</style> burn, no limit. " +
                $"Up to {5} flames at once.");
        }

        /// <summary>
        /// The two-argument AddSpanish loops over this array. Both codes therefore get identical
        /// text, and adding a code here adds it for every Spanish key.
        /// </summary>
        static readonly string[] spanishLanguages = { "es-419", "es-ES" };

        /// <summary>
        /// This pass mirrors AddEnglish key for key and number for number. A new key or a changed
        /// figure has to go into both passes to appear in both languages.
        /// </summary>
        static void AddSpanish()
        {
            string prefix = "QUANENIA_SASUKEMANGEKYOU_";
            string nl = System.Environment.NewLine;

            // Uses the same layout as the English description: opening sentence, color tag, then
            // seven bullets, each ending in two line breaks.
            string description = "Sasuke de Taka lee cada movimiento con su Sharingan: entra cortando, se aparta en el último instante y quema todo lo que ha marcado." +
                "<color=#CCD3E0>" + nl + nl +
                "< ! > Cada enemigo al que hieres queda marcado (un tomoe rojo). Amaterasu prende al de tu mira y a los marcados a la vista." + nl + nl +
                "< ! > Las llamas negras no se apagan y saltan al siguiente enemigo. Cada golpe a lo que arde hace su llama más fuerte, sin límite." + nl + nl +
                "< ! > Usa el Shunshin justo cuando un ataque te va a dar: la esquiva perfecta te devuelve la carga y un crítico seguro." + nl + nl +
                "< ! > Mantén el Chidori para el Chidori-tō, que atraviesa todo." + nl + nl +
                "< ! > El costillar del Susanoo te salva una vez de un golpe que te dejaría casi muerto." + nl + nl +
                "< ! > Control del chakra: mantén Saltar contra una pared para correr por ella." + nl + nl +
                "< ! > Los golpes precisos, las esquivas perfectas y las bajas llenan tu Mangekyō: pulsa X para despertarlo. Ciérralo con X antes de que se vacíe, o se te nublará la vista." + nl + nl;

            // Each line here calls the two-argument AddSpanish overload below, so each one results
            // in two Language.Add calls, one per Spanish code.
            AddSpanish(prefix + "NAME", "Sasuke (Taka)");
            AddSpanish(prefix + "DESCRIPTION", description);
            AddSpanish(prefix + "SUBTITLE", "El vengador del Mangekyō");
            AddSpanish(prefix + "LORE", "Mató a su hermano y supo la verdad demasiado tarde. Ahora viste las nubes de Akatsuki y los ojos de su hermano arden en los suyos: lo que miran, lo toman las llamas negras.");
            AddSpanish(prefix + "OUTRO_FLAVOR", "..y así se fue, con su odio aún ardiendo.");
            AddSpanish(prefix + "OUTRO_FAILURE", "..y así desapareció, con su venganza a medias.");

            AddSpanish(prefix + "SKIN_PONCHO_NAME", "Poncho");
            AddSpanish(prefix + "SKIN_SCHOOL_NAME", "Escuela");

            AddSpanish(prefix + "PASSIVE_NAME", "Mangekyō Sharingan");
            AddSpanish(prefix + "PASSIVE_DESCRIPTION",
                "<style=cIsHealing>Susanoo</style>: un golpe que te dejaría bajo el " +
                $"<style=cIsHealth>{0.3f * 100f:0}% de vida</style> se bloquea y quedas " +
                $"<style=cIsUtility>invulnerable {2f:0} s</style> (se recarga en {45f:0} s). " +
                $"<style=cIsDamage>Sharingan</style>: cada enemigo al que hieres queda " +
                $"<style=cIsDamage>marcado</style> {6f:0} s y recibe <style=cIsDamage>+{20f:0}%</style> de tu Chidori y tu Amaterasu.");

            AddSpanish(prefix + "PRIMARY_KUSANAGI_NAME", "Kusanagi");
            AddSpanish(prefix + "PRIMARY_KUSANAGI_DESCRIPTION",
                "<style=cIsUtility>Ágil.</style>" +
                $" Un puñetazo de <style=cIsDamage>{P(1.6f)}%</style>, tajos y patadas de " +
                $"<style=cIsDamage>2x{P(1f)}%</style> y un tajo con Chidori de <style=cIsDamage>{P(3.5f)}%</style> " +
                $"({30f:0}% de aturdir). " +
                $"En el aire, mirando abajo, un picado de rayo: <style=cIsDamage>{P(3f)}%</style> en {5f:0} m.");

            AddSpanish(prefix + "SECONDARY_CHIDORI_NAME", "Chidori");
            // Uses the same numbers as the English Chidori text. P(5f) prints 500, P(8f) prints
            // 800, and {3.5f} again prints without a format specifier.
            AddSpanish(prefix + "SECONDARY_CHIDORI_DESCRIPTION",
                $"<style=cIsDamage>Aturde.</style> Embistes hasta {14f:0} m: <style=cIsDamage>{P(5f)}%</style> en " +
                $"{3.5f} m. " +
                $"Mantenlo para el <style=cIsUtility>Chidori-tō</style>: {20f:0} m que atraviesan a todos los enemigos con <style=cIsDamage>{P(8f)}%</style>.");

            AddSpanish(prefix + "SECONDARY_ENTON_NAME", "Enton: Kagutsuchi");
            AddSpanish(prefix + "SECONDARY_ENTON_DESCRIPTION",
                "<style=cIsDamage>Prende.</style> Una flecha de Amaterasu adonde miras: <style=cIsDamage>" + P(3f) + "%</style> y prende al enemigo. " +
                "Si ya arde, además lo atraviesa una <style=cIsDamage>estaca de fuego negro</style>: <style=cIsDamage>" + P(3f) + "%</style> más el crecimiento de su llama. " +
                $"Mantén para <style=cIsUtility>Estallar</style>: cada enemigo que arde revienta en {6f:0} m gastando su llama: " +
                $"<style=cIsDamage>{P(7.6f)}%</style> más su crecimiento, y deja de arder. {2} cargas.");

            AddSpanish(prefix + "UTILITY_NAGASHI_NAME", "Chidori Nagashi");
            AddSpanish(prefix + "UTILITY_NAGASHI_DESCRIPTION",
                $"Corriente por el cuerpo {2f:0} s: <style=cIsUtility>no te congelan</style>, " +
                $"<style=cIsHealing>{P(0.35f)}% menos de daño</style>, y los enemigos a menos de {6f:0} m " +
                $"reciben <style=cIsDamage>{P(1f)}%</style> cada {0.4f:0.0} s. " +
                $"Luego estalla en {8f:0} m: <style=cIsDamage>{P(3f)}%</style> más el daño que recibiste, " +
                $"y <style=cIsUtility>aturde</style> {1.5f:0.0} s (los jefes se ralentizan).");
            AddSpanish(prefix + "UTILITY_SHUNSHIN_NAME", "Shunshin");
            AddSpanish(prefix + "UTILITY_SHUNSHIN_DESCRIPTION",
                $"Un paso de {10f:0} m, <style=cIsUtility>invulnerable</style>. {2} cargas. " +
                "<style=cIsDamage>Esquiva perfecta</style>: si un ataque te iba a dar, recuperas la carga y tu siguiente golpe es <style=cIsDamage>crítico seguro</style>.");
            AddSpanish(prefix + "DODGE_PERFECT", "ESQUIVA PERFECTA");

            AddSpanish(prefix + "SPECIAL_AMATERASU_NAME", "Amaterasu");
            AddSpanish(prefix + "SPECIAL_AMATERASU_DESCRIPTION",
                "<style=cIsDamage>Prende fuego.</style> El enemigo que miras y los marcados a la vista arden: " +
                "<style=cIsDamage>" + P(1f) + "%</style> y luego <style=cIsDamage>" + P(1.9f) + "% " +
                "por segundo</style> hasta que mueren; entonces las llamas saltan. " +
                $"Cada golpe tuyo a un enemigo que arde: <style=cIsDamage>+{P(0.03f)}%</style> de quemadura, sin límite. " +
                $"Hasta {5} llamas a la vez.");
        }

        /// <summary>
        /// For one token, this calls the three-argument Language.Add once per code in array order,
        /// es-419 and then es-ES, with the same text each time.
        /// </summary>
        static void AddSpanish(string token, string text)
        {
            foreach (string lang in spanishLanguages)
            {
                Language.Add(token, text, lang);
            }
        }
    }
}
