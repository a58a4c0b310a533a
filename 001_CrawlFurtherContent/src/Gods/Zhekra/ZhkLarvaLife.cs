/*
 * Holds back a larva's ageing while a protection window is open or Mother Jelly is within
 * MotherRadius. During that time, each frame subtracts deltaTime from the monster's m_age, not
 * going below zero. ProtectAround opens or extends the window for every living larva brain within
 * a radius.
 */
using BepInEx.Logging;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra
{
    /// <summary>A larva stops ageing while it is protected or while Mother Jelly is near it.</summary>
    public class ZhkLarvaLife : MonsterBehaviour
    {
        public const float MotherRadius = 100f;

        float m_protectUntil;

        void OnEnable() { m_protectUntil = 0f; }

        public void Protect(float seconds)
        {
            // A shorter call never cuts an existing window: protecting for 2 seconds when 5 remain
            // keeps the 5.
            m_protectUntil = Mathf.Max(m_protectUntil, Time.time + seconds);
        }

        void Update()
        {
            if (Monster == null || !Monster.Alive) return;
            if (Time.time >= m_protectUntil && !MotherJelly.Near(transform.position, MotherRadius)) return;
            float age = Util.R.Get<float>(Monster, "m_age");
            if (age > 0f) Util.R.Set(Monster, "m_age", Mathf.Max(0f, age - Time.deltaTime));
        }

        public static void ProtectAround(Vector2 at, float radius, float seconds)
        {
            foreach (ZhkBrain brain in Registered<ZhkBrain>.Snapshot())
            {
                if (brain == null || !brain.Alive || !brain.IsLarva) continue;
                // Squared distances are compared, so no square root is taken.
                if ((brain.Pos - at).sqrMagnitude > radius * radius) continue;
                ZhkLarvaLife life = brain.GetComponent<ZhkLarvaLife>();
                if (life != null) life.Protect(seconds);
            }
        }
    }
}
