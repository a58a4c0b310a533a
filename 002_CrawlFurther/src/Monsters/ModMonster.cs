using System;
using System.Collections;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    /// <summary>
    /// The runtime of a mod monster's body (Patch_PlayerAwake adds it to every "Mod" body). It acts
    /// on the body's MonsterTraits: attaches the behaviours, keeps plates that take the hero's hits,
    /// regenerates where regenAt says, hides where it is unseen, steals gold, echoes attacks and
    /// expires after its lifetime. Helpers for the behaviours: facing, healing, the hero's place.
    /// </summary>
    public class ModMonster : MonoBehaviour
    {
        /// <summary>How long a ModSprint lasts.</summary>
        public const float SprintTime = 1.5f;

        private static readonly MonsterTraits s_none = new MonsterTraits();

        private MonsterTraits m_traits;
        private Health m_health;
        private Player m_player;
        private PlayerMovement m_move;
        private exSprite m_sprite;
        private GameObject m_plateFx;
        private float m_age;
        private float m_sprintUntil;
        private bool m_regen;
        private bool m_hidden;

        /// <summary>The body's traits; an empty set when none were registered.</summary>
        public MonsterTraits Traits
        {
            get
            {
                if (m_traits == null) m_traits = MonsterTraits.Of(ModUtil.PrefabName(gameObject)) ?? s_none;
                return m_traits;
            }
        }

        public int Plates { get; private set; }

        public bool Alive { get { return m_health != null && m_health.IsAlive() && gameObject.activeInHierarchy; } }

        /// <summary>The hero's position, or this body's own when there is no hero.</summary>
        public Vector2 HeroPos
        {
            get
            {
                GameObject hero = ModUtil.Hero();
                return hero != null ? (Vector2)hero.transform.position : (Vector2)transform.position;
            }
        }

        /// <summary>Hidden from the hero: keeping still with stealth, or where hiddenAt covers it.</summary>
        public bool Unseen
        {
            get
            {
                if (!Alive) return false;
                if (Traits.hiddenAt != null && Traits.hiddenAt(transform.position)) return true;
                return Traits.stealth && (m_move == null || m_move.GetVelocity().sqrMagnitude <= 4f);
            }
        }

        private void Awake()
        {
            m_health = GetComponent<Health>();
            m_player = GetComponent<Player>();
            m_move = GetComponent<PlayerMovement>();
            m_sprite = GetComponent<exSprite>();
            foreach (Type t in Traits.behaviours)
                if (t != null && GetComponent(t) == null) gameObject.AddComponent(t);
        }

        private void OnEnable()
        {
            m_age = 0f;
            Plates = 0;
            m_regen = false;
            m_hidden = false;
            m_sprintUntil = 0f;
        }

        private void OnDisable()
        {
            DropPlateFx();
            SetRegen(false);
            Hide(false);
            if (m_sprintUntil > 0f && m_move != null) m_move.ResetSpeedMultiplier();
            m_sprintUntil = 0f;
        }

        private void Update()
        {
            if (!Alive)
            {
                DropPlateFx();
                SetRegen(false);
                Hide(false);
                return;
            }
            m_age += Time.deltaTime;
            MonsterTraits t = Traits;
            if (t.lifetime > 0f && m_age >= t.lifetime)
            {
                Expire();
                return;
            }
            bool regen = t.regenAt != null && t.regenAt(transform.position);
            SetRegen(regen);
            if (regen && m_health.GetHealthCurrent() < m_health.GetHealthMax())
                m_health.Heal(t.regenPerSecond * Time.deltaTime);
            Hide(Unseen);
            if (m_sprintUntil > 0f && Time.time >= m_sprintUntil)
            {
                m_sprintUntil = 0f;
                if (m_move != null) m_move.ResetSpeedMultiplier();
            }
        }

        // ------------------------------------------------------------------ lifetime

        private void Expire()
        {
            if (Traits.expireFx != null) FxFactory.SpawnOwned(Traits.expireFx, transform.position, OwnSource());
            m_health.Suicide();
        }

        // ------------------------------------------------------------------ regen and stealth

        private void SetRegen(bool on)
        {
            if (on == m_regen) return;
            m_regen = on;
            ModInd.Regen(gameObject, on);
        }

        // Stealth draws the body transparent while it is unseen.
        private void Hide(bool hide)
        {
            if (hide == m_hidden) return;
            m_hidden = hide;
            if (m_sprite == null) return;
            Color c = m_sprite.color;
            c.a = hide ? 0f : 1f;
            m_sprite.color = c;
        }

        // ------------------------------------------------------------------ plates

        /// <summary>A plate takes the hit: one plate breaks and the damage is not dealt.</summary>
        public bool TryBlock(DamageInfo d)
        {
            if (Plates <= 0 || !Alive) return false;
            Plates--;
            GameObject fx = Traits.plateBreakFx ?? MonsterTraits.DefaultPlateBreakFx;
            if (fx != null) SystemPool.Spawn(fx, transform.position);
            ShowPlates();
            return true;
        }

        /// <summary>One plate more, up to cap.</summary>
        public void AddPlate(int cap)
        {
            if (!Alive || Plates >= cap) return;
            Plates++;
            ShowPlates();
        }

        /// <summary>Animation event: gains n plates, up to the traits' maxPlates (at least n).</summary>
        public void ModGainPlates(int n)
        {
            int cap = Mathf.Max(Traits.maxPlates, n);
            for (int i = 0; i < n; i++) AddPlate(cap);
        }

        private void ShowPlates()
        {
            if (Traits.showPlateCount) ModInd.Plates(gameObject, Plates);
            GameObject tmpl = Traits.plateFx ?? MonsterTraits.DefaultPlateFx;
            if (Plates <= 0 || tmpl == null) DropPlateFx();
            else if (m_plateFx == null || !ModAttach.Owns(m_plateFx, gameObject))
                m_plateFx = ModAttach.Spawn(tmpl, gameObject, Vector2.zero);
        }

        private void DropPlateFx()
        {
            if (m_plateFx != null) ModAttach.Drop(m_plateFx, gameObject);
            m_plateFx = null;
        }

        // ------------------------------------------------------------------ echoes

        /// <summary>Repeats an attack effect where it spawned, after the traits' echoDelay.</summary>
        public void QueueEcho(GameObject echoTemplate, Vector3 pos, Quaternion rot, Vector3 scale, DamageSource src)
        {
            if (echoTemplate == null || !Alive) return;
            AfterimageFx.Spawn(m_sprite, transform.position, Traits.echoDelay + 0.15f);
            if (Traits.echoFx != null) SystemPool.Spawn(Traits.echoFx, transform.position);
            StartCoroutine(Echo(echoTemplate, pos, rot, scale, src));
        }

        private IEnumerator Echo(GameObject tmpl, Vector3 pos, Quaternion rot, Vector3 scale, DamageSource src)
        {
            yield return new WaitForSeconds(Traits.echoDelay);
            GameObject fx = SystemPool.SpawnBegin(tmpl, pos, rot);
            if (fx == null) yield break;
            fx.transform.localScale = scale;
            if (src != null)
                fx.SendMessage(Constants.MSG_SETSPAWNER, ModUtil.HandOn(src, fx, false), SendMessageOptions.DontRequireReceiver);
            SystemPool.SpawnFinalize(fx);
        }

        // ------------------------------------------------------------------ gold

        // A hit on the hero takes one gold from the hero for this body's player.
        private void MsgOnAttackContact(DamageInfo d)
        {
            if (!Traits.stealsGold || d == null || d.m_isDamageFromStatus || !Alive) return;
            GameObject hero = ModUtil.Hero();
            PlayerData from = SystemPlayers.GetHeroPlayerData();
            if (hero == null || d.m_victim != hero || from == null || from.GameData == null || from.GameData.Gold < 1f) return;
            if (!from.LoseGold(1, OwnSource())) return;
            PlayerData to = m_player != null ? R.Get<PlayerData>(m_player, "m_playerData") : null;
            if (to != null && !to.IsHero) to.OnGoldCollected(1);
            FloatNumber.Show("1", NumberTone.Gold, FloatNumber.OverHead(gameObject), gameObject);
        }

        // ------------------------------------------------------------------ helpers for behaviours

        /// <summary>A damage source naming this body as the author.</summary>
        public DamageSource OwnSource() { return ModUtil.MonsterSource(gameObject); }

        /// <summary>Turns to face a world point.</summary>
        public void Face(Vector2 at)
        {
            Vector2 d = at - (Vector2)transform.position;
            if (m_move != null && d.sqrMagnitude > 0.01f) m_move.SetDirection(d.normalized);
        }

        public void Face(GameObject who)
        {
            if (who != null) Face((Vector2)who.transform.position);
        }

        public void FaceHero() { Face(ModUtil.Hero()); }

        public void Heal(float amount)
        {
            if (Alive && amount > 0f) m_health.Heal(amount);
        }

        /// <summary>Trades places with the hero, with a flash at both places.</summary>
        public void SwapWithHero(GameObject flash)
        {
            GameObject hero = ModUtil.Hero();
            if (hero == null || !Alive) return;
            Vector2 mine = transform.position, theirs = hero.transform.position;
            ModUtil.Teleport(gameObject, theirs);
            ModUtil.Teleport(hero, mine);
            if (flash == null) return;
            SystemPool.Spawn(flash, mine);
            SystemPool.Spawn(flash, theirs);
        }

        // ------------------------------------------------------------------ animation events

        /// <summary>Runs at mult times the speed for SprintTime seconds.</summary>
        public void ModSprint(float mult)
        {
            if (m_move == null || !Alive) return;
            m_move.SetSpeedMultiplier(mult);
            m_sprintUntil = Time.time + SprintTime;
            ModInd.Haste(gameObject, true, SprintTime);
        }

        /// <summary>Fires the attack effect at effectIndex, or the one after it (the ambush) when it struck from hiding.</summary>
        public void ModAmbush(int effectIndex)
        {
            SendMessage("AnimAttack", m_hidden ? effectIndex + 1 : effectIndex, SendMessageOptions.DontRequireReceiver);
        }
    }
}
