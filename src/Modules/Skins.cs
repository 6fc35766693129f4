/*
 * Builds SkinDefs and square icon sprites that are split into four coloured triangles.
 * CreateSkinDef copies the renderer infos and merges the shown and hidden objects into one
 * activation list, with the shown objects first.
 */
using System.Linq;
using RoR2;
using UnityEngine;

namespace SasukeMangekyouMod.Modules
{
    public static class Skins
    {
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] rendererInfos, GameObject root,
            GameObject[] shown, GameObject[] hidden, UnlockableDef unlockableDef = null)
        {
            SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = skin.nameToken = skinName;
            skin.icon = skinIcon;
            // Clone copies the array of structs, so later edits to the caller's array do not reach
            // the skin.
            skin.rendererInfos = (CharacterModel.RendererInfo[])rendererInfos.Clone();
            skin.rootObject = root;
            skin.gameObjectActivations = shown.Select(part => new SkinDef.GameObjectActivation { gameObject = part, shouldActivate = true })
                .Concat(hidden.Select(part => new SkinDef.GameObjectActivation { gameObject = part, shouldActivate = false })).ToArray();
            skin.unlockableDef = unlockableDef;
            return skin;
        }

        // The game's skin icon: a square cut along its diagonals into four coloured triangles.
        public static Sprite CreateSkinIcon(Color top, Color right, Color bottom, Color left)
        {
            const int size = 128;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color32[] pixels = new Color32[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    pixels[y * size + x] = y >= x ? (y >= size - 1 - x ? top : left) : (y >= size - 1 - x ? right : bottom);
            texture.SetPixels32(pixels);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
        }
    }
}
