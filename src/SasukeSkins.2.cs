/*
 * Builds the character's two skins, the default and the poncho, by choosing which of four child
 * objects of the model are shown. It then gives the same SkinDef array to the model's skin
 * controller and to the display prefab's skin controller, so that the pick screen and the in-game
 * body list the skins in the same order. Init needs a model whose ChildLocator exposes all four
 * child names.
 */
using R2API;
using RoR2;
using UnityEngine;
using SasukeMangekyouMod.Modules;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou
{
    public static class SasukeSkins
    {
        /// <summary>
        /// The default skin's object pair comes first. The poncho skin's pair follows below, and
        /// the two skins swap these pairs.
        /// </summary>
        public const string Body = "SasukeBody";
        public const string Cloak = "SasukeCloak";

        public const string PonchoBody = "SasukeSkinBody";
        public const string Poncho = "SasukeSkinPoncho";

        /// <summary>
        /// Index 0 is the default skin and index 1 is the poncho, as set in Init. Both skin
        /// controllers share this array.
        /// </summary>
        public static SkinDef[] skins;

        public static void Init(CharacterModel model, GameObject display, Sprite defaultIcon)
        {
            ChildLocator children = model.GetComponent<ChildLocator>();

            // This local helper turns child names into their GameObjects through the locator. It
            // reads .gameObject directly from the result of FindChild, so a name the locator lacks
            // makes it fail.
            GameObject[] Renderers(params string[] names) =>
                System.Array.ConvertAll(names, name => children.FindChild(name).gameObject);

            // The last two arguments are reversed in the poncho skin below. As a result, each
            // skin's first list is the other skin's second list.
            SkinDef defaultSkin = Skins.CreateSkinDef("DEFAULT_SKIN",
                defaultIcon,
                model.baseRendererInfos,
                model.gameObject,
                Renderers(Body, Cloak),
                Renderers(PonchoBody, Poncho));

            // The token passed here is the one SasukeTokens registers as SKIN_PONCHO_NAME. The
            // icon is built from four colors rather than loaded from a sprite.
            SkinDef alt = Skins.CreateSkinDef("QUANENIA_SASUKEMANGEKYOU_SKIN_PONCHO_NAME",
                Skins.CreateSkinIcon(
                    new Color(0.55f, 0.30f, 0.75f),
                    new Color(0.98f, 0.55f, 0.15f),
                    new Color(0.12f, 0.12f, 0.16f),
                    new Color(0.45f, 0.60f, 0.30f)),
                model.baseRendererInfos,
                model.gameObject,
                Renderers(PonchoBody, Poncho),
                Renderers(Body, Cloak));

            skins = new SkinDef[] { defaultSkin, alt };

            // The model gets a new controller each time this runs. The display below reuses one if
            // it already has it.
            ModelSkinController modelController = model.gameObject.AddComponent<ModelSkinController>();
            modelController.skins = skins;

            ModelSkinController displayController = display.GetComponent<ModelSkinController>();
            // The display prefab may already carry a controller, so one is added only when it is
            // missing.
            if (!displayController)
            {
                displayController = display.AddComponent<ModelSkinController>();
            }
            displayController.skins = skins;
        }
    }
}
