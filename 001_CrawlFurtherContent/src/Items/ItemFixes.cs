using System;
using System.Collections;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Items
{
    /// <summary>
    /// What turns a monster's effect into one the hero's items use: hero copies, aiming and seeking
    /// at monsters, piercing, the floating follower tokens, and the monster lookups they share.
    /// </summary>
    public static class ItemFixes
    {
        /// <summary>The hit Health.Damage is dealing right now (set by Patch_ItemDamageTag).</summary>
        public static DamageInfo Incoming;

        /// <summary>
        /// A copy of a monster effect for the hero: its damage scaled by dmg, its status zone
        /// turned on monsters instead of heroes, the template's spawn hook kept.
        /// </summary>
        public static GameObject HeroCopy(GameObject tmpl, string name, float dmg = 1f)
        {
            GameObject go = FxKit.Weakened(tmpl, name, dmg);
            if (go != null) FxFactory.SetStatusZone(go, null, false, true);
            return go;
        }

        /// <summary>The follower token (the powerup's own sprite) takes the sheet's Idle loop.</summary>
        public static void TokenClips(GameObject go, string art)
        {
            ItemArt.Wear(go, art, "Idle", true);
        }

        /// <summary>Each spawn of go heads for the nearest live monster within range.</summary>
        public static void AimAtMonsters(GameObject go, float range)
        {
            if (go == null) return;
            Chain(go, i =>
            {
                ParticleMotion pm = i.GetComponent<ParticleMotion>();
                GameObject target = NearestMonster(i.transform.position, range);
                if (pm == null || target == null) return;
                Vector2 d = AimPoint(target) - (Vector2)i.transform.position;
                if (d.sqrMagnitude > 1f) pm.SetDirection(d.normalized);
            });
        }

        /// <summary>Each spawn of go keeps turning toward the nearest live monster (SeekMonsterFx).</summary>
        public static void SeekMonsters(GameObject go, float range)
        {
            if (go == null) return;
            Chain(go, i =>
            {
                SeekMonsterFx seek = i.GetComponent<SeekMonsterFx>() ?? i.AddComponent<SeekMonsterFx>();
                seek.range = range;
                seek.Reset();
            });
        }

        /// <summary>
        /// A floating-token artifact: the token wears art, every effect the powerup fires becomes
        /// proj launched shotHeight above the hero, and the token holds its fire while no monster
        /// is within range (FollowerHoldFx).
        /// </summary>
        public static void Follower(GameObject go, Powerup pu, string art, float shotHeight, GameObject proj, float range)
        {
            if (go == null || pu == null) return;
            TokenClips(go, art);
            IList effects = R.Get<IList>(pu, "m_effects");
            if (effects != null && proj != null)
                foreach (object o in effects)
                {
                    DamageEffectData d = o as DamageEffectData;
                    if (d == null) continue;
                    d.m_object = proj;
                    d.m_offsetY = new MinMaxRange(shotHeight);
                }
            FollowerHoldFx hold = go.GetComponent<FollowerHoldFx>() ?? go.AddComponent<FollowerHoldFx>();
            hold.range = range;
        }

        /// <summary>The effect passes through monsters; only its wall contacts still end it.</summary>
        public static void PierceMonsters(GameObject go)
        {
            DamageEffect de = go != null ? go.GetComponent<DamageEffect>() : null;
            if (de == null || de.m_contactData == null) return;
            int wall = LayerMask.NameToLayer("Wall"), wall2 = LayerMask.NameToLayer("WallBase");
            foreach (ContactData cd in de.m_contactData)
            {
                if (cd == null) continue;
                bool onWall = wall >= 0 && (cd.m_layerMask.value & (1 << wall)) != 0
                    || wall2 >= 0 && (cd.m_layerMask.value & (1 << wall2)) != 0;
                if (!onWall) cd.m_destroyOnHit = false;
            }
        }

        /// <summary>The nearest live monster within range of pos, or null.</summary>
        public static GameObject NearestMonster(Vector2 pos, float range)
        {
            GameObject hero = ModUtil.Hero(), best = null;
            float bestD = range * range;
            foreach (Player p in UnityEngine.Object.FindObjectsOfType<Player>())
            {
                if (!LiveMonster(p, hero)) continue;
                float d = ((Vector2)p.transform.position - pos).sqrMagnitude;
                if (d > bestD) continue;
                bestD = d;
                best = p.gameObject;
            }
            return best;
        }

        /// <summary>
        /// Whether p is a monster still in the fight: not the hero, not a ghost, active, with health
        /// left (IsAlive alone stays set on a corpse).
        /// </summary>
        public static bool LiveMonster(Player p, GameObject hero)
        {
            if (p == null || !p.gameObject.activeInHierarchy || p.gameObject == hero) return false;
            if (R.Get<bool>(p, "m_isHero") || ModUtil.IsGhost(p)) return false;
            Health h = p.GetComponent<Health>();
            return h != null && h.IsAlive() && h.GetHealthCurrent() > 0f;
        }

        public static Collider Hurtbox(GameObject go)
        {
            return ModUtil.Hurtbox(go);
        }

        /// <summary>Where to aim at a body: its hurtbox centre, else 8 above its feet.</summary>
        public static Vector2 AimPoint(GameObject go)
        {
            Collider box = Hurtbox(go);
            return box != null ? (Vector2)box.bounds.center : (Vector2)go.transform.position + new Vector2(0f, 8f);
        }

        static void Chain(GameObject tmpl, Action<GameObject> hook)
        {
            Action<GameObject> prev;
            FxFactory.OnSpawn.TryGetValue(tmpl, out prev);
            FxFactory.OnSpawn[tmpl] = i =>
            {
                if (prev != null) prev(i);
                hook(i);
            };
        }
    }
}
