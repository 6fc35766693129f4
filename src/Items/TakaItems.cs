/*
 * Registers three items (flame, ribcage and shield) as ItemDefs, builds pickup models for the
 * first two out of Unity primitives, puts them into two drop tables and adds their display text in
 * English and two Spanish locales. Init has to run once, with the asset bundle: it creates the
 * defs before DropTable reads them, and it subscribes to inventory changes last. After that, every
 * inventory change of every body runs OnInventoryChanged, which sizes the ribcage and shield
 * behaviours to the item counts. RuntimePrefab and Pickup each keep built objects under an
 * inactive parent, so nothing built there runs in the scene.
 */
using System.Linq;
using KizunaMod.Ichiraku;
using R2API;
using RoR2;
using SasukeMangekyouMod.Survivors.SasukeMangekyou;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Items
{
    public static class TakaItems
    {
        /// <summary>
        /// This prefix is joined to the per-item keys in two places: CreateItem adds it to the
        /// token it is given, and AddTokens adds it in its own constants. The two must spell the
        /// same key, or an item will show a raw key instead of text.
        /// </summary>
        public const string TOKEN = "QUANENIA_SASUKEMANGEKYOU_ITEM_";
        public static ItemDef flame;
        public static ItemDef ribcage;
        /// <summary>
        /// Holds the flame and the ribcage, each with weight 1, so each is picked about half the
        /// time. susanooDropTable has the shield as its only entry.
        /// </summary>
        public static ExplicitPickupDropTable dropTable;
        public static ItemDef shield;
        public static ExplicitPickupDropTable susanooDropTable;
        /// <summary>
        /// Created on the first RuntimePrefab call and reused by later calls. It stays inactive and
        /// is kept across scene loads.
        /// </summary>
        static Transform holder;

        /// <summary>
        /// Creates the three items and their behaviours; the boss drops the flame or the ribcage,
        /// the Susanoo branch the shield.
        /// </summary>
        public static void Init(AssetBundle bundle)
        {
            // The defs are created before the DropTable calls below, which put these references
            // into the tables. The shield gets a null model, so it has no pickup model prefab.
            flame = CreateItem("SasukeMangekyouAmaterasuFlame", "FLAME", bundle.LoadAsset<Sprite>("texSasukeMangekyouItemFlameIcon"), FlamePickup(), ItemTag.Damage);
            ribcage = CreateItem("SasukeMangekyouSusanooRibcage", "RIBCAGE", bundle.LoadAsset<Sprite>("texSasukeMangekyouItemRibcageIcon"), RibcagePickup(), ItemTag.Utility);
            shield = CreateItem("SasukeMangekyouSusanooShield", "SHIELD", bundle.LoadAsset<Sprite>("texSasukeMangekyouItemShieldIcon"), null, ItemTag.Utility);
            dropTable = DropTable(flame, ribcage);
            susanooDropTable = DropTable(shield);
            AmaterasuFlameItem.Init(bundle);
            SusanooRibcageItem.Init(bundle);
            SusanooShieldItem.Init(bundle);
            AddTokens();
            // Runs for every body on any inventory change, not only for this survivor, so
            // OnInventoryChanged guards against a body or inventory that is missing.
            CharacterBody.onBodyInventoryChangedGlobal += OnInventoryChanged;
        }

        static ExplicitPickupDropTable DropTable(params ItemDef[] items)
        {
            var table = ScriptableObject.CreateInstance<ExplicitPickupDropTable>();
            // Each item becomes one entry with weight 1. For example, DropTable(flame, ribcage)
            // gives two entries of equal weight.
            table.pickupEntries = items.Select(item => new ExplicitPickupDropTable.PickupDefEntry { pickupDef = item, pickupWeight = 1f }).ToArray();
            return table;
        }

        static void OnInventoryChanged(CharacterBody body)
        {
            if (!body || !body.inventory) return;
            // RoR2's AddItemBehavior adds the behaviour when the count is above zero, updates its
            // stack to the count, and removes it when the count drops to zero. Recomputing on
            // every change keeps each behaviour in step with the current effective counts. The
            // flame is not handled here.
            body.AddItemBehavior<SusanooRibcageItem.Behavior>(body.inventory.GetItemCountEffective(ribcage));
            body.AddItemBehavior<SusanooShieldItem.Behavior>(body.inventory.GetItemCountEffective(shield));
        }

        internal static GameObject RuntimePrefab(GameObject source, string name)
        {
            if (!holder)
            {
                var h = new GameObject("SasukeMangekyouItemPrefabs");
                // The holder is deactivated before anything is parented to it. Clones made under
                // it are then inactive in the hierarchy, so their components do not start running
                // as live scene objects.
                h.SetActive(false);
                // Without this, a scene change would destroy the holder together with every
                // runtime prefab parented to it.
                Object.DontDestroyOnLoad(h);
                holder = h.transform;
            }
            // With a source, the clone is made straight under the holder. Without one, an empty
            // object is made at the scene root and moved under the holder on the next line.
            var clone = source ? Object.Instantiate(source, holder) : new GameObject();
            // worldPositionStays is false, so the empty object's local position matches the
            // holder's origin.
            if (!source) clone.transform.SetParent(holder, false);
            clone.name = name;
            return clone;
        }

        /// <summary>
        /// Builds the four text keys from token. For example, "FLAME" gives
        /// QUANENIA_SASUKEMANGEKYOU_ITEM_FLAME_NAME, _PICKUP, _DESC and _LORE. A missing icon is
        /// only logged; the item is still registered.
        /// </summary>
        private static ItemDef CreateItem(string name, string token, Sprite icon,
            GameObject model, params ItemTag[] tags)
        {
            var itemDef = ScriptableObject.CreateInstance<ItemDef>();
            itemDef.name = name;
            itemDef.nameToken = TOKEN + token + "_NAME";
            itemDef.pickupToken = TOKEN + token + "_PICKUP";
            itemDef.descriptionToken = TOKEN + token + "_DESC";
            itemDef.loreToken = TOKEN + token + "_LORE";
            KizunaTier.Assign(itemDef);
            itemDef.pickupIconSprite = icon;
            itemDef.pickupModelPrefab = model;
            // The item can be removed from an inventory, and hidden is false, so it shows in the
            // UI.
            itemDef.canRemove = true;
            itemDef.hidden = false;
            itemDef.tags = tags;
            itemDef.requiredExpansion = KizunaMod.KizunaExpansion.def;
            // The warning comes after the icon is assigned, and registration below still goes
            // ahead, so a missing icon leaves a def with a null sprite.
            if (!icon) Log.Warning($"item {name}: no icon in the bundle");
            SasukeMangekyouMod.Modules.Content.AddItemDef(itemDef);
            return itemDef;
        }

        static Material Flat(string name, Color color, float glow, Color glowColor)
        {
            // A new Material is built from the Modules.Materials.hotpoo base, so changing its
            // color or emission doesn't touch the shared base. Only a glow above zero sets
            // emission; with a glow of zero or less the material keeps whatever emission the base
            // had.
            var material = new Material(Modules.Materials.hotpoo) { name = name };
            material.SetColor("_Color", color);
            if (glow > 0f) Modules.Materials.SetEmission(material, glow, glowColor);
            Modules.Materials.SetCull(material, false);
            return material;
        }

        static GameObject Primitive(PrimitiveType type, Transform parent, string name,
            Material material, Vector3 position, Vector3 scale, Vector3 euler)
        {
            var go = GameObject.CreatePrimitive(type);
            // CreatePrimitive adds a collider. DestroyImmediate removes it at once. A deferred
            // Destroy would still leave it in place when Pickup clones the build in the same
            // frame, and the prefab would carry it.
            Object.DestroyImmediate(go.GetComponent<Collider>());   // part of the charm, not a wall
            go.name = name;
            // worldPositionStays is false, so the values set below are local to the given parent.
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            go.transform.localScale = scale;
            go.transform.localRotation = Quaternion.Euler(euler);
            var renderer = go.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            // Shadows are turned off on every piece.
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return go;
        }

        // ModelPanelParameters needs a focus point and a camera position to frame. The
        // holder made for the build is destroyed afterwards.
        static GameObject Pickup(string name, float size,
            System.Action<Transform> build)
        {
            // This local holder is separate from the static holder field. It is made inactive
            // first, so the root and the pieces built under it never run as active scene objects.
            var holder = new GameObject(name + "Holder");
            holder.SetActive(false);
            var root = new GameObject(name);
            root.transform.SetParent(holder.transform, false);
            var model = new GameObject("Model");
            model.transform.SetParent(root.transform, false);
            // The callback builds its pieces under Model. FocusPoint and CameraPosition are
            // siblings of Model under the root.
            build(model.transform);
            // FocusPoint keeps a local position of zero, so the panel focuses on the root's
            // origin.
            var focus = new GameObject("FocusPoint");
            focus.transform.SetParent(root.transform, false);
            var camPos = new GameObject("CameraPosition");
            camPos.transform.SetParent(root.transform, false);
            // Placed up and back along -z, in proportion to size. For size 1 the camera sits at
            // (0, 0.35, -2.2).
            camPos.transform.localPosition = new Vector3(0f, size * 0.35f, -size * 2.2f);
            var parameters = root.AddComponent<ModelPanelParameters>();
            parameters.focusPointTransform = focus.transform;
            parameters.cameraPositionTransform = camPos.transform;
            parameters.modelRotation = Quaternion.identity;
            // The zoom range also follows size. For size 1 it runs from 1.2 to 4.
            parameters.minDistance = size * 1.2f;
            parameters.maxDistance = size * 4f;
            // R2API clones the root into a prefab named after name. The false argument means the
            // prefab is not registered for networking. The clone is made before the holder is
            // destroyed.
            var prefab = PrefabAPI.InstantiateClone(root, name, false);
            // Destroying the holder also removes the temporary root and its pieces. Only the
            // cloned prefab remains.
            Object.Destroy(holder);
            return prefab;
        }

        // The flame: a dark core with three teardrop tongues.
        static GameObject FlamePickup()
        {
            return Pickup("SasukeMangekyouFlamePickup", 1f, model =>
            {
                // There are two materials: a near-black core with a faint glow of 0.2, and tongues
                // with a stronger glow of 1.2.
                var core = Flat("matTakaFlameCore", new Color(0.03f, 0.02f, 0.03f), 0.2f,
                    new Color(0.5f, 0.05f, 0.1f));
                var tongue = Flat("matTakaFlameTongue", new Color(0.08f, 0.02f, 0.1f), 1.2f,
                    new Color(0.4f, 0.04f, 0.3f));
                // A sphere of 0.55 sits at the center. The three tongues are spheres stretched
                // along y. The side tongues are offset by ±0.15 in x and turned -20 and 22 degrees
                // about z, so they lean in opposite directions.
                Primitive(PrimitiveType.Sphere, model, "Core", core, Vector3.zero,
                    Vector3.one * 0.55f, Vector3.zero);
                Primitive(PrimitiveType.Sphere, model, "Tongue", tongue,
                    new Vector3(0f, 0.35f, 0f), new Vector3(0.3f, 0.6f, 0.3f), Vector3.zero);
                Primitive(PrimitiveType.Sphere, model, "Tongue2", tongue,
                    new Vector3(0.15f, 0.25f, 0.05f), new Vector3(0.2f, 0.45f, 0.2f),
                    new Vector3(0f, 0f, -20f));
                Primitive(PrimitiveType.Sphere, model, "Tongue3", tongue,
                    new Vector3(-0.15f, 0.22f, -0.05f), new Vector3(0.2f, 0.4f, 0.2f),
                    new Vector3(0f, 0f, 22f));
            });
        }

        // The ribcage: a spine with four pairs of ribs, in purple.
        static GameObject RibcagePickup()
        {
            return Pickup("SasukeMangekyouRibcagePickup", 1f, model =>
            {
                var bone = Flat("matTakaRibcage", new Color(0.55f, 0.3f, 0.95f), 2f,
                    new Color(0.6f, 0.3f, 1f));
                // Unity's cylinder primitive is 2 units tall, so a y scale of 0.5 makes the spine
                // run from -0.5 to 0.5, which covers all four rib heights.
                Primitive(PrimitiveType.Cylinder, model, "Spine", bone,
                    Vector3.zero, new Vector3(0.12f, 0.5f, 0.12f), Vector3.zero);
                // Each pair sits lower and narrower than the one above. i = 0 gives y 0.35 and
                // width 0.42. i = 3 gives y 0.35 - 0.66 = -0.31 and width 0.42 - 0.12 = 0.30.
                for (int i = 0; i < 4; i++)
                {
                    var y = 0.35f - i * 0.22f;
                    var width = 0.42f - i * 0.04f;
                    // side mirrors the rib pair. It flips the x offset and the y and z rotation
                    // angles, so each rib on the left matches the one on the right.
                    foreach (var side in new[] { -1f, 1f })
                    {
                        // The back rib goes out by width * 0.55, for example ±0.231 for the top
                        // pair. The front piece goes out by width * 0.75, which is ±0.315, sits
                        // 0.05 lower and is pushed forward to z 0.42, so each rib appears to curve
                        // round toward the front.
                        Primitive(PrimitiveType.Cylinder, model, "Rib", bone,
                            new Vector3(side * width * 0.55f, y, 0.12f),
                            new Vector3(0.06f, width * 0.5f, 0.06f),
                            new Vector3(20f, side * 35f, side * 75f));
                        Primitive(PrimitiveType.Cylinder, model, "RibFront", bone,
                            new Vector3(side * width * 0.75f, y - 0.05f, 0.42f),
                            new Vector3(0.05f, width * 0.35f, 0.05f),
                            new Vector3(70f, 0f, side * 20f));
                    }
                }
            });
        }

        static void AddTokens()
        {
            // The shield keys are built from their own constant. s + "NAME" gives the same key
            // that CreateItem built for the token "SHIELD", which is TOKEN + "SHIELD" + "_NAME".
            const string s = TOKEN + "SHIELD_";
            Modules.Language.Add(s + "NAME", "Susanoo's Shield");
            Modules.Language.Add(s + "PICKUP",
                "Now and then, a blow from the front is stopped and struck back as Amaterasu.");
            // The figures in these texts are only display strings. Nothing in this file reads them
            // or sets the item's behaviour from them.
            Modules.Language.Add(s + "DESC",
                "Every <style=cIsUtility>6s</style>, the next blow that comes from "
                + "<style=cIsUtility>in front of you</style> is <style=cIsHealing>stopped</style> and given back "
                + "to whoever struck as an <style=cIsDamage>Amaterasu</style> burst: <style=cIsDamage>1200%</style> "
                + "damage plus the blow's own (up to <style=cIsDamage>200%</style> more) in "
                + "<style=cIsDamage>6m</style>, <style=cIsDamage>igniting</style>."
                + "\n<style=cStack>Level II:</style> every <style=cIsUtility>4.5s</style>."
                + "\n<style=cStack>Level III:</style> every <style=cIsUtility>4s</style>, and also a "
                + "<style=cIsDamage>Kagutsuchi</style> pillar under them: <style=cIsDamage>1500%</style> in "
                + "<style=cIsDamage>4m</style>.");
            Modules.Language.Add(s + "LORE",
                "The Eternal Mangekyō's Susanoo carried a shield that drank what struck it "
                + "and gave it back in black fire. A shard of it still turns aside the first "
                + "blow that dares come straight on.");
            // The same Spanish text is registered under both locale codes. Each key is added again
            // with a language argument, next to the English entry above.
            foreach (var lang in new[] { "es-419", "es-ES" })
            {
                Modules.Language.Add(s + "NAME", "Escudo del Susanoo", lang);
                Modules.Language.Add(s + "PICKUP",
                    "Cada poco, un golpe de frente queda parado y vuelve como Amaterasu.", lang);
                Modules.Language.Add(s + "DESC",
                    "Cada <style=cIsUtility>6 s</style>, el siguiente golpe que te llega "
                    + "<style=cIsUtility>de frente</style> queda <style=cIsHealing>parado</style> y vuelve a quien lo "
                    + "dio como un estallido de <style=cIsDamage>Amaterasu</style>: <style=cIsDamage>1200 %</style> "
                    + "de daño más el del golpe (hasta un <style=cIsDamage>200 %</style> más) en "
                    + "<style=cIsDamage>6 m</style>, y <style=cIsDamage>prende</style>."
                    + "\n<style=cStack>Nivel II:</style> cada <style=cIsUtility>4,5 s</style>."
                    + "\n<style=cStack>Nivel III:</style> cada <style=cIsUtility>4 s</style>, y además un pilar de "
                    + "<style=cIsDamage>Kagutsuchi</style> bajo ellos: <style=cIsDamage>1500 %</style> en "
                    + "<style=cIsDamage>4 m</style>.", lang);
                Modules.Language.Add(s + "LORE",
                    "El Susanoo del Mangekyō Eterno llevaba un escudo que se bebía lo que le "
                    + "golpeaba y lo devolvía en fuego negro. Un pedazo aún desvía el primer "
                    + "golpe que se atreve a venir de frente.", lang);
            }

            // These follow the same pattern as s. f + "NAME" has to match the key CreateItem built
            // for "FLAME", and r + "NAME" the key it built for "RIBCAGE".
            const string f = TOKEN + "FLAME_";
            const string r = TOKEN + "RIBCAGE_";
            Modules.Language.Add(f + "NAME", "Amaterasu's Flame");
            Modules.Language.Add(f + "PICKUP",
                "Your hits may set enemies alight with black flames that never go out. More copies make them eternal.");
            Modules.Language.Add(f + "DESC",
                "<style=cIsDamage>20%</style> chance on hit to set an enemy alight: "
                + "<style=cIsDamage>150%</style> base damage, then <style=cIsDamage>200%</style> per second until it "
                + "dies. Up to <style=cIsUtility>4</style> burn at once; a burning enemy's death passes them on to "
                + "the nearest."
                + "\n<style=cStack>Level II:</style> Burns for <style=cIsDamage>350%</style> per second, up to "
                + "<style=cIsUtility>8</style> at once, and a death's flames <style=cIsUtility>leap to 2</style>."
                + "\n<style=cStack>Level III:</style> <style=cIsUtility>Eternal flame</style>: "
                + "<style=cIsDamage>500%</style> per second; whoever burns takes <style=cIsDamage>+15% damage</style> "
                + "from everyone, and every <style=cIsUtility>2s</style> the fire spreads by itself.");
            Modules.Language.Add(f + "LORE",
                "\"The black flames of Amaterasu burn whatever the eye looks at, and they "
                + "burn until there's nothing left to burn.\" It was never meant to be held. "
                + "It was meant to be looked at, once.");
            Modules.Language.Add(r + "NAME", "Susanoo's Ribcage");
            Modules.Language.Add(r + "PICKUP",
                "A blow that would leave you low is blocked, and you can't be hurt for a moment. More copies strike back.");
            Modules.Language.Add(r + "DESC",
                "A hit that would leave you under <style=cIsHealing>30%</style> health is <style=cIsUtility>blocked"
                + "</style>, and you take no damage for <style=cIsUtility>3s</style>. Recharges in "
                + "<style=cIsUtility>25s</style>."
                + "\n<style=cStack>Level II:</style> <style=cIsUtility>Recharges in 20s</style>, and its "
                + "<style=cIsUtility>arm</style> sweeps round you for <style=cIsDamage>1200%</style> in "
                + "<style=cIsDamage>12m</style>."
                + "\n<style=cStack>Level III:</style> <style=cIsUtility>Susanoo</style>: the blow deals "
                + "<style=cIsDamage>3000%</style> in <style=cIsDamage>16m</style> and you gain a "
                + "<style=cIsHealing>barrier of 50%</style> of your health.");
            Modules.Language.Add(r + "LORE",
                "The first thing the Susanoo raises is its bones: a cage of chakra round the "
                + "one who calls it, before the flesh, before the armor, before the sword. "
                + "Some of it never went back into the eye.");
            // This repeats the shield's locale loop for the flame and the ribcage. Both Spanish
            // codes get the same strings, so editing one locale means editing this one block.
            foreach (var lang in new[] { "es-419", "es-ES" })
            {
                Modules.Language.Add(f + "NAME", "Llama de Amaterasu", lang);
                Modules.Language.Add(f + "PICKUP",
                    "Tus golpes pueden prender a los enemigos con llamas negras que no se apagan. "
                    + "Más copias las hacen eternas.", lang);
                Modules.Language.Add(f + "DESC",
                    "<style=cIsDamage>20 %</style> de probabilidad al golpear de prender a un enemigo: "
                    + "<style=cIsDamage>150 %</style> de daño base y <style=cIsDamage>200 %</style> por segundo "
                    + "hasta que muera. Hasta <style=cIsUtility>4</style> arden a la vez; al morir, las llamas pasan "
                    + "al más cercano."
                    + "\n<style=cStack>Nivel II:</style> Quema con un <style=cIsDamage>350 %</style> por segundo, "
                    + "hasta <style=cIsUtility>8</style> a la vez, y al morir <style=cIsUtility>saltan a 2</style>."
                    + "\n<style=cStack>Nivel III:</style> <style=cIsUtility>Llama eterna</style>: "
                    + "<style=cIsDamage>500 %</style> por segundo; quien arde recibe un <style=cIsDamage>+15 % de "
                    + "daño</style> de todos, y cada <style=cIsUtility>2 s</style> el fuego se contagia solo.", lang);
                Modules.Language.Add(f + "LORE",
                    "\"Las llamas negras de Amaterasu queman lo que el ojo mira, y queman hasta que no queda "
                    + "nada que quemar.\" Nunca fue para sostenerla en la mano. Era para mirarla, una vez.", lang);
                Modules.Language.Add(r + "NAME", "Costillar del Susanoo", lang);
                Modules.Language.Add(r + "PICKUP",
                    "Un golpe que te dejaría muy bajo de vida queda bloqueado, y un momento no recibes daño. "
                    + "Más copias devuelven el golpe.", lang);
                Modules.Language.Add(r + "DESC",
                    "Un golpe que te dejaría por debajo del <style=cIsHealing>30 %</style> de vida queda "
                    + "<style=cIsUtility>bloqueado</style>, y no recibes daño <style=cIsUtility>3 s</style>. Se "
                    + "recarga en <style=cIsUtility>25 s</style>."
                    + "\n<style=cStack>Nivel II:</style> <style=cIsUtility>Se recarga en 20 s</style>, y su "
                    + "<style=cIsUtility>brazo</style> barre a tu alrededor con un <style=cIsDamage>1200 %</style> "
                    + "en <style=cIsDamage>12 m</style>."
                    + "\n<style=cStack>Nivel III:</style> <style=cIsUtility>Susanoo</style>: el golpe hace "
                    + "<style=cIsDamage>3000 %</style> en <style=cIsDamage>16 m</style> y ganas una <style=cIsHealing>"
                    + "barrera del 50 %</style> de tu vida.", lang);
                Modules.Language.Add(r + "LORE",
                    "Lo primero que alza el Susanoo son sus huesos: una jaula de chakra alrededor de quien lo "
                    + "invoca, antes que la carne, antes que la armadura, antes que la espada. Algo de eso nunca "
                    + "volvió al ojo.", lang);
            }
        }
    }
}
