/*
 * Builds the survivor's three skins from child objects found through the model's ChildLocator and
 * installs them on both the in-game model and the display object. Each skin lists which of five
 * named child objects belong to it and which do not. The default skin has no unlock requirement,
 * while the other two are tied to unlockables. The resulting array is stored in skins and shared
 * by both controllers, so its order fixes each skin's index.
 */
using System;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;
using SasukeMangekyouMod.Modules;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou {
    public static class SasukeSkins {
        public const string Body = "SasukeBody";
        public const string Cloak = "SasukeCloak";
        public const string PonchoBody = "SasukeSkinBody";
        public const string Poncho = "SasukeSkinPoncho";
        public const string School = "SasukeSkinSchool";
        public static SkinDef[] skins;

        public static void Init(CharacterModel model, GameObject display, Sprite defaultIcon) {
            ChildLocator children = model.GetComponent<ChildLocator>();
            // Maps child names to their GameObjects. Every name must be registered in the
            // ChildLocator, since a missing child yields a null Transform and reading gameObject
            // from it throws.
            GameObject[] gv(params string[] names) => Array.ConvertAll(names, name => children.FindChild(name).gameObject);

            SkinDef defaultSkin = Skins.CreateSkinDef(
                "DEFAULT_SKIN",
                defaultIcon,
                model.baseRendererInfos,
                model.gameObject,
                gv(Body, Cloak),
                gv(PonchoBody, Poncho, School),
                null);

            string ponchoNameToken = "QUANENIA_SASUKEMANGEKYOU_SKIN_PONCHO_NAME";
            Sprite ponchoIcon = Skins.CreateSkinIcon(
                new Color(0.55f, 0.3f, 0.75f),
                new Color(0.98f, 0.55f, 0.15f),
                new Color(0.12f, 0.12f, 0.16f),
                new Color(0.45f, 0.6f, 0.3f));
            // As with every skin here, the two name lists split all five children with no overlap.
            // For example, poncho takes PonchoBody and Poncho and leaves out Body, Cloak and
            // School.
            SkinDef poncho = Skins.CreateSkinDef(
                ponchoNameToken,
                ponchoIcon,
                model.baseRendererInfos,
                model.gameObject,
                gv(PonchoBody, Poncho),
                gv(Body, Cloak, School),
                SasukeMastery.Unlockable(ponchoNameToken, ponchoIcon));

            string schoolNameToken = "QUANENIA_SASUKEMANGEKYOU_SKIN_SCHOOL_NAME";
            Sprite schoolIcon = Skins.CreateSkinIcon(
                new Color(0.12f, 0.14f, 0.25f),
                new Color(0.95f, 0.95f, 0.98f),
                new Color(0.2f, 0.18f, 0.25f),
                new Color(0.42f, 0.26f, 0.2f));
            SkinDef school = Skins.CreateSkinDef(
                schoolNameToken,
                schoolIcon,
                model.baseRendererInfos,
                model.gameObject,
                gv(School),
                gv(Body, Cloak, PonchoBody, Poncho),
                TakaFalseSon.Unlockable(schoolNameToken, schoolIcon));

            // Default first, then poncho, then school; these positions are the skin indices both
            // controllers see.
            skins = new SkinDef[] { defaultSkin, poncho, school };
            model.gameObject.AddComponent<ModelSkinController>().skins = skins;

            // The display object may already carry a controller, so it is reused when present and
            // added only otherwise, then given the same array.
            ModelSkinController ms = display.GetComponent<ModelSkinController>();
            if (!ms) ms = display.AddComponent<ModelSkinController>();
            ms.skins = skins;
        }
    }
}
