using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using CrawlFurther.Content.Gods.BelMora;
using CrawlFurther.Content.Gods.Jinx;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Bosses
{
    // Two extra fights. Each is a recoloured Boss clone of a vanilla one:
    //   The Leviathan  - BossHydra: drowned palette, brine jets, floodline.
    //   Pandemonium    - BossTentacleBlob: carnival palette, juggle ball, thrown dice, spotlight beam.
    public static partial class BossPack
    {
        public static Boss Leviathan;
        public static Boss Pandemonium;

        static ConfigEntry<bool> s_enabled;
        public static bool Enabled
        {
            get
            {
                if (s_enabled == null && Plugin.I != null)
                    s_enabled = Plugin.I.Config.Bind("Bosses", "Enabled", false,
                        "Build the mod's two bosses (The Leviathan and Pandemonium) and add them to the boss rotation.");
                return s_enabled != null && s_enabled.Value;
            }
        }

        // greens turned blue, reds shifted and dimmed, oranges to a pale blue; everything else kept
        static Color32 Drowned(Color32 c)
        {
            float H, S, V;
            BossFactory.ToHSV(c, out H, out S, out V);
            if (H >= 35f && H <= 110f && S > 0.2f) return BossFactory.HSV(H + 105f, S * 0.85f, V * 0.95f);
            if ((H < 25f || H > 330f) && S > 0.25f) return BossFactory.HSV(H - 18f, S * 0.8f, V * 0.9f);
            if (H >= 15f && H < 35f && S > 0.2f) return BossFactory.HSV(200f, S * 0.35f, V);
            return c;
        }

        // yellow-greens to red, cyans to dim purple, reds to gold, oranges to deep red
        static Color32 Carnival(Color32 c)
        {
            float H, S, V;
            BossFactory.ToHSV(c, out H, out S, out V);
            if (H >= 40f && H <= 80f && S > 0.25f) return BossFactory.HSV(352f, S * 1.5f + 0.1f, V * 1.05f);
            if (H >= 160f && H <= 200f) return BossFactory.HSV(275f, S * 0.6f, V * 0.55f);
            if ((H < 20f || H > 330f) && S > 0.2f) return BossFactory.HSV(42f, S * 1.1f, V * 1.1f);
            if (H >= 20f && H < 40f && S > 0.15f) return BossFactory.HSV(345f, S * 0.9f, V * 0.8f);
            return c;
        }

        static PropTrap Part(GameObject boss, string child)
        {
            foreach (var t in boss.GetComponentsInChildren<PropTrap>(true))
                if (t.gameObject.name == child) return t;
            Plugin.Log.LogWarning("Boss part not found: " + child);
            return null;
        }

        // the clone a recolour made of a vanilla asset the boss shares, found by the vanilla name
        static T Shared<T>(Dictionary<Object, Object> map, string vanillaName) where T : Object
        {
            foreach (var kv in map)
                if (kv.Key != null && kv.Key.name == vanillaName && kv.Value is T) return (T)kv.Value;
            return null;
        }

        // swap the projectile an attack attachment will spawn. attach=false stops it parenting to the face.
        static void SetEffect(PropTrap t, int i, GameObject fx, bool? attach = null)
        {
            if (t == null || fx == null) return;
            var atts = R.Get<List<DamageEffectData>>(t, "m_attackDamageEffects");
            if (i < 0 || i >= atts.Count) return;
            atts[i].m_object = fx;
            if (attach.HasValue) atts[i].m_attach = attach.Value;
        }

        // ---------------------------------------------------------------- The Leviathan
        static void BuildLeviathan()
        {
            var src = FxFactory.Vanilla("BossHydra");
            if (src == null) return;                                     // folder missing -> nothing registered
            var map = new Dictionary<Object, Object>();
            var catalogues = new HashSet<string> { "AtlasBossHydra" };
            var art = BossFactory.LoadArt("BossLeviathanArt", BossFactory.VanillaAtlas("AtlasBossHydra"));
            var go = BossFactory.RecolorClone(src, "ModBossLeviathan", "Drowned", Drowned, catalogues, map, art);
            BossFactory.Relink(map, art);
            var boss = go.GetComponent<Boss>();
            R.Set(boss, "m_displayName", "- Challenge THE LEVIATHAN -");

            // brine jet: a reskinned clone of the hydra's dropper. Its trail gets its own drowned copy
            // and the goo status.
            var jet = FxFactory.Clone("FX_hydra_flamethrower_dropperA", "ModLevBrineJet");
            if (jet != null && art != null)
            {
                BossFactory.Reskin(jet, "Drowned", Drowned, catalogues, map, art);
                map[jet] = jet;
            }
            var tr0 = jet != null ? R.Get<GameObject>(jet.GetComponent<ParticleMotion>(), "m_trailObject") : null;
            if (tr0 != null)
            {
                var tr = MonsterFactory.ClonePrefab(tr0, "ModLevBrineJetParticle");
                if (art != null)
                {
                    BossFactory.Reskin(tr, "Drowned", Drowned, catalogues, map, art);
                    map[tr] = tr;
                }
                else
                    foreach (var s in tr.GetComponentsInChildren<exSprite>(true))
                        s.color = new Color(0.45f, 0.95f, 0.9f, 1f);
                foreach (var d in tr.GetComponentsInChildren<DamageEffect>(true))
                {
                    R.Set(d, "m_status", FxFactory.GetStatus("StatusLavaSteveGoo"));
                    R.Set(d, "m_statusChance", 0.5f);
                }
                foreach (var ct in tr.GetComponentsInChildren<ColorTinter>(true)) ct.enabled = false; // keep ours
                R.Set(jet.GetComponent<ParticleMotion>(), "m_trailObject", tr);
            }
            // TrapA: effect slots 1-6 all fire the brine jet.
            var trapA = Part(go, "TrapA");
            for (int i = 1; i <= 6; i++) SetEffect(trapA, i, jet);

            // TrapB: slots 1 and 4 fire the hook, loose from the face.
            var trapB = Part(go, "TrapB");
            SetEffect(trapB, 1, BelMoraFx.Hook, false);
            SetEffect(trapB, 4, BelMoraFx.Hook, false);

            // its small projectiles (the shared ones it spawns): vanilla charge, our detonation
            var smallShot = Shared<GameObject>(map, "DFX_hydra_smallProjectile");
            var smallShotBehind = Shared<GameObject>(map, "DFX_hydra_smallProjectileBehind");
            foreach (var sp in new[] { smallShot, smallShotBehind })
                if (sp != null && BelMoraFx.Brine != null) R.Set(sp.GetComponent<Effect>(), "m_spawnOnDestroy", BelMoraFx.Brine);

            if (art != null)
            {
                BossFactory.Relink(map, art);
                BossFactory.ArtOf[boss] = art;
            }
            BossFactory.ReskinAll(go, map, BossFactory.LoadArt("BossLeviathanFx", BossFactory.VanillaAtlas("AtlasEffectsShared")));
            FxFactory.OnSpawn[go] = i => { var b = i.GetComponent<BossBrain>() ?? i.AddComponent<BossBrain>(); b.kind = BossBrain.Kind.Leviathan; };
            Leviathan = boss;
            BossFactory.Built.Add(boss);
            Plugin.Log.LogInfo("Boss built: The Leviathan (" + map.Count + " reskinned assets, "
                               + (art != null ? art.count + " redrawn frames" : "colour fallback") + ")");
        }

        // ------------------------------------------------------------- Pandemonium
        static void BuildPandemonium()
        {
            var src = FxFactory.Vanilla("BossTentacleBlob");
            if (src == null) return;
            var map = new Dictionary<Object, Object>();
            var catalogues = new HashSet<string> { "AtlasBoss" };
            var art = BossFactory.LoadArt("BossPandemoniumArt", BossFactory.VanillaAtlas("AtlasBoss"));
            var go = BossFactory.RecolorClone(src, "ModBossPandemonium", "Carnival", Carnival, catalogues, map, art);
            BossFactory.Relink(map, art);
            var boss = go.GetComponent<Boss>();
            R.Set(boss, "m_displayName", "- Challenge PANDEMONIUM -");

            // left tentacle's first slot throws the juggle ball
            var left = Part(go, "TentacleL");
            SetEffect(left, 0, JinxFx.JuggleBall);

            // thrown die: bursts into confetti
            var die = FxKit.Projectile("ModBossDie", "webBall", "FxDie", "Fly",
                230f, 0.9f, 0.5f, 0.8f, null, 1f, 25f, 12f, false, true);
            if (die != null)
            {
                Strike.Collider(die, 13f, 12f, 0f, 0f);
                FxFactory.SetEffect(die, false, 0.9f, 0f, 0f, JinxFx.ConfettiPop, null, null, null, false);
                FxFactory.OnSpawn[die] = i =>
                {
                    // a fresh chance roll for every die
                    var c = i.GetComponent<ChanceFx>() ?? i.AddComponent<ChanceFx>();
                    c.randomDamage = true;
                    c.baseDamage = 0.3f;
                    c.enabled = false; c.enabled = true;
                    // a readout of the roll, up to six
                    var ro = i.GetComponent<RollReadout>() ?? i.AddComponent<RollReadout>();
                    ro.fromSource = true;
                    ro.max = 6;
                };
            }
            var right = Part(go, "TentacleR");       // right tentacle throws the die from two slots
            SetEffect(right, 0, die); SetEffect(right, 2, die);

            // spotlight: the beam and its end get the carnival effect art
            var spots = BossFactory.LoadArt("BossPandemoniumFx", BossFactory.VanillaAtlas("AtlasEffectsShared"));
            var sb = FxFactory.Clone("BossBeam", "ModSpotlightBeam");
            if (sb != null && spots != null)
            {
                var so = new HashSet<string> { spots.vanillaName };
                BossFactory.Reskin(sb, spots.sheet, null, so, map, spots);
                map[sb] = sb;
                var se = FxFactory.Vanilla("BossBeamEnd");
                GameObject sl = se != null && map.TryGetValue(se, out var sp) ? sp as GameObject : null;
                if (sl == null && se != null) sl = BossFactory.RecolorClone(se, "ModSpotlightBeamEnd", spots.sheet, null, so, map, spots, 2);
                if (sl != null)
                {
                    sl.name = "ModSpotlightBeamEnd";
                    FxFactory.SetEffect(sb, true, 0f, 0f, 0f, sl, null, null, null, null);
                }
            }
            else if (sb != null)
                foreach (var s in sb.GetComponentsInChildren<exSprite>(true)) s.color = new Color(1f, 0.85f, 0.45f, 1f);
            var eye = Part(go, "Eye");
            SetEffect(eye, 0, sb);                                   // the eye fires the beam

            if (art != null)
            {
                BossFactory.ArtOf[boss] = art;
            }
            BossFactory.ReskinAll(go, map, spots);
            FxFactory.OnSpawn[go] = i => { var b = i.GetComponent<BossBrain>() ?? i.AddComponent<BossBrain>(); b.kind = BossBrain.Kind.Pandemonium; };
            Pandemonium = boss;
            BossFactory.Built.Add(boss);
            Plugin.Log.LogInfo("Boss built: Pandemonium (" + map.Count + " reskinned assets, "
                               + (art != null ? art.count + " redrawn frames" : "colour fallback") + ")");
        }

        // ------------------------------------------------------------ registration
        public static void Register()
        {
            if (!Enabled) { Plugin.Log.LogInfo("Bosses switched off (Bosses.Enabled = false)"); return; }
            try { BuildLeviathan(); } catch (System.Exception e) { Plugin.Log.LogError("Leviathan failed: " + e); }
            try { BuildPandemonium(); } catch (System.Exception e) { Plugin.Log.LogError("Pandemonium failed: " + e); }
            Strike.KeepAllScales();
        }
    }

    // Extra specials for our bosses while the encounter runs.
    //   Leviathan - every 8-11s: a floodline wave from a random side plus two brine bursts near the hero.
    //   Pandemonium - every 10-13s: the wheel shows, then either a knife storm, a confetti fan,
    //               or two jack-in-the-box spawns.
    public class BossBrain : MonoBehaviour
    {
        public enum Kind { Leviathan, Pandemonium }
        public Kind kind;
        float m_timer;

        Health m_health;
        void OnEnable() { m_timer = 8f; m_health = null; foreach (var h in GetComponentsInChildren<Health>(true)) if (m_health == null || h.GetHealthMax() > m_health.GetHealthMax()) m_health = h; }
        DamageSource Src { get { return new DamageSource(gameObject, gameObject, null); } }

        bool Active { get {
            if (!SystemLevel.GetBossEncounterActive()) return false;
            if (m_health != null && !m_health.IsAlive()) return false;       // the boss itself is dead
            return ModUtil.Hero() != null;
        } }

        void Update()
        {
            if (!Active) return;
            m_timer -= Time.deltaTime;
            if (m_timer > 0f) return;
            var hero = (Vector2)ModUtil.Hero().transform.position;
            if (kind == Kind.Leviathan) { Tide(hero); m_timer = Random.Range(8f, 11f); }
            else { StartCoroutine(Misfortune(hero)); m_timer = Random.Range(10f, 13f); }
        }

        // floodline: a wall advancing across the street close above the hero, from a random side
        void Tide(Vector2 hero)
        {
            if (BelMoraFx.Wave != null)
            {
                bool fromRight = Random.value < 0.5f;
                var start = hero + new Vector2(fromRight ? 120f : -120f, 8f);
                FxFactory.SpawnOwned(BelMoraFx.Wave, start, Src, fromRight ? 180f : 0f);
            }
            if (BelMoraFx.Brine != null)
                for (int i = 0; i < 2; i++)
                {
                    var ang = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f)) * Vector2.right;
                    var pos = hero + (Vector2)ang * Random.Range(18f, 40f);
                    FxFactory.SpawnOwned(BelMoraFx.Brine, ModUtil.SafePoint(hero, pos, 6f), Src, 0f);
                }
        }

        // live jack-in-the-box minions still standing
        internal static int LiveJacks()
        {
            int n = 0;
            foreach (var p in UnityEngine.Object.FindObjectsOfType<Player>())
                if (p != null && p.gameObject.name.StartsWith("ModJackMinion")
                    && p.GetComponent<Health>() is Health h && h.IsAlive()) n++;
            return n;
        }

        IEnumerator Misfortune(Vector2 hero)
        {
            if (JinxFx.Wheel != null)
                SystemPool.Spawn(JinxFx.Wheel, (Vector3)(((Vector2)transform.position) + new Vector2(0f, 40f)));
            yield return new WaitForSeconds(0.8f);
            if (!Active) yield break;
            hero = ModUtil.Hero() != null ? (Vector2)ModUtil.Hero().transform.position : hero;
            int pick = Random.Range(0, 3);
            if (pick == 0 && JinxFx.KnifeRain != null)
            {   // knife storm: one on the hero, then a ring around it
                for (int i = 0; i < 7; i++)
                {
                    var ang = Quaternion.Euler(0f, 0f, i * 60f + Random.Range(-15f, 15f)) * Vector2.right;
                    var pos = i == 0 ? Vector2.zero : (Vector2)ang * Random.Range(14f, 30f);
                    FxFactory.SpawnOwned(JinxFx.KnifeRain, ModUtil.SafePoint(hero, hero + pos, 6f), Src, 0f);
                    yield return new WaitForSeconds(0.1f);
                    if (!Active) yield break;
                }
            }
            else if (pick == 1 && JinxFx.ConfettiPop != null)
            {   // confetti fan: five cannons around the hero
                for (int i = 0; i < 5; i++)
                {
                    var ang = Quaternion.Euler(0f, 0f, i * 72f + 20f) * Vector2.right;
                    FxFactory.SpawnOwned(JinxFx.ConfettiPop, ModUtil.SafePoint(hero, hero + (Vector2)ang * 26f, 6f), Src, 0f);
                    yield return new WaitForSeconds(0.08f);
                    if (!Active) yield break;
                }
            }
            else if (JinxFx.JackSpawner != null && LiveJacks() < 4)
            {   // jack-in-the-box: two spawners on opposite sides of the hero, while fewer than 4 live
                float ang = Random.Range(0f, 360f);
                for (int i = 0; i < 2; i++)
                {
                    var dir = Quaternion.Euler(0f, 0f, ang + i * 180f) * Vector2.right;
                    FxFactory.SpawnOwned(JinxFx.JackSpawner, ModUtil.SafePoint(hero, hero + (Vector2)dir * 34f, 6f), null, 0f);
                }
            }
        }

    }
}
