// Stand-in for the game's HUD (RoR2.UI): the player's HUD with its main container and skill icons; draws nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2.UI
{
    public class HUD : MonoBehaviour
    {
        private static readonly List<HUD> instances = new List<HUD>();
        public GameObject mainContainer;
        public SkillIcon[] skillIcons = new SkillIcon[0];
        public LocalUser localUserViewer;
        public CharacterMaster targetMaster;
        public GameObject targetBodyObject
        {
            get
            {
                // Unlike the game's HUD, which gives null when no target master is set, this stub
                // falls back to the master of the viewing or first local user.
                var m = targetMaster ? targetMaster : (localUserViewer ?? LocalUserManager.GetFirstLocalUser()).cachedMaster;
                return m ? m.GetBodyObject() : null;
            }
        }

        private void Awake() => On.RoR2.UI.HUD.CallAwake(this, self => self.OrigAwake());

        private void OrigAwake()
        {
            if (!mainContainer)
            {
                mainContainer = new GameObject("MainContainer");
                mainContainer.transform.SetParent(transform, false);
            }
            if (skillIcons.Length == 0)
            {
                skillIcons = new SkillIcon[4];
                for (int i = 0; i < 4; i++)
                {
                    var go = new GameObject("Skill" + (i + 1));
                    go.transform.SetParent(mainContainer.transform, false);
                    skillIcons[i] = go.AddComponent<SkillIcon>();
                }
            }
        }

        private void OnEnable() => instances.Add(this);
        private void OnDisable() => instances.Remove(this);
    }

    public class SkillIcon : MonoBehaviour
    {
        public TMPro.TextMeshProUGUI stockText, cooldownText;
    }
}
