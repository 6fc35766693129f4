using System;
using System.IO;
using System.Linq;
using Example;
using RoR2;
using UnityEngine;
using Xunit;
using SasukeMangekyouMod.Forms;
using SasukeMangekyouMod.Survivors.SasukeMangekyou;
using SasukeMangekyouMod.Survivors.SasukeMangekyou.MangekyouForm;

namespace Tests
{
    public class ScratchTforms
    {
        static void P(string s) => File.AppendAllText("/tmp/tforms/out.txt", s + "\n");
        static void Key() { Input.SetKey(KeyCode.X, true); Engine.Step(Host.Frame); Input.SetKey(KeyCode.X, false); Engine.Step(Host.Frame); }
        [Fact]
        public void Explore()
        {
            File.WriteAllText("/tmp/tforms/out.txt", "");
            Host.StartStage();
            var s = Host.SpawnSasuke(Vector3.zero);
            Host.Run(1.1f);
            var e = Host.SpawnEnemy(new Vector3(0, 0, 5));
            Host.Run(0.1f);
            P("state " + Host.StateOf(s, "Body") + " gauge " + s.GetBuffCount(MangekyouContent.gaugeBuff));
            FormGauge.Add(s, 30f);
            P("gauge " + s.GetBuffCount(MangekyouContent.gaugeBuff));
            Key();
            P("after key: " + Host.StateOf(s, "Body") + " form " + s.HasBuff(MangekyouContent.formBuff) + " prim " + s.skillLocator.primary.skillDef?.skillName);
            Host.Run(0.5f);
            P("enemy mark " + e.HasBuff(SasukeBuffs.sharinganMarkBuff) + " state " + Host.StateOf(e, "Body") + " gauge " + FormGauge.Of(s).value + " body " + Host.StateOf(s, "Body"));
            Host.Run(1f);
            P("gauge after 1.5 " + FormGauge.Of(s).value);
            Key();
            P("after key2: " + Host.StateOf(s, "Body") + " form " + s.HasBuff(MangekyouContent.formBuff) + " prim " + s.skillLocator.primary.skillDef?.skillName + " blind " + MangekyouContent.IsBlind(s) + " gauge " + FormGauge.Of(s).value);
            FormGauge.Add(s, 30f); Host.Run(0.5f); Key(); Host.Run(0.5f);
            P("again: " + Host.StateOf(s, "Body") + " form " + s.HasBuff(MangekyouContent.formBuff));
            Host.Run(6.5f);
            P("after drain: " + Host.StateOf(s, "Body") + " form " + s.HasBuff(MangekyouContent.formBuff) + " blind " + MangekyouContent.IsBlind(s)+ " prim " + s.skillLocator.primary.skillDef?.skillName);
            P("errors: " + string.Join("\n", Engine.errors.Take(5)));
            P("log: " + string.Join("\n", Host.log.Where(l => !l.StartsWith("[Info")).Take(10)));
        }
    }
}
