using System;
using UnityEngine;
using RoR2;
using KizunaMod;
using EntityStates;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.Items;

namespace SasukeMangekyouMod.Survivors.SasukeMangekyou.Boss
{
    // Chooses the rival's second phase as his first bar empties: the Mangekyō, or (by a coin flip
    // or the tkboss_branch dev command) the Susanoo branch with three phases, its own awakenings,
    // subtitles and reward table.
    public class TakaBossBranch : MonoBehaviour
    {
        private KizunaRivalBoss rival;
        private CharacterBody body;
        private bool drawn;

        private void Awake()
        {
            rival = GetComponent<KizunaRivalBoss>();
            body = GetComponent<CharacterBody>();
            if (!rival) return;
            // Without a rival component nothing is hooked and the branch never changes.
            rival.onBeforeChange += Draw;
            rival.onPhaseTwo += Titled;
            rival.onPhaseThree += Titled;
        }

        private void Draw(KizunaRivalBoss boss)
        {
            // The draw happens once, and only as phase 1 ends.
            if (boss.phase != 1 || drawn) return;
            drawn = true;
            string pick = TakaBossSusanoo.forcedBranch;
            // A forced pick wins. With none, the Susanoo branch has a 50% chance.
            bool susanoo = pick == "susanoo" || (pick != "mangekyou" && UnityEngine.Random.value < 0.5f);
            Log.Info($"the Taka rival's second phase: {(susanoo ? "the Susanoo branch" : "the Mangekyō")}");
            // The Mangekyō branch leaves the rival's own settings untouched.
            if (!susanoo) return;
            // the Susanoo branch: first bar → Susanoo awakening → Susanoo bar → EMS awakening → EMS bar
            boss.phaseCount = 3;
            boss.transitionState = new SerializableEntityStateType(typeof(BossSusAwaken));
            boss.transitionStateThree = new SerializableEntityStateType(typeof(BossEmsAwaken));
            boss.phaseTwoSubtitleToken = TakaBossSusanoo.SusSubtitle;
            boss.phaseThreeSubtitleToken = TakaBossSusanoo.EmsSubtitle;
            boss.longestChange = 14f;
            // The reward table is swapped only if the Susanoo drop table exists.
            if (TakaItems.susanooDropTable) boss.SetRewardTable(TakaItems.susanooDropTable);
        }

        private void Titled(KizunaRivalBoss boss)
        {
            int stage = TakaBossSusanoo.Stage(body);
            // At stage 0 the subtitle is left as it is.
            if (stage == 1) body.subtitleNameToken = TakaBossSusanoo.SusSubtitle;
            else if (stage == 2) body.subtitleNameToken = TakaBossSusanoo.EmsSubtitle;
        }
    }
}
