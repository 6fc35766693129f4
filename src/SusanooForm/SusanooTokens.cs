/*
 * Registers the display text for the Susanoo form and its four skills under one token prefix,
 * first in English and then the same tokens in Spanish under two locale codes. Every number is
 * read from SusanooStaticValues when Init runs, so the descriptions follow those constants.
 * Coefficients pass through P to become whole percentages.
 */
using SasukeMangekyouMod.Modules;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.SusanooForm
{
    // The skill names and what they do, in English and Spanish.
    public static class SusanooTokens
    {
        /// <summary>
        /// es-419 and es-ES are the Latin American and Spain variants; each Spanish line is
        /// registered under both, so both show the same text.
        /// </summary>
        private static readonly string[] spanishLanguages = { "es-419", "es-ES" };
        private static void AddSpanish(string token, string text)
        {
            foreach (var language in spanishLanguages) Language.Add(token, text, language);
        }

        /// <summary>
        /// Turns a coefficient into a whole percentage without the % sign: 1.6 becomes 160, 12
        /// becomes 1200 and 0.15 becomes 15. The "0" format rounds away any fraction of a percent.
        /// </summary>
        private static string P(float coefficient) => (100f * coefficient).ToString("0");

        public static void Init()
        {
            // A token is matched by its full string, prefix included, so every entry below carries
            // it.
            const string key = "QUANENIA_SASUKEMANGEKYOU_";

            // The form and its gauge.
            Language.Add(key + "SUSANOO_NAME", "Armed Susanoo");
            // With the current values this reads from 25%, +60 armor, 15% slower, slower for 6s
            // and no ribcage for 20s. The X key is written into the text as a letter and follows
            // no binding.
            Language.Add(key + "SUSANOO_DESCRIPTION",
                $"From {SusanooStaticValues.enterThreshold:0}%, filled by your hits on <style=cIsDamage>burning enemies</style> and by their deaths. " +
                $"The fortress: <style=cIsHealing>+{SusanooStaticValues.armorBonus:0} armor</style>, <style=cIsUtility>never staggered</style>, {P(SusanooStaticValues.moveSlow)}% slower, a bigger body. " +
                $"Turn back with X: what's left recharges your ribcage. Run it dry and <style=cIsHealth>it breaks: slower for {SusanooStaticValues.brokenDuration:0}s, no ribcage for {SusanooStaticValues.brokenGuardLock:0}s</style>.");

            // The claws and the sword.
            Language.Add(key + "SUSANOO_PRIMARY_NAME", "Susanoo's Sword");
            // Only the first blow's coefficient is shown (200% now), and the count of 4 is written
            // in rather than taken from the arrays. If the blows change in number or differ in
            // damage, this text stays as it is.
            Language.Add(key + "SUSANOO_PRIMARY_DESCRIPTION",
                $"Its claws, then its sword: 4 wide blows of <style=cIsDamage>{P(SusanooStaticValues.blowDamageCoefficients[0])}%</style>. " +
                $"The last, wrapped in Amaterasu, adds <style=cIsDamage>{P(SusanooStaticValues.finisherBlastDamageCoefficient)}%</style> in {SusanooStaticValues.finisherBlastRadius:0}m and <style=cIsDamage>sets everything it hits alight</style>.");

            // The bow and what it throws.
            Language.Add(key + "SUSANOO_SECONDARY_NAME", "Susanoo's Arrow");
            // Quick arrows read 160% within 80m, and the charged arrow reads 1200%.
            Language.Add(key + "SUSANOO_SECONDARY_DESCRIPTION",
                $"<style=cIsDamage>Piercing.</style> Shoot arrows at will: <style=cIsDamage>{P(SusanooStaticValues.arrowDamageCoefficient)}%</style> through every enemy in {SusanooStaticValues.arrowRange:0}m. <style=cIsUtility>Hold</style> until it catches black fire: a charged arrow of <style=cIsDamage>{P(SusanooStaticValues.arrowChargedDamageCoefficient)}%</style> that <style=cIsDamage>sets all it pierces alight</style> and spends a charge; without charges, no arrows.");

            // The hand that catches and crushes.
            Language.Add(key + "SUSANOO_UTILITY_NAME", "Susanoo's Hand");
            // Reads 15m reach, 400% on the caught enemy and a 200% burst in 5m.
            Language.Add(key + "SUSANOO_UTILITY_DESCRIPTION",
                $"Its hand catches the enemy nearest your crosshair ({SusanooStaticValues.handRange:0}m), swings it over its head and slams it down: <style=cIsDamage>{P(SusanooStaticValues.handDamageCoefficient)}%</style> and <style=cIsUtility>stuns</style>; the ground bursts for <style=cIsDamage>{P(SusanooStaticValues.handSlamDamageCoefficient)}%</style> in {SusanooStaticValues.handSlamRadius:0}m. A boss is struck where it stands.");

            // The volley.
            Language.Add(key + "SUSANOO_SPECIAL_NAME", "Susanoo's Volley");
            // Reads 10 arrows on up to 6 enemies at 120% each, then a 160% burst in 4m.
            Language.Add(key + "SUSANOO_SPECIAL_DESCRIPTION",
                $"<style=cIsDamage>Ignite.</style> Loose a black arrow into the sky: {SusanooStaticValues.volleyArrows} arrows rain on the enemies in sight (up to {SusanooStaticValues.volleyMaxTargets}, the burning and marked first) for <style=cIsDamage>{P(SusanooStaticValues.volleyDamageCoefficient)}%</style> and stay stuck, then all burst in <style=cIsDamage>Amaterasu</style>: <style=cIsDamage>{P(SusanooStaticValues.volleyBurstDamageCoefficient)}%</style> in {SusanooStaticValues.volleyBurstRadius:0}m, setting everything alight.");

            // A name with no description, unlike the other entries.
            Language.Add(key + "SUSANOO_BROKEN", "Susanoo broken");

            // The Spanish entries reuse the English tokens one for one, so a token added above
            // needs its pair here.
            AddSpanish(key + "SUSANOO_NAME", "Susanoo armado");
            // Built from the same constants as the English description, so both languages show the
            // same numbers.
            AddSpanish(key + "SUSANOO_DESCRIPTION",
                $"Desde el {SusanooStaticValues.enterThreshold:0}%, se llena con tus golpes a <style=cIsDamage>enemigos que arden</style> y con sus muertes. " +
                $"La fortaleza: <style=cIsHealing>+{SusanooStaticValues.armorBonus:0} de armadura</style>, <style=cIsUtility>no te aturden</style>, un {P(SusanooStaticValues.moveSlow)}% más lento, cuerpo más grande. " +
                $"Vuelve con X: lo que quede recarga tu costillar. Si se agota, <style=cIsHealth>se rompe: más lento {SusanooStaticValues.brokenDuration:0} s y sin costillar {SusanooStaticValues.brokenGuardLock:0} s</style>.");
            AddSpanish(key + "SUSANOO_PRIMARY_NAME", "Espada del Susanoo");
            AddSpanish(key + "SUSANOO_PRIMARY_DESCRIPTION",
                $"Sus garras y luego su espada: 4 golpes amplios de <style=cIsDamage>{P(SusanooStaticValues.blowDamageCoefficients[0])}%</style>. " +
                $"El último, envuelto en Amaterasu, suma <style=cIsDamage>{P(SusanooStaticValues.finisherBlastDamageCoefficient)}%</style> en {SusanooStaticValues.finisherBlastRadius:0} m y <style=cIsDamage>prende todo lo que alcanza</style>.");
            AddSpanish(key + "SUSANOO_SECONDARY_NAME", "Flecha del Susanoo");
            // Unlike the English, the Spanish texts put a space between a number and its unit, as
            // in 80 m.
            AddSpanish(key + "SUSANOO_SECONDARY_DESCRIPTION",
                $"<style=cIsDamage>Perforante.</style> Dispara flechas a voluntad: <style=cIsDamage>{P(SusanooStaticValues.arrowDamageCoefficient)}%</style> a todos en {SusanooStaticValues.arrowRange:0} m. <style=cIsUtility>Mantén</style> hasta que arda en fuego negro: una flecha cargada de <style=cIsDamage>{P(SusanooStaticValues.arrowChargedDamageCoefficient)}%</style> que <style=cIsDamage>prende todo lo que atraviesa</style> y gasta una carga; sin cargas, no hay flechas.");
            AddSpanish(key + "SUSANOO_UTILITY_NAME", "Mano del Susanoo");
            AddSpanish(key + "SUSANOO_UTILITY_DESCRIPTION",
                $"Su mano atrapa al enemigo más cercano a tu mira ({SusanooStaticValues.handRange:0} m), lo alza por encima de su cabeza y lo estampa contra el suelo: <style=cIsDamage>{P(SusanooStaticValues.handDamageCoefficient)}%</style> y <style=cIsUtility>aturde</style>; el suelo estalla con <style=cIsDamage>{P(SusanooStaticValues.handSlamDamageCoefficient)}%</style> en {SusanooStaticValues.handSlamRadius:0} m. A un jefe lo golpea donde está.");
            AddSpanish(key + "SUSANOO_SPECIAL_NAME", "Salva del Susanoo");
            AddSpanish(key + "SUSANOO_SPECIAL_DESCRIPTION",
                $"<style=cIsDamage>Prende fuego.</style> Lanza una flecha negra al cielo: caen {SusanooStaticValues.volleyArrows} flechas sobre los enemigos a la vista (hasta {SusanooStaticValues.volleyMaxTargets}, primero los que arden o están marcados), de <style=cIsDamage>{P(SusanooStaticValues.volleyDamageCoefficient)}%</style>, y se quedan clavadas; luego todas estallan en <style=cIsDamage>Amaterasu</style>: <style=cIsDamage>{P(SusanooStaticValues.volleyBurstDamageCoefficient)}%</style> en {SusanooStaticValues.volleyBurstRadius:0} m y prenden todo.");
            AddSpanish(key + "SUSANOO_BROKEN", "Susanoo roto");
        }
    }
}
