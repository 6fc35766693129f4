// Stand-in for the game (RoR2): the body's model side (ModelLocator, CharacterModel with renderer infos and overlays, ChildLocator, AimAnimator, ModelSkinController, ModelPanelParameters) and camera parameters. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public enum VisibilityLevel { Invisible, Cloaked, Revealed, Visible }

    public partial class ModelLocator : MonoBehaviour
    {
        [SerializeField] Transform _modelTransform;
        public Transform modelBaseTransform;
        public event Action<Transform> onModelChanged;
        public Transform modelTransform { get => _modelTransform; set { if (_modelTransform == value) return; _modelTransform = value; onModelChanged?.Invoke(value); } }
    }

    public partial class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public bool ignoreOverlays;
        }
        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public int invisibilityCount;
        public readonly List<TemporaryOverlayInstance> temporaryOverlays = new List<TemporaryOverlayInstance>();
        /// <summary>
        /// This stub never yields Cloaked or Revealed; the game's model takes its visibility level
        /// from the body, cloaking included, rather than from a counter alone.
        /// </summary>
        public VisibilityLevel visibility => invisibilityCount > 0 ? VisibilityLevel.Invisible : VisibilityLevel.Visible;
    }

    public class ChildLocator : MonoBehaviour
    {
        [Serializable] public struct NameTransformPair { public string name; public Transform transform; }
        public NameTransformPair[] transformPairs = new NameTransformPair[0];
        public int FindChildIndex(string childName) => Array.FindIndex(transformPairs, p => p.name == childName);
        public Transform FindChild(string childName) => FindChild(FindChildIndex(childName));
        public Transform FindChild(int index) => index >= 0 && index < transformPairs.Length ? transformPairs[index].transform : null;
    }

    public class AimAnimator : MonoBehaviour
    {
        public CharacterDirection directionComponent;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex { get; private set; } = -1;
        // The body's model wears the skin its master picked.
        void Start() { var m = GetComponent<CharacterModel>(); if (m && m.body) ApplySkin((int)m.body.skinIndex); }
        public void ApplySkin(int skinIndex)
        {
            if (skinIndex < 0 || skinIndex >= skins.Length || !skins[skinIndex]) return;
            skins[skinIndex].Apply(gameObject);
            currentSkinIndex = skinIndex;
        }
    }

    public class ModelPanelParameters : MonoBehaviour
    {
        public Transform focusPointTransform, cameraPositionTransform;
        public Quaternion modelRotation = Quaternion.identity;
        public float minDistance = 1f, maxDistance = 10f;
    }

    public struct CharacterCameraParamsData
    {
        public float minPitch, maxPitch, wallCushion, pivotVerticalOffset, fov;
        public Vector3 idealLocalCameraPos;
    }

    public class CharacterCameraParams : ScriptableObject { public CharacterCameraParamsData data; }

    public class CameraTargetParams : MonoBehaviour
    {
        public struct CameraParamsOverrideHandle { internal int id; public bool isValid => id != 0; }
        public struct CameraParamsOverrideRequest { public CharacterCameraParamsData cameraParamsData; public float priority; }
        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
        public readonly List<(CameraParamsOverrideHandle handle, CameraParamsOverrideRequest request)> overrides = new List<(CameraParamsOverrideHandle, CameraParamsOverrideRequest)>();
        int nextId;
        /// <summary>
        /// The transition duration is ignored and the request is only stored in the list; the game
        /// blends the camera toward the highest-priority override over that duration.
        /// </summary>
        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration = 0.2f)
        {
            var h = new CameraParamsOverrideHandle { id = ++nextId };
            overrides.Add((h, request));
            return h;
        }
        public CameraParamsOverrideHandle RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration = 0.2f)
        {
            overrides.RemoveAll(o => o.handle.id == handle.id);
            return default;
        }
    }

    // The model's ragdoll: its bones, left limp when the body dies (nothing simulates them here).
    public class RagdollController : MonoBehaviour
    {
        public Transform[] bones = new Transform[0];
    }
}
