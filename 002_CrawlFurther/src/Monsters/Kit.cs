using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    // Helpers that build a PLAYER class's attacks: the effect table, attack
    // records, special attack and the animation clips whose events fire them.
    public static class Kit
    {
        // ------------------------------------------------------------------
        // The player's own lists.
        public static List<AttackData> Attacks(Player p) =>
            R.Get<List<AttackData>>(p, "m_attacks");

        public static List<DamageEffectData> Effects(Player p) =>
            R.Get<List<DamageEffectData>>(p, "m_attackDamageEffects");

        /// <summary>
        /// Append one effect to the player's table and return its index, which
        /// is what an attack's `AnimAttack` event addresses.
        /// </summary>
        public static int AddEffect(Player p, GameObject prefab, bool attach = false,
                                    bool destroyOnAnimEnd = false,
                                    float offsetX = 0f, float offsetY = 0f,
                                    float angle = 0f, float angleMax = float.NaN,
                                    DamageEffectData.eSpawnPoint spawnPoint =
                                        DamageEffectData.eSpawnPoint.Relative,
                                    DamageEffectData like = null)
        {
            List<DamageEffectData> effs = Effects(p);
            DamageEffectData d = like != null ? R.Clone(like) : new DamageEffectData();
            d.m_object = prefab;
            d.m_attach = attach;
            d.m_destroyOnAnimEnd = destroyOnAnimEnd;
            if (like == null || offsetX != 0f) d.m_offsetX = new MinMaxRange(offsetX);
            if (like == null || offsetY != 0f) d.m_offsetY = new MinMaxRange(offsetY);
            d.m_angle = float.IsNaN(angleMax)
                ? new MinMaxRange(angle) : new MinMaxRange(angle, angleMax);
            d.m_scaleX = new MinMaxRange(1f);
            d.m_scaleY = new MinMaxRange(1f);
            d.m_spawnDelay = new MinMaxRange(0f);
            d.m_spawnPoint = spawnPoint;
            effs.Add(d);
            return effs.Count - 1;
        }

        // Sets an effect's vertical offsets used when aiming up and down.
        public static void AimReach(Player p, int effect, float up, float down)
        {
            var effs = Effects(p);
            if (effs == null || effect < 0 || effect >= effs.Count) return;
            effs[effect].m_offsetAimUp = new Vector2(0f, up);
            effs[effect].m_offsetAimDown = new Vector2(0f, -down);
        }

        /// <summary>
        /// One melee or ranged swing cloned from a template. Columns not given
        /// keep the template's values.
        /// </summary>
        public static AttackData Attack(AttackData template, exSpriteAnimClip clip,
                                        float cooldown,
                                        float rangeInner = -1f, float rangeOuter = -1f,
                                        float rangeRetreat = -1f,
                                        bool? retreatWhileAttacking = null)
        {
            AttackData a = R.Clone(template);
            a.m_animationFront = clip;
            a.m_animAngles = new List<AttackDataAnimAngle>();
            a.m_cooldown = cooldown;
            BotAttackData bd = R.Clone(template.m_botData);
            if (rangeInner >= 0f) bd.m_rangeInner = rangeInner;
            if (rangeOuter >= 0f) bd.m_rangeOuter = rangeOuter;
            if (rangeRetreat >= 0f) bd.m_rangeRetreat = rangeRetreat;
            if (retreatWhileAttacking.HasValue) bd.m_retreatWhileAttacking = retreatWhileAttacking.Value;
            a.m_botData = bd;
            return a;
        }

        /// <summary>The object of the `nth` `AnimSound` event in a clip.</summary>
        public static UnityEngine.Object FindSound(exSpriteAnimClip clip, int nth = 0)
        {
            if (clip == null) return null;
            foreach (exSpriteAnimClip.EventInfo ev in clip.eventInfos)
                if (ev.methodName == "AnimSound" && ev.objectParam != null)
                    if (nth-- == 0) return ev.objectParam;
            return null;
        }

        /// <summary>The player's own special-attack record.</summary>
        public static AttackData Special(Player p) =>
            R.Get<AttackData>(p, "m_specialAttack");

        /// <summary>
        /// Writes the special attack and its charge time straight onto the player.
        /// </summary>
        public static void SetSpecial(Player p, AttackData a, float charge)
        {
            R.Set(p, "m_specialAttack", a);
            R.Set(p, "m_specialAttackChargeTime", charge);
        }

        public static void EnableSpecial(Player p, AttackData a, float charge)
        {
            R.Set(p, "m_hasSpecialAttack", true);
            SetSpecial(p, a, charge);
        }

        // Without an order type the attacks take the default order (the enum's zero).
        public static void Order(Player p, Attacks.eAttackOrderType t = default,
                                 float comboReset = -1f)
        {
            R.Set(p, "m_attackOrderType", t);
            if (comboReset >= 0f) R.Set(p, "m_comboResetTime", comboReset);
        }

        /// <summary>Scale a mod effect's own spawned object; only objects whose
        /// name starts with "Mod" are touched.</summary>
        public static void Scale(Player p, int effect, float s)
        {
            DamageEffectData d = Effects(p)[effect];
            if (d.m_object != null && d.m_object.name.StartsWith("Mod"))
                d.m_object.transform.localScale = new Vector3(s, s, 1f);
        }

        // The game object carrying the loaded `AudioCue` of the given name.
        public static GameObject SoundGO(string name)
        {
            foreach (AudioCue c in Resources.FindObjectsOfTypeAll<AudioCue>())
                if (c.gameObject.name == name) return c.gameObject;
            return null;
        }

        // ------------------------------------------------------------------
        // Clip builders.

        /// <summary>
        /// A shot: at `release` input is stopped and one `AnimAttack` per effect
        /// fires, `stagger` apart (all at once when not given), with an optional `AnimSound`.
        /// </summary>
        public static ClipBuilder Shot(SpriteSheet sh, string anim, string clipName,
                                       int release, UnityEngine.Object sound,
                                       float stagger = 0f, params int[] effects)
        {
            ClipBuilder b = new ClipBuilder(sh, anim, clipName).Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(release, "AnimInputMultiplyStop")
                .Ev(release, "AnimInputOff");
            for (int i = 0; i < effects.Length; i++)
                b.Ev(release, "AnimAttack", effects[i], i * stagger);
            if (sound != null) b.EvO(release, "AnimSound", sound);
            return b.Ev(-1, "AnimRun");
        }

        /// <summary>
        /// A melee clip. `hits` holds triples `(frame, effect index, lunge)`: each
        /// fires `AnimAttack` at its frame, an optional `AnimMoveStick` lunge, and
        /// stops the move one frame later. Input is stopped one frame before the
        /// first hit; the sound plays with the first hit.
        /// </summary>
        public static ClipBuilder Melee(SpriteSheet sh, string anim, string clipName,
                                        UnityEngine.Object sound, params float[] hits)
        {
            ClipBuilder b = new ClipBuilder(sh, anim, clipName).Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f);
            int pre = hits.Length >= 3 ? (int)hits[0] : 1;
            b.Ev(Mathf.Max(0, pre - 1), "AnimInputMultiplyStop");
            b.Ev(Mathf.Max(0, pre - 1), "AnimInputOff");
            for (int i = 0; i + 2 < hits.Length; i += 3)
            {
                int f = (int)hits[i];
                if (hits[i + 2] > 0f) b.EvF(f, "AnimMoveStick", hits[i + 2], 0f);
                b.Ev(f, "AnimAttack", (int)hits[i + 1], 0f);
                if (i == 0 && sound != null) b.EvO(f, "AnimSound", sound);
                b.Ev(f + 1, "AnimMoveStop");
            }
            return b.Ev(-1, "AnimRun");
        }

        /// <summary>
        /// The sound a player's attacks use: the first attack clip's sound, else
        /// the special's, else the first attack's own sound object.
        /// </summary>
        public static UnityEngine.Object Voice(Player p)
        {
            List<AttackData> atks = Attacks(p);
            UnityEngine.Object v = null;
            if (atks.Count > 0) v = FindSound(atks[0].m_animationFront);
            if (v == null)
            {
                AttackData s = Special(p);
                if (s != null) v = FindSound(s.m_animationFront);
            }
            if (v == null && atks.Count > 0 && atks[0].m_sound != null)
                v = atks[0].m_sound.gameObject;
            return v;
        }

        /// <summary>
        /// Append one effect spawned when the player dies.
        /// </summary>
        public static void AddDeathSpawn(Player p, GameObject prefab, float offsetY = 0f)
        {
            if (prefab == null) return;
            DamageEffectData[] cur = R.Get<DamageEffectData[]>(p, "m_spawnOnDeath");
            if (cur == null) cur = new DamageEffectData[0];
            var d = new DamageEffectData
            {
                m_object = prefab,
                m_attach = false,
                m_destroyOnAnimEnd = false,
                m_offsetX = new MinMaxRange(0f),
                m_offsetY = new MinMaxRange(offsetY),
                m_angle = new MinMaxRange(0f),
                m_scaleX = new MinMaxRange(1f),
                m_scaleY = new MinMaxRange(1f),
                m_spawnDelay = new MinMaxRange(0f),
            };
            var list = new List<DamageEffectData>(cur);
            list.Add(d);
            R.Set(p, "m_spawnOnDeath", list.ToArray());
        }
    }
}
