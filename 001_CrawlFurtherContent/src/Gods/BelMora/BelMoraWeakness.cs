using System;
using CrawlFurther.Monsters;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    // Keeps track of the hero's strikes as they spawn, so others can ask whether one is live near a point,
    // and hands each one to HeroSlime.
    public static class HeroStrikes
    {
        private static bool s_on;
        private static readonly System.Collections.Generic.List<DamageEffect> s_live
            = new System.Collections.Generic.List<DamageEffect>();

        public static void Install()
        {
            if (s_on) return;
            s_on = true;
            MonsterEvents.AttackSpawned += (owner, fx, tmpl) =>
            {
                if (owner == null || fx == null || owner.gameObject != Util.ModUtil.Hero()) return;
                DamageEffect de = fx.GetComponent<DamageEffect>();
                if (de != null && !s_live.Contains(de)) s_live.Add(de);
                HeroSlime.OnHeroAttack(fx);
            };
        }

        // Whether an active, damaging strike of the hero's lies within r of p.
        public static bool Near(Vector2 p, float r)
        {
            for (int i = s_live.Count - 1; i >= 0; i--)
            {
                DamageEffect de = s_live[i];
                if (de == null || !de.isActiveAndEnabled) { s_live.RemoveAt(i); continue; }
                if (!Util.R.Get<bool>(de, "m_damageOn")) continue;     // an anticipation frame
                Collider c = de.GetComponent<Collider>();
                if (c == null) continue;
                Bounds b = c.bounds;
                if (b.SqrDistance(new Vector3(p.x, p.y, b.center.z)) <= r * r) return true;
            }
            return false;
        }
    }

    public static class HeroSlime
    {
        // While coated, the hero's shots move slower and their swings reach shorter.
        public static bool Coated { get { return Time.time < s_until; } }

        private static float s_until;

        public const float Length = 3f;                  // seconds a coat lasts
        public const float ShotSpeed = 0.5f;             // share of its motion a coated shot keeps
        public const float Reach = 0.6666667f;           // share of its size and offset a coated swing keeps

        public static void Coat()
        {
            GameObject h = Util.ModUtil.Hero();
            if (h == null) return;
            s_until = Time.time + Length;
            if (BelMoraFx.SlimeCoat != null)
                ModInd.Set(h, BelMoraFx.SlimeCoat, true, Length);
        }

        // A shot (anything moved by ParticleMotion) is slowed; a swing is scaled down and pulled in
        // toward the hero, or scaled in its parent's space if it has one.
        internal static void OnHeroAttack(GameObject fx)
        {
            if (!Coated) return;
            GameObject h = Util.ModUtil.Hero();

            ParticleMotion pm = fx.GetComponent<ParticleMotion>();
            if (pm != null && pm.enabled)
            {
                (fx.GetComponent<SlimedShot>() ?? fx.AddComponent<SlimedShot>()).Begin(ShotSpeed);
                return;
            }

            fx.transform.localScale = Vector3.Scale(fx.transform.localScale, new Vector3(Reach, Reach, 1f));
            if (h != null && fx.transform.parent == null)
            {
                Vector2 m = h.transform.position, at = fx.transform.position;
                Vector2 np = m + (at - m) * Reach;
                fx.transform.position = new Vector3(np.x, np.y, fx.transform.position.z);
            }
            else if (fx.transform.parent != null)
                fx.transform.localPosition = Vector3.Scale(fx.transform.localPosition, new Vector3(Reach, Reach, 1f));
        }
    }

    // Slows a coated shot: each frame it keeps only m_k of the distance it moved since the last one.
    public class SlimedShot : MonoBehaviour
    {
        private float m_k = 1f;
        private bool m_on;
        private Vector3 m_last;

        public void Begin(float k)
        {
            m_k = k;
            m_on = true;
            m_last = transform.position;
        }

        private void OnDisable() { m_on = false; }

        private void LateUpdate()
        {
            if (!m_on) return;
            Vector3 p = transform.position;
            Vector3 q = m_last + (p - m_last) * m_k;
            transform.position = new Vector3(q.x, q.y, p.z);
            m_last = transform.position;
        }
    }
}
