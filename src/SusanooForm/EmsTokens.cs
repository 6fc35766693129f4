/*
 * Registers the display names and descriptions for the Eternal Mangekyo Susanoo form and its four
 * skills. It adds them first in the default language, then again under the same keys in Spanish
 * for two locale codes. Every key starts with the shared prefix held in t. Damage figures pass
 * through P so the text shows whole percentages. Init only adds text and keeps no state, so it
 * needs to run before anything looks these tokens up.
 */
using SasukeMangekyouMod.Modules;
using static SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm.EmsStaticValues;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm {
    public static class EmsTokens {
        /// <summary>
        /// Turns a damage coefficient into a whole percentage: 100 × coefficient, formatted with no
        /// decimals. For example, 3.5 gives "350" and 2 gives "200"; the % sign comes from the
        /// surrounding text.
        /// </summary>
        static string P(float coefficient) => (100f * coefficient).ToString("0");

        public static void Init() {
            // Each key is this prefix plus a suffix such as EMS_PRIMARY_NAME, so changing the
            // prefix renames every token registered here.
            string t = "QUANENIA_SASUKEMANGEKYOU_";

            Language.Add($"{t}EMS_NAME", "Eternal Mangekyo Susanoo");
            Language.Add($"{t}EMS_DESCRIPTION",
                "From <style=cIsUtility>mastery 20</style> the armed Susanoo becomes this: armored, with sword and shield. " +
                "<style=cIsHealing>+100 armor</style>, <style=cIsUtility>never staggered</style>, a bigger body. " +
                "Its sword burns with <style=cIsDamage>Amaterasu</style>.");

            Language.Add($"{t}EMS_PRIMARY_NAME", "EMS Sword");
            // Only the first entry of blowDamageCoefficients reaches the text, so all four cuts
            // are described with that one value. The wave's 2f is a literal.
            Language.Add($"{t}EMS_PRIMARY_DESCRIPTION",
                $"4 wide cuts of <style=cIsDamage>{P(blowDamageCoefficients[0])}%</style> that " +
                "<style=cIsDamage>set enemies alight</style>. The last sends a wave of Amaterasu: " +
                $"4 bursts of <style=cIsDamage>{P(2f)}%</style>.");

            Language.Add($"{t}EMS_SECONDARY_NAME", "Shield");
            Language.Add($"{t}EMS_SECONDARY_DESCRIPTION",
                "Hold to raise it as long as you like: <style=cIsUtility>blocks every hit from the front</style> " +
                "while you walk slowly. Release: a bash for <style=cIsDamage>" + P(3f) +
                "%</style> plus <style=cIsDamage>all the damage blocked</style>, as Amaterasu.");

            Language.Add($"{t}EMS_UTILITY_NAME", "Shield Charge");
            // The 2 and 4 passed to P are literals, so these percentages change only when edited
            // here; the same holds for 3.5 and 4 in the special.
            Language.Add($"{t}EMS_UTILITY_DESCRIPTION",
                "<style=cIsUtility>Untouchable</style> 20m charge: enemies in the way are swept along " +
                $"(<style=cIsDamage>{P(2f)}%</style>), then knocked down for " +
                $"<style=cIsDamage>{P(4f)}%</style>, <style=cIsDamage>stunned</style>. " +
                "From the <style=cIsUtility>Shield</style> (or 2s after its bash): " +
                "30m, <style=cIsDamage>x1.75 damage</style>, Amaterasu left behind and " +
                "its end carries <style=cIsDamage>the damage blocked</style>.");

            Language.Add($"{t}EMS_SPECIAL_NAME", "Kagutsuchi no Tsurugi");
            Language.Add($"{t}EMS_SPECIAL_DESCRIPTION",
                "Plant the burning sword: 10 pillars of Amaterasu run ahead and two rings rise around you: " +
                $"<style=cIsDamage>{P(3.5f)}%</style> each, " +
                "<style=cIsDamage>setting enemies alight</style>. " +
                "They keep burning, then <style=cIsDamage>all explode</style> for " +
                $"<style=cIsDamage>{P(4f)}%</style>.");

            // The Spanish strings reuse the same keys and the same P arguments, so a number edited
            // in the English text has to be edited here as well to stay consistent.
            AddSpanish($"{t}EMS_NAME", "Susanoo del Mangekyō Eterno");
            AddSpanish($"{t}EMS_DESCRIPTION",
                "Desde la <style=cIsUtility>maestría 20</style> el Susanoo armado pasa a ser este: con armadura, espada y escudo. " +
                "<style=cIsHealing>+100 de armadura</style>, <style=cIsUtility>nada lo derriba</style>, cuerpo más grande. " +
                "Su espada arde con <style=cIsDamage>Amaterasu</style>.");

            AddSpanish($"{t}EMS_PRIMARY_NAME", "Espada del EMS");
            AddSpanish($"{t}EMS_PRIMARY_DESCRIPTION",
                $"4 tajos amplios de <style=cIsDamage>{P(blowDamageCoefficients[0])}%</style> que " +
                "<style=cIsDamage>prenden a los enemigos</style>. El último lanza una onda de Amaterasu: " +
                $"4 estallidos de <style=cIsDamage>{P(2f)}%</style>.");

            AddSpanish($"{t}EMS_SECONDARY_NAME", "Escudo");
            AddSpanish($"{t}EMS_SECONDARY_DESCRIPTION",
                "Mantén para alzarlo el tiempo que quieras: <style=cIsUtility>bloquea todo golpe de frente</style> " +
                "mientras caminas despacio. Al soltar: golpe de escudo de <style=cIsDamage>" + P(3f) +
                "%</style> más <style=cIsDamage>todo el daño bloqueado</style>, en Amaterasu.");

            AddSpanish($"{t}EMS_UTILITY_NAME", "Carga con escudo");
            AddSpanish($"{t}EMS_UTILITY_DESCRIPTION",
                "Carga <style=cIsUtility>intocable</style> de 20 m: arrastra a los enemigos que pilla " +
                $"(<style=cIsDamage>{P(2f)}%</style>) y al final los derriba con " +
                $"<style=cIsDamage>{P(4f)}%</style>, <style=cIsDamage>aturdidos</style>. " +
                "Desde el <style=cIsUtility>Escudo</style> (o 2 s tras su golpe): " +
                "30 m, <style=cIsDamage>daño x1.75</style>, deja Amaterasu a su paso y " +
                "al final suelta <style=cIsDamage>el daño bloqueado</style>.");

            AddSpanish($"{t}EMS_SPECIAL_NAME", "Kagutsuchi no Tsurugi");
            AddSpanish($"{t}EMS_SPECIAL_DESCRIPTION",
                "Clava la espada en llamas: 10 pilares de Amaterasu avanzan en línea y dos anillos se alzan " +
                $"a tu alrededor: <style=cIsDamage>{P(3.5f)}%</style> cada uno, " +
                "<style=cIsDamage>prenden a los enemigos</style>. " +
                $"Siguen ardiendo y luego <style=cIsDamage>estallan todos</style> con <style=cIsDamage>{P(4f)}%</style>.");
        }

        /// <summary>
        /// Locale codes for Latin American and European Spanish; AddSpanish registers each Spanish
        /// string once per code.
        /// </summary>
        static readonly string[] spanishLanguages = { "es-419", "es-ES" };

        /// <summary>
        /// Registers the text under the key for every code in spanishLanguages, so adding a code to
        /// that array covers every Spanish token.
        /// </summary>
        static void AddSpanish(string token, string text) {
            foreach (string language in spanishLanguages) {
                Language.Add(token, text, language);
            }
        }
    }
}
