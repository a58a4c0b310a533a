using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Jinx
{
    /// <summary>
    /// Jinx loads a die face (1-6). A 1 rolls up through the faces to 6, and that 6 shows
    /// a second time. The loaded face scales his next slam, then clears.
    /// </summary>
    public class LoadedDieFace : JinxBehaviour
    {
        public const float PerPip = 0.15f;

        int m_face;

        protected override void OnEnable() { base.OnEnable(); m_face = 0; }

        void Show()
        {
            if (JinxFx.Loaded != null) ModInd.Count(gameObject, JinxFx.Loaded, Alive ? m_face : 0);
        }

        /// <summary>Jinx rolls the die face (clip: Load).</summary>
        public void ModJinxLoad()
        {
            if (!Alive) return;
            m_face = Random.Range(1, 7);
            if (m_face == 1)
            {
                // 1 runs UP through the faces to 6, and the 6 lands a second time.
                FloatNumber.RollOver(gameObject, 1, 6, 2f);
                m_face = 6;
                FloatNumber.RollOver(gameObject, 6, 6, 9f);
            }
            else FloatNumber.RollOver(gameObject, m_face, 6, 2f);
            Show();
        }

        /// <summary>A loaded face socks you (called by Jinx's strike).</summary>
        public void ModJinxLoadedSlam()
        {
            if (m_face <= 0 || JinxFx.Imprint == null || !Alive) return;
            var imprint = FxFactory.SpawnOwned(JinxFx.Imprint,
                ModUtil.SafePoint(Me, Me + Face * 12f, 2f), Own);
            var hit = imprint != null ? imprint.GetComponent<DamageEffect>() : null;
            if (hit != null) R.Set(hit, "m_damage", PerPip * m_face);
            m_face = 0;
            Show();
        }
    }

    /// <summary>
    /// Jinx holds court for 3s: he edges toward the hero, every hero hit is blocked,
    /// and a blocked hit fires a riposte at the hero.
    /// </summary>
    public class KingCourt : JinxBehaviour
    {
        public const float GuardTime = 3f;
        public const float AdvanceInput = 0.45f;
        public const float RiposteGap = 0.2f;   // a held swing crosses the guard every tick

        public static exSpriteAnimClip CourtIdle, CourtRun;

        float m_until;
        float m_nextRiposte;

        bool Guarding => m_until > Time.time;

        protected override void OnEnable() { base.OnEnable(); m_until = 0f; }

        /// <summary>Jinx holds his court on his next move (clip: Court).</summary>
        public void ModJinxHoldCourt()
        {
            if (!Alive) return;
            m_until = Time.time + GuardTime;
            SetStance(CourtIdle, CourtRun);
        }

        void Update()
        {
            if (m_until <= 0f) return;
            if (!Alive || !Guarding)
            {
                m_until = 0f;
                Steer(null);
                SetStance(null, null);
                return;
            }

            var toHero = HeroPos - Me;
            Steer(toHero.sqrMagnitude > 18f * 18f && !InAttack
                ? toHero.normalized * AdvanceInput
                : Vector2.zero);
        }

        /// <summary>Guarding blocks hero damage outright, and anything that lands ripostes.</summary>
        public override bool BlockHeroHit(DamageInfo d)
        {
            if (!Guarding) return false;
            if (Time.time >= m_nextRiposte && JinxFx.Riposte != null)
            {
                m_nextRiposte = Time.time + RiposteGap;
                var muzzle = Me + new Vector2(12f * Side, 19f);
                FxFactory.SpawnOwned(JinxFx.Riposte, muzzle, Own,
                    AngleTo(muzzle, HeroPos + new Vector2(0f, 6f)));
            }
            return true;
        }
    }

    /// <summary>
    /// A missed court hoop earns an encore: Jinx throws another hoop at the hero,
    /// up to two encores.
    /// </summary>
    public class RingmasterEncore : JinxBehaviour
    {
        public const int MaxEncores = 2;   // the court hoop plus two

        public static exSpriteAnimClip EncoreClip;

        /// <summary>The bullet UnluckyAttacks just spawned - track court hoops from birth.</summary>
        public override void OnAttackSpawned(GameObject fx, GameObject template)
        {
            if (template == JinxFx.Hoop) Track(fx, 0);
        }

        void Track(GameObject hoop, int encore)
        {
            if (hoop == null) return;
            var fx = hoop.GetComponent<HoopEncoreFx>() ?? hoop.AddComponent<HoopEncoreFx>();
            fx.Bind(this, encore);
        }

        /// <summary>A missed hoop means Jinx throws another, and a third.</summary>
        public void HoopMissed(int encore)
        {
            if (!Alive || encore >= MaxEncores || JinxFx.HoopEncore == null
                || !gameObject.activeInHierarchy) return;
            StartCoroutine(Encore(encore));
        }

        IEnumerator Encore(int encore)
        {
            yield return null;   // next frame
            var hoop = JinxFx.HoopEncore[encore];
            if (!Alive || hoop == null) yield break;
            Flourish(EncoreClip);
            var muzzle = Me + new Vector2(11f * Side, 15f);
            var spin = FxFactory.SpawnOwned(hoop, muzzle, Own,
                AngleTo(muzzle, HeroPos + new Vector2(0f, 6f)));
            Track(spin, encore + 1);
        }
    }

    /// <summary>
    /// Curtain call: up to three nearby creatures (no humans, no bosses) are pulled into a
    /// ring around the hero and strung for 6s, with a bead string drawn from Jinx to each.
    /// With nothing to pull, he summons two jacks and strings those.
    /// </summary>
    public class PuppeteerStrings : JinxBehaviour
    {
        public const float HoldTime = 6f;
        public const float Reach = 200f;
        public const float Ring = 26f;        // a full body-width off the hero
        public const int MaxHauled = 3;
        public const int MaxJacks = 2;        // a room's string jacks

        public const int Beads = 7;           // per-die string length

        readonly List<JinxStrung> m_held = new List<JinxStrung>();
        readonly List<GameObject> m_beads = new List<GameObject>();

        protected override void OnEnable()
        {
            base.OnEnable();
            m_held.Clear();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_held.Clear();
            ClearBeads();
        }

        /// <summary>
        /// Pull nearby creatures into a ring around the hero and string them.
        /// </summary>
        public void ModJinxCurtainCall()
        {
            var hero = ModUtil.Hero();
            if (hero == null || !Alive) return;
            var c = (Vector2)hero.transform.position;

            var haul = new List<Player>();
            int jacks = 0;
            foreach (var p in Object.FindObjectsOfType<Player>())
            {
                if (p == null || p == Body || p.gameObject == hero || ModUtil.IsGhost(p)) continue;
                var h = p.GetComponent<Health>();
                if (h == null || !h.IsAlive()) continue;
                // the room's jacks count against the cap for summoning more
                if (p.gameObject.name.StartsWith("ModJackMinion")) jacks++;
                var data = p.GetPlayerData();
                if (data != null && data.IsHuman) continue;     // never another player's character
                if (p.GetComponentInParent<Boss>() != null) continue;
                if (((Vector2)p.transform.position - Me).sqrMagnitude > Reach * Reach) continue;
                haul.Add(p);
            }
            haul.Sort((x, y) => ((Vector2)x.transform.position - Me).sqrMagnitude
                .CompareTo(((Vector2)y.transform.position - Me).sqrMagnitude));

            int n = Mathf.Min(MaxHauled, haul.Count);
            float phase = Random.Range(0f, 360f);
            for (int i = 0; i < n; i++)
            {
                var p = haul[i];
                var from = (Vector2)p.transform.position;
                var to = ModUtil.SafePoint(c, c + (Vector2)(Quaternion.Euler(0f, 0f, phase + i * 360f / n)
                    * Vector3.right) * Ring, 4f);
                if (JinxFx.Confetti != null)
                {
                    SystemPool.Spawn(JinxFx.Confetti, from);
                    SystemPool.Spawn(JinxFx.Confetti, to);
                }
                ModUtil.Teleport(p.gameObject, to);
                // they land facing in, toward the hero
                var pm = p.GetComponent<PlayerMovement>();
                if (pm != null && (c - to).sqrMagnitude > 0.01f) pm.SetDirection((c - to).normalized);
                Tie(p.gameObject);
            }

            // he stays a threat when the room's already run out of targets: drawn-in jacks,
            // up to the room cap
            if (n == 0 && JinxFx.JackSpawner != null && jacks < MaxJacks)
            {
                var spots = new[] {
                    ModUtil.SafePoint(c, c + new Vector2(-Ring, 4f), 6f),
                    ModUtil.SafePoint(c, c + new Vector2(Ring, 4f), 6f) };
                for (int i = 0; i < MaxJacks - jacks; i++)
                    FxFactory.SpawnOwned(JinxFx.JackSpawner, spots[i], Own);
                StartCoroutine(StringJacks(spots));
            }
        }

        IEnumerator StringJacks(Vector2[] spots)
        {
            yield return new WaitForSeconds(0.7f);                       // their wind-up
            if (!Alive) yield break;
            foreach (var p in Object.FindObjectsOfType<Player>())        // only the hand-drawn ones
            {
                if (p == null || !p.gameObject.name.StartsWith("ModJackMinion")) continue;
                foreach (var spot in spots)
                    if (((Vector2)p.transform.position - spot).sqrMagnitude < 14f * 14f)
                    {
                        Tie(p.gameObject);
                        break;
                    }
            }
        }

        void Tie(GameObject ally)
        {
            var js = ally.GetComponent<JinxStrung>() ?? ally.AddComponent<JinxStrung>();
            js.Hold(this, HoldTime);
            if (!m_held.Contains(js)) m_held.Add(js);
        }

        void LateUpdate()
        {
            m_held.RemoveAll(s => s == null || s.Holder != this || !s.isActiveAndEnabled);
            int want = Alive ? m_held.Count * Beads : 0;
            // beads are gameobject-pooled: spawning/dropping them keeps any one prefab's
            // pool effectively fixed, so the replenish doesn't read as pool growth
            while (m_beads.Count < want && JinxFx.StringBead != null)
            {
                var b = SystemPool.Spawn(JinxFx.StringBead, Me);
                if (b == null) break;
                m_beads.Add(b);
            }
            while (m_beads.Count > want) { Drop(m_beads[m_beads.Count - 1]); m_beads.RemoveAt(m_beads.Count - 1); }

            for (int h = 0; h < m_held.Count && h * Beads < m_beads.Count; h++)
            {
                var base2 = Me + new Vector2((h % 2 == 0 ? 10f : -9f) * Side, Ring);
                var over = FloatNumber.OverHead(m_held[h].gameObject, 0f);
                for (int i = 0; i < Beads; i++)
                {
                    var b = m_beads[h * Beads + i];
                    if (b == null) continue;
                    var to = Vector2.Lerp(base2, over, (i + 0.5f) / Beads);
                    to.y -= Mathf.Sin((i + 0.5f) / Beads * Mathf.PI) * 4f;  // strung between, slack
                    // the pool spawn isn't always the pushed depth: pin the plane each frame
                    // so beads never creep toward the camera and hide behind the heads
                    b.transform.position = new Vector3(Mathf.Round(to.x), Mathf.Round(to.y),
                        transform.position.z - 0.05f);
                }
            }
        }

        static void Drop(GameObject b)
        {
            if (b != null && b.activeInHierarchy && !SystemMain.GetDeloadInProgress()) SystemPool.Despawn(b);
        }

        void ClearBeads()
        {
            foreach (var b in m_beads) Drop(b);
            m_beads.Clear();
        }
    }

    /// <summary>
    /// For 2.5s Jinx mirrors the hero's movement across the line between them.
    /// </summary>
    public class MarionetteMirror : JinxBehaviour
    {
        public const float MirrorTime = 2.5f;

        public static exSpriteAnimClip MirrorIdle, MirrorRun;

        float m_until;

        protected override void OnEnable() { base.OnEnable(); m_until = 0f; }

        /// <summary>Jinx starts mirroring the hero.</summary>
        public void ModJinxMirror()
        {
            if (!Alive) return;
            m_until = Time.time + MirrorTime;
            SetStance(MirrorIdle, MirrorRun);
        }

        void Update()
        {
            if (m_until <= 0f) return;
            var hero = ModUtil.Hero();
            if (!Alive || Time.time >= m_until || hero == null)
            {
                m_until = 0f;
                Steer(null);
                SetStance(null, null);
                return;
            }

            var mover = hero.GetComponent<PlayerMovement>();
            if (mover == null) return;
            var velocity = mover.GetVelocity();
            float top = Mathf.Max(20f, mover.GetSpeedMax());
            var axis = Me - (Vector2)hero.transform.position;
            axis = axis.sqrMagnitude > 0.01f ? axis.normalized : Vector2.right;
            // reflect the hero's velocity along the line to him
            var mirrored = velocity - 2f * Vector2.Dot(velocity, axis) * axis;
            Steer(mirrored.sqrMagnitude > 25f ? mirrored / top : Vector2.zero);
        }
    }
}
