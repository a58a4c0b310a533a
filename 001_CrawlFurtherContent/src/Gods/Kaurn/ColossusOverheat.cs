/*
 * KrnHeat raises heat. The first call shows the hot stance and the second the hotter one. The
 * third starts a vent that waits for any attack to finish, plays the vent clip and spawns steam
 * partway through. The unit is then left cold for two seconds at half speed, with its vulnerable
 * damage multiplier raised to 1.3. Heat calls are dropped while venting or cold. The base
 * multiplier read in Awake is put back when the cold ends, and on enable and disable.
 */
namespace CrawlFurther.Content.Gods.Kaurn
{
    using System.Collections;
    using CrawlFurther.Monsters;
    using CrawlFurther.Util;
    using UnityEngine;

    public class ColossusOverheat : KaurnBehaviour
    {
        public const int VentAt = 3;
        public const float CoolTime = 2f;
        public const float CoolSpeed = 0.5f;
        public const float CoolDamage = 1.3f;
        public const float VentHold = 0.84f;
        public const float VentBlast = 0.34f;

        public static exSpriteAnimClip HotIdle;
        public static exSpriteAnimClip HotRun;
        public static exSpriteAnimClip HotterIdle;
        public static exSpriteAnimClip HotterRun;
        public static exSpriteAnimClip ColdIdle;
        public static exSpriteAnimClip ColdRun;
        public static exSpriteAnimClip VentClip;

        int m_heat;
        bool m_venting;
        bool m_cold;
        /// <summary>
        /// The health's own multiplier, read once in Awake, so that Vulnerable(false) can restore
        /// it.
        /// </summary>
        float m_baseMult = 1f;

        protected override void Awake()
        {
            base.Awake();
            if (Hp != null) { m_baseMult = R.Get<float>(Hp, "m_vulnerableDamageMult"); }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_heat = 0;
            m_venting = m_cold = false;
            // Clears any vulnerable state left over from before the unit was enabled.
            Vulnerable(false);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Vulnerable(false);
        }

        void Show()
        {
            // Cold outranks heat; heat 0 passes nulls so the default clips return.
            if (m_cold) { SetStance(ColdIdle, ColdRun); }
            else if (m_heat >= 2) { SetStance(HotterIdle, HotterRun); }
            else if (m_heat == 1) { SetStance(HotIdle, HotRun); }
            else { SetStance(null, null); }
        }

        void Vulnerable(bool on)
        {
            if (Hp == null) { return; }
            R.Set(Hp, "m_vulnerableDamageMult", on ? CoolDamage : m_baseMult);
            if (on) { Hp.AnimVulnerableOn(); } else { Hp.AnimVulnerableOff(); }
        }

        public void KrnHeat()
        {
            // Dropping calls during the vent and cooldown keeps heat from building toward a second
            // vent.
            if (m_venting || m_cold) { return; }
            m_heat++;
            // At the third heat Show is skipped, so the hotter stance stays on until the cold look
            // replaces it.
            if (m_heat >= VentAt) { StartCoroutine(Vent()); }
            else { Show(); }
        }

        IEnumerator Vent()
        {
            m_venting = true;
            // The vent waits for the current attack to finish.
            while (InAttack && Alive) { yield return null; }
            Hold(VentClip, VentHold);
            // Steam comes 0.34 seconds into the 0.84 second hold, and the remaining 0.5 seconds
            // finish it.
            yield return new WaitForSeconds(VentBlast);
            if (KaurnFx.Steam != null) { FxFactory.SpawnOwned(KaurnFx.Steam, Me, Own, 0f); }
            yield return new WaitForSeconds(VentHold - VentBlast);
            m_heat = 0;
            m_venting = false;
            m_cold = true;
            Show();
            SpeedScale(CoolSpeed);
            Vulnerable(true);
            // After CoolTime the default stance, full speed and base multiplier return together.
            yield return new WaitForSeconds(CoolTime);
            m_cold = false;
            Show();
            SpeedScale(1f);
            Vulnerable(false);
        }
    }
}
