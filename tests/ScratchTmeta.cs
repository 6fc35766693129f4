using System;
using System.IO;
using System.Linq;
using Example;
using RoR2;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ScratchTmeta
    {
        static void P(string s) => File.AppendAllText("/tmp/tmeta/out.txt", s + "\n");
        [Fact]
        public void Explore()
        {
            File.WriteAllText("/tmp/tmeta/out.txt", "");
            Host.StartStage();
            AkSoundEngine.posted.Clear();
            var s = Host.SpawnSasuke(Vector3.zero);
            Host.Run(3f);
            P("posted: " + string.Join(",", AkSoundEngine.posted.Select(p => p.eventName)));
            P("banks: " + string.Join(",", AkSoundEngine.loadedBanks));
            var user = LocalUserManager.GetFirstLocalUser();
            P("cached body: " + user.cachedBody + " master " + user.cachedMaster);
            var mgr = AchievementManager.GetUserAchievementManager(user);
            P("achievements: " + string.Join(",", mgr.achievementsList.Select(a => a.achievementDef.identifier)));
            var model = s.modelLocator.modelTransform;
            P("model: " + model + " msc " + model.GetComponent<ModelSkinController>()?.skins.Length + " idx " + model.GetComponent<ModelSkinController>()?.currentSkinIndex);
            foreach (var n in new[]{"SasukeBody","SasukeCloak","SasukeSkinBody","SasukeSkinPoncho","SasukeSkinSchool"})
                P(n + " active " + model.GetComponent<ChildLocator>().FindChild(n)?.gameObject.activeSelf);
            var e = Host.SpawnEnemy(new Vector3(0,0,3));
            Host.Run(0.1f);
            AkSoundEngine.posted.Clear();
            s.healthComponent.TakeDamage(new DamageInfo { attacker = e.gameObject, damage = s.healthComponent.fullCombinedHealth * 0.3f, position = s.corePosition });
            Host.Run(0.2f);
            P("after hit: " + string.Join(",", AkSoundEngine.posted.Select(p => p.eventName)) + " hp " + s.healthComponent.health);
            P("errors: " + string.Join("\n", Engine.errors.Take(3)));
            P("log: " + string.Join("\n", Host.log.TakeLast(10)));
        }
    }
}
