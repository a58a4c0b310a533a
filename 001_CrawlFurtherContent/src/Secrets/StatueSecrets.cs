/*
 * Defines five secret statues as data, then gives each one its behaviour at run time.
 * StatueSecrets yields the secret records. StatueFound builds and caches a looping plinth clip for
 * each Mod-prefixed id, and plays a light burst when a statue is taken. Each statue's behaviour
 * derives from StmBrain, which looks up Health, Player, exSprite and PlayerMovement in Awake and
 * offers aiming and damage-resistance scaling. The subclasses react to public Stm-prefixed methods
 * and run their own timers in Update. Every OnDisable resets the object's state and indicators,
 * and the base OnDisable restores resistance, so a pooled object starts clean when it is reused.
 */
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.UI;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Secrets
{
    /// <summary>The five CF secret statues.</summary>
    public static class StatueSecrets
    {
        /// <summary>
        /// Yields a new set of five records on each enumeration, always in the same order. Each id
        /// is "Mod" plus its icon sheet name, so PlinthClip accepts every one of them.
        /// </summary>
        public static IEnumerable<SecretDef> Entries()
        {
            yield return new SecretDef { id = "ModStmGrotesque", name = "Grotesque", group = "Statues", iconSheet = "StmGrotesque",
                riddle = "A statue mended with gold. This one crouches with its wings folded", rarity = "Rare",
                text = "A gargoyle that turns to stone and throws back the hits it took" };
            yield return new SecretDef { id = "ModStmSixfold", name = "Sixfold Idol", group = "Statues", iconSheet = "StmSixfold",
                riddle = "A gold-seamed plinth with six pips cut in it. Six hands, and none agree", rarity = "Rare",
                text = "A six-armed bronze idol. Every swing is a different weapon" };
            yield return new SecretDef { id = "ModStmGambit", name = "Gambit", group = "Statues", iconSheet = "StmGambit",
                riddle = "Gold in the cracks of a plinth carved with an L. It never walks straight", rarity = "Rare",
                text = "A living chess knight. It leaps in L shapes and puts the hero in check" };
            yield return new SecretDef { id = "ModStmCaryatid", name = "Caryatid", group = "Statues", iconSheet = "StmCaryatid",
                riddle = "A gold-mended plinth with a column cut in it. She holds up the ceiling", rarity = "Rare",
                text = "A marble maiden who raises columns of solid stone" };
            yield return new SecretDef { id = "ModStmLachrymosa", name = "Lachrymosa", group = "Statues", iconSheet = "StmLachrymosa",
                riddle = "Legendary. A plinth gilded all round, a light above her. Keep the lights on", rarity = "Legendary",
                text = "A weeping angel. Stone while watched, swift when not. She puts out the lights" };
        }
    }

    /// <summary>Plinth clips for secret statues, and the burst of light when one is taken.</summary>
    public static class StatueFound
    {
        public const string PlinthSheet = "StmStatues";
        /// <summary>
        /// Keyed by the full prefab id. A cached null or a destroyed clip fails the check in
        /// PlinthClip, so that id is built again on the next call.
        /// </summary>
        static readonly Dictionary<string, exSpriteAnimClip> s_clips = new Dictionary<string, exSpriteAnimClip>();

        // Looping plinth clip for a Mod-prefixed id, built once and cached. Null if the sheet lacks it.
        public static exSpriteAnimClip PlinthClip(string prefabId)
        {
            if (string.IsNullOrEmpty(prefabId) || !prefabId.StartsWith("Mod")) return null;
            // The `&& cached` test uses Unity's object truth test, so an entry whose clip was
            // destroyed counts as missing.
            if (s_clips.TryGetValue(prefabId, out var cached) && cached) return cached;
            var sheet = SpriteSheets.Get(PlinthSheet);
            // Substring(3) removes "Mod". For example, "ModStmGambit" looks up "Statue_StmGambit"
            // and builds the clip as "ModSecretStatue_StmGambit".
            string clip = "Statue_" + prefabId.Substring(3);
            if (sheet == null || !sheet.Has(clip)) return null;
            exSpriteAnimClip made = new ClipBuilder(sheet, clip, "ModSecretStatue_" + prefabId.Substring(3)).Loop().Build();
            if (made != null) SpriteSheets.Keep(made);
            // A missing sheet or clip returns before this line and caches nothing. A build that
            // returns null is stored, and then retried on later calls.
            s_clips[prefabId] = made;
            return made;
        }

        /// <summary>
        /// Places the burst at the player data's GameObject if it has one, then at the actioner
        /// itself, then at the origin. A null actioner still logs the secret.
        /// </summary>
        public static void Announce(Player actioner, string id)
        {
            var go = actioner && actioner.GetPlayerData() != null ? actioner.GetPlayerData().GameObject : null;
            Vector2 at = go ? (Vector2)go.transform.position : actioner ? (Vector2)actioner.transform.position : Vector2.zero;
            if (StmFx.Awaken) SystemPool.Spawn(StmFx.Awaken, at);
            Plugin.Log.LogInfo("Secret statue taken: " + id);
        }
    }

    /// <summary>Shared base for the statue brains: component lookups, aiming and resistance helpers.</summary>
    public abstract class StmBrain : MonoBehaviour
    {
        protected Health m_health;
        protected Player m_player;
        protected exSprite m_sprite;
        protected PlayerMovement m_move;
        /// <summary>
        /// The factor currently folded into m_damageResistanceFinal, where 1 means no change.
        /// Resist divides it back out before applying a new one.
        /// </summary>
        float m_resist = 1f;

        /// <summary>
        /// Any of the four components may be absent, and each later use tests for null. Subclasses
        /// that override Awake call this base first.
        /// </summary>
        protected virtual void Awake()
        {
            m_health = GetComponent<Health>();
            m_player = GetComponent<Player>();
            m_sprite = GetComponent<exSprite>();
            m_move = GetComponent<PlayerMovement>();
        }

        /// <summary>
        /// False when there is no Health component.
        /// </summary>
        protected bool Alive => m_health && m_health.IsAlive();

        /// <summary>
        /// The transform position raised by the sprite's y offset plus 2. Without a sprite, it is
        /// the plain position.
        /// </summary>
        protected Vector2 Feet => (Vector2)transform.position + new Vector2(0f, m_sprite ? m_sprite.offset.y + 2f : 0f);

        protected DamageSource Own() => ModUtil.MonsterSource(gameObject);

        protected Vector2 Facing
        {
            get
            {
                // Falls back to the x sign of localScale when the stored facing is nearly zero
                // (squared length below 0.01). For example, a scale x of -1 gives (-1, 0).
                Vector2 f = m_move ? R.Get<Vector2>(m_move, "m_faceDirection") : Vector2.zero;
                return (f.sqrMagnitude < 0.01f ? new Vector2(transform.localScale.x < 0 ? -1f : 1f, 0f) : f).normalized;
            }
        }

        // Mathf.Atan2 returns radians; the spawn angles are degrees.
        protected static float Angle(Vector2 d) => Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;

        protected static bool From(DamageInfo d, string prefix)
        {
            // True only when the damage info, its source and the inner source object all exist,
            // and that object's name starts with the prefix.
            var src = d?.m_source != null ? d.m_source.m_source : null;
            return src && src.name.StartsWith(prefix);
        }

        protected static GameObject LiveHero()
        {
            // A hero without a Health component, or a dead one, gives null.
            var hero = ModUtil.Hero();
            var h = hero ? hero.GetComponent<Health>() : null;
            return h && h.IsAlive() ? hero : null;
        }

        protected Vector2 Aim()
        {
            var hero = LiveHero();
            if (!hero) return Facing;
            Vector2 to = (Vector2)hero.transform.position - Feet;
            // Within 1 unit of the hero, the direction would be unstable, so Facing is used
            // instead. Facing is also used when there is no live hero.
            return to.sqrMagnitude < 1f ? Facing : to.normalized;
        }

        // Rescales the effective damage resistance from the previous multiplier to the new one.
        protected void Resist(float mult)
        {
            // Skips the update when the factor is unchanged, so subclasses can call this every
            // frame.
            if (!m_health || Mathf.Abs(mult - m_resist) < 1e-4f) return;
            float eff = R.Get<float>(m_health, "m_damageResistanceFinal");
            // With a stored value of 1.5, going from 1 to 2 writes 3. A later Resist(1) writes 3 /
            // 2 = 1.5 again.
            R.Set(m_health, "m_damageResistanceFinal", eff / m_resist * mult);
            m_resist = mult;
        }

        /// <summary>
        /// Restores a factor of 1, so a pooled statue does not keep a bonus from its last life.
        /// </summary>
        protected virtual void OnDisable() => Resist(1f);
    }

    // === The Grotesque ===

    // Turns to stone, stores the hits it takes and bursts into shards after StoneMax. It can
    // crumble to rubble once and reform with some health.
    public class StmGrotesqueBrain : StmBrain
    {
        /// <summary>
        /// With 4 base shards and 2 per hit, four stored hits already reach the 12-shard cap. Hits
        /// five and six only raise the crack count.
        /// </summary>
        public const int MaxStored = 6;
        public const int BaseShards = 4;
        public const int PerHit = 2;
        public const int MaxShards = 12;
        /// <summary>
        /// The floor for health after reforming, still capped by maximum health.
        /// </summary>
        public const float ReformHealth = 3.5f;
        /// <summary>
        /// StoneMax and RubbleMax are seconds counted by m_t in Update.
        /// </summary>
        public const float StoneMax = 3.2f;
        public const float RubbleMax = 4.2f;

        public bool Stone { get; private set; }
        public bool Rubble { get; private set; }

        public bool CanReform => !m_reformed;
        bool m_reformed;
        /// <summary>
        /// One timer shared by the stone and rubble phases, reset whenever either phase starts.
        /// </summary>
        float m_t;
        int m_stored;
        float m_lastStore;
        /// <summary>
        /// Static, so the crumble clip is built once and shared by every Grotesque.
        /// </summary>
        static exSpriteAnimClip s_crumble;

        /// <summary>
        /// Resets everything except m_lastStore when a pooled statue is enabled, including the one
        /// reform.
        /// </summary>
        void OnEnable() { Stone = false; Rubble = false; m_stored = 0; m_reformed = false; m_t = 0f; Show(); }

        protected override void OnDisable()
        {
            base.OnDisable();
            ModInd.Count(gameObject, StmFx.Crack, 0);
            ModInd.Set(gameObject, StmFx.Keystone, false, 0f);
            Stone = Rubble = false;
        }

        void Show()
        {
            // The keystone shows while the statue is alive, its one reform is unused, and it is
            // not rubble.
            ModInd.Set(gameObject, StmFx.Keystone, Alive && !m_reformed && !Rubble, 0f);
            // The number of cracks equals the stored hits, but only in stone form.
            ModInd.Count(gameObject, StmFx.Crack, Stone ? Mathf.Max(0, m_stored) : 0);
        }

        public void StmStoneOn()
        {
            if (!Alive) return;
            // Entering stone always clears the stored hits, so hits stored earlier do not carry
            // over into a burst.
            Stone = true; m_stored = 0; m_t = 0f;
            if (StmFx.Dust) FxFactory.SpawnOwned(StmFx.Dust, Feet, Own(), 0f);
            Show();
        }

        public void StmStoneBurst()
        {
            // Called directly, or from Update once StoneMax passes. The guard stops a second
            // burst.
            if (!Stone) return;
            Stone = false;
            // For example, 3 stored hits give 4 + 6 = 10 shards, and no stored hits give 4.
            int n = Mathf.Min(MaxShards, BaseShards + PerHit * m_stored);
            m_stored = 0;
            Show();
            // Stone form and the indicators are cleared even when dead. Shards fly only from a
            // living statue.
            if (!Alive) return;
            Vector2 from = Feet + new Vector2(0f, 10f);
            if (StmFx.Shell) SystemPool.Spawn(StmFx.Shell, Feet);
            if (!StmFx.Shard) return;
            float a0 = Angle(Aim());
            var src = Own();
            // An even ring starting at the aim angle. With 10 shards they are 36 degrees apart.
            for (int i = 0; i < n; i++) FxFactory.SpawnOwned(StmFx.Shard, from, src, a0 + 360f * i / n);
        }

        public void Store(Vector2 where)
        {
            // Counts at most one hit every 0.12 seconds, so a burst of contacts at one moment
            // stores a single hit.
            if (Time.time - m_lastStore < 0.12f) return;
            m_lastStore = Time.time;
            if (m_stored < MaxStored) m_stored++;
            if (StmFx.Chip) SystemPool.Spawn(StmFx.Chip, where);
            Show();
        }

        public bool TryCrumble()
        {
            // Works once per enable. It refuses when the reform is used, when already rubble, or
            // without a Player. A true result tells the caller the crumble took over.
            if (m_reformed || Rubble || !m_player) return false;
            m_reformed = true; Rubble = true; Stone = false; m_t = 0f;
            // Raises the current health to at least 0.05 while the statue lies as rubble.
            if (m_health) R.Set(m_health, "m_healthCurrent", Mathf.Max(0.05f, R.Get<float>(m_health, "m_healthCurrent")));
            // Built on first use. The clip plays Crumble once, then 4 of Rubble and 1 of Reform.
            // Collision turns off at frame 4, and the last-frame events call StmReformed and
            // AnimCollideOn.
            if (!s_crumble)
            {
                var sheet = SpriteSheets.Get("StmGrotesque");
                if (sheet != null)
                    s_crumble = new ClipBuilder(sheet, "Crumble", "ModStmGrotesqueCrumble")
                        .Once().Then("Rubble", 4).Then("Reform", 1)
                        .Ev(4, "AnimCollideOff").Ev(-1, "StmReformed").Ev(-1, "AnimCollideOn").Build();
                if (s_crumble != null) SpriteSheets.Keep(s_crumble);
            }
            if (s_crumble) m_player.StartStatusAnimation(s_crumble);
            if (StmFx.Shell) SystemPool.Spawn(StmFx.Shell, Feet);
            Show();
            return true;
        }

        // On Reform's last frame, or when the rubble times out.
        public void StmReformed()
        {
            // The Rubble guard means only the first of the clip event and the RubbleMax timeout
            // reforms the statue.
            if (!Rubble) return;
            Rubble = false;
            if (m_health && m_health.IsAlive())
            {
                float max = R.Get<float>(m_health, "m_healthMaxFinal");
                // For example, with max 10: a current health of 0.05 becomes 3.5, and 5 stays 5.
                // With max 2, the result is 2.
                R.Set(m_health, "m_healthCurrent", Mathf.Min(max, Mathf.Max(R.Get<float>(m_health, "m_healthCurrent"), ReformHealth)));
                m_health.SendMessage(Constants.MSG_SNAPHEALTH, SendMessageOptions.DontRequireReceiver);
            }
            // Collision is turned back on here as well, for the case where the timeout ends the
            // rubble rather than the clip.
            if (m_player) m_player.AnimCollideOn();
            Show();
        }

        void Update()
        {
            if (!Stone && !Rubble) return;
            m_t += Time.deltaTime;
            // If nothing calls a burst or a reform, a stone lasts 3.2 seconds and rubble 4.2
            // seconds.
            if (Stone && m_t > StoneMax) StmStoneBurst();
            if (Rubble && m_t > RubbleMax) StmReformed();
        }
    }

    // === The Sixfold Idol ===

    // Four rites drawn from a shuffled bag. The next rite is drawn when the special attack is
    // ready and kept until StmIdolFire, so the sigil shown and the cast agree.
    public class StmIdolBrain : StmBrain
    {
        public const int Basics = 4;

        /// <summary>
        /// The rites still left in the current shuffle. m_next holds the drawn rite, or -1 when
        /// none is held.
        /// </summary>
        readonly List<int> m_bag = new List<int>();
        int m_next = -1;
        /// <summary>
        /// The two most recent basic-attack picks, used by StmIdolReroll.
        /// </summary>
        int m_last = -1, m_last2 = -1;
        bool m_casting;
        float m_castT;
        /// <summary>
        /// The sigil index now lit, or -1. It lets ShowSigil skip repeat updates.
        /// </summary>
        int m_shown = -1;
        Attacks m_attacks;

        /// <summary>
        /// Null when there is no Player, and StmIdolReroll then does nothing.
        /// </summary>
        protected override void Awake() { base.Awake(); m_attacks = m_player ? R.Get<Attacks>(m_player, "m_playerAttacks") : null; }

        /// <summary>
        /// Clears the bag and history on enable, then sets the first basic-attack override at once.
        /// </summary>
        void OnEnable() { m_bag.Clear(); m_next = -1; m_casting = false; m_shown = -1; m_last = m_last2 = -1; StmIdolReroll(); }

        protected override void OnDisable()
        {
            base.OnDisable(); ShowSigil(-1); StopAllCoroutines();
        }

        int Next()
        {
            // Draws only when nothing is held, so repeated calls return the same rite until
            // StmIdolFire clears it.
            if (m_next < 0)
            {
                // Each rite 0 to 3 goes in at a random position, which gives a shuffle. Every rite
                // comes up once per four draws.
                if (m_bag.Count == 0)
                    for (int i = 0; i < Basics; i++) m_bag.Insert(UnityEngine.Random.Range(0, m_bag.Count + 1), i);
                m_next = m_bag[0]; m_bag.RemoveAt(0);
            }
            return m_next;
        }

        void ShowSigil(int rite)
        {
            if (rite == m_shown) return;
            m_shown = rite;
            if (StmFx.Sigil == null) return;
            // Only the sigil at the rite's index is lit. Passing -1 turns them all off.
            for (int i = 0; i < StmFx.Sigil.Length; i++) ModInd.Set(gameObject, StmFx.Sigil[i], i == rite, 0f);
        }

        // A cast that never fires times out after two seconds.
        void Update()
        {
            if (!Alive) { ShowSigil(-1); return; }
            // The cast timer advances only while casting. It drops the cast after two seconds.
            if (m_casting && (m_castT += Time.deltaTime) > 2f) m_casting = false;
            bool ready = m_player && m_player.HasSpecialAttack() && m_player.GetSpecialReady();
            // Drawing the rite here fixes it early, so the lit sigil is the rite that later fires.
            ShowSigil(ready || m_casting ? Next() : -1);
        }

        // Picks the next basic attack, avoiding the same one three times in a row.
        public void StmIdolReroll()
        {
            if (m_attacks == null) return;
            int pick;
            int tries = 0;
            // Range(0, 4) gives 0 to 3. A pick is redrawn only when it matches both of the last
            // two, for at most 8 tries. With history 2, 2 a new 2 is redrawn; with history 1, 2 a
            // 2 is kept.
            do { pick = UnityEngine.Random.Range(0, 4); } while (pick == m_last && m_last == m_last2 && ++tries < 8);
            m_last2 = m_last; m_last = pick;
            m_attacks.SetNextAttackOverride(pick);
        }

        /// <summary>
        /// Keeps the sigil lit through the cast, even once the special attack is no longer ready.
        /// </summary>
        public void StmIdolRite() { m_casting = true; m_castT = 0f; Next(); }

        public void StmIdolFire()
        {
            int rite = Next();
            // Clears the held rite so the next Next() call draws a fresh one. This happens even if
            // the statue is dead.
            m_next = -1;
            m_casting = false;
            if (!Alive) return;
            // Stops any rite still running, so only one sequence runs at a time.
            StopAllCoroutines();
            StartCoroutine(Fire(rite, Own()));
        }

        /// <summary>
        /// Rite 0 fires a ring of 10 orbs, 36 degrees apart. Rite 1 fires a fan of five orbs 15
        /// degrees apart, then after 0.3 seconds re-aims and fires four more at -22.5, -7.5, 7.5
        /// and 22.5 degrees. Rite 2 fires six waves of three small orbs, 120 degrees apart, turning
        /// 24 degrees each wave. Rite 3 raises two waves of pillars.
        /// </summary>
        IEnumerator<object> Fire(int rite, DamageSource src)
        {
            Vector2 aim = Aim();
            float a0 = Angle(aim);
            // Fires from 10 units toward the aimed side and 12 units up.
            Vector2 from = Feet + new Vector2(aim.x >= 0f ? 10f : -10f, 12f);
            switch (rite)
            {
                case 0:
                    if (StmFx.Orb) for (int i = 0; i < 10; i++) FxFactory.SpawnOwned(StmFx.Orb, from, src, a0 + i * 36f);
                    break;
                case 1:
                    if (StmFx.Orb == null) break;
                    for (int i = -2; i <= 2; i++) FxFactory.SpawnOwned(StmFx.Orb, from, src, a0 + i * 15f);
                    yield return new WaitForSeconds(0.3f);
                    // After each wait the sequence checks the statue is still alive and ends early
                    // if not.
                    if (!Alive) yield break;
                    a0 = Angle(Aim());
                    from = Feet + new Vector2(aim.x >= 0f ? 10f : -10f, 12f);
                    for (int i = 0; i < 4; i++) FxFactory.SpawnOwned(StmFx.Orb, from, src, a0 - 22.5f + i * 15f);
                    break;
                case 2:
                    if (StmFx.OrbSmall == null) break;
                    for (int w = 0; w < 6; w++)
                    {
                        if (!Alive) yield break;
                        from = Feet + new Vector2(0f, 12f);
                        for (int i = 0; i < 3; i++) FxFactory.SpawnOwned(StmFx.OrbSmall, from, src, a0 + i * 120f + w * 24f);
                        yield return new WaitForSeconds(0.12f);
                    }
                    break;
                case 3:
                    if (StmFx.Pillar == null) break;
                    for (int w = 0; w < 2; w++)
                    {
                        if (!Alive) yield break;
                        Vector2 o = Feet;
                        for (int a = 0; a < 4; a++)
                        {
                            // Four directions per wave, with the second wave turned 45 degrees.
                            // Vertical reach is squashed to 0.75.
                            float ang = (a * 90f + w * 45f) * Mathf.Deg2Rad;
                            Vector2 dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang) * 0.75f);
                            for (int s = 1; s <= 3; s++)
                            {
                                // Pillars go at 24, 48 and 72 units. A direction stops at the
                                // first point where SafePoint does not return the point unchanged.
                                Vector2 p = o + dir * (24f * s);
                                if (ModUtil.SafePoint(o, p, 4f) != p) break;
                                FxFactory.SpawnOwned(StmFx.Pillar, p, src, 0f);
                            }
                        }
                        yield return new WaitForSeconds(0.6f);
                    }
                    break;
            }
        }
    }

    // === The Gambit ===

    // Leaps in L-shaped steps towards the hero: mark at windup, glide across during the jump,
    // landing spawns the blast. A landing hit puts the hero in check for CheckTime, and a slam
    // while in check gives checkmate.
    public class StmGambitBrain : StmBrain
    {
        /// <summary>
        /// One board square in world units. Vertical steps are scaled by 0.75, so a (2, 1) move
        /// lands at (44, 16.5).
        /// </summary>
        public const float Square = 22f;
        /// <summary>
        /// The glide lasts 0.3 seconds. Update stops a glide with no landing after three times
        /// this.
        /// </summary>
        public const float Flight = 0.3f;
        public const float CheckTime = 4f;

        /// <summary>
        /// Static and shared by every Gambit. It maps a hero to the Time.time when its check ends.
        /// Entries lapse by time, and only a slam removes one.
        /// </summary>
        public static readonly Dictionary<GameObject, float> CheckUntil = new Dictionary<GameObject, float>();

        /// <summary>
        /// The eight knight moves, counted in squares.
        /// </summary>
        static readonly Vector2[] Moves = {
            new Vector2(2, 1), new Vector2(2, -1), new Vector2(-2, 1), new Vector2(-2, -1),
            new Vector2(1, 2), new Vector2(1, -2), new Vector2(-1, 2), new Vector2(-1, -2),
        };

        Vector2 m_target, m_from;
        bool m_flying;
        float m_ft;

        void OnEnable() { m_flying = false; }
        protected override void OnDisable()
        {
            base.OnDisable(); m_flying = false;
            if (m_player) m_player.AnimCollideOn();
        }

        public static bool InCheck(GameObject hero) =>
            hero && CheckUntil.TryGetValue(hero, out float until) && until > Time.time;

        public void StmTourMark()
        {
            if (!Alive) return;
            Vector2 here = Feet;
            GameObject hero = LiveHero();
            Vector2 want = hero ? (Vector2)hero.transform.position : here + Facing * 60f;
            float best = float.MaxValue;
            Vector2 pick = here;
            foreach (var mv in Moves)
            {
                Vector2 p = here + new Vector2(mv.x * Square, mv.y * Square * 0.75f);
                // Only landing points that SafePoint returns unchanged are considered. Of those,
                // the one closest to the hero wins, or to a point 60 units ahead when there is no
                // hero.
                if (ModUtil.SafePoint(here, p, 8f) != p) continue;
                float d = (p - want).sqrMagnitude;
                if (d < best) { best = d; pick = p; }
            }
            // When every move is blocked, the points are compared after SafePoint has clipped
            // them, and the closest is used.
            if (best == float.MaxValue)
                // All eight blocked: take closest reachable.
                foreach (var mv in Moves)
                {
                    Vector2 p = ModUtil.SafePoint(here, here + new Vector2(mv.x * Square, mv.y * Square * 0.75f), 8f);
                    float d = (p - want).sqrMagnitude;
                    if (d < best) { best = d; pick = p; }
                }
            // The target is where the feet should land, not where the root should go.
            m_target = pick;
            if (StmFx.KnightMark) SystemPool.Spawn(StmFx.KnightMark, m_target);
            // Face the landing point.
            if (m_move && Mathf.Abs(m_target.x - here.x) > 1f)
                m_move.SetDirection(new Vector2(Mathf.Sign(m_target.x - here.x), 0f));
        }

        public void StmTourJump()
        {
            if (!Alive) return;
            // The root position at take-off, which Update blends away from.
            m_from = transform.position;
            m_flying = true; m_ft = 0f;
            if (StmFx.LeapDust) SystemPool.Spawn(StmFx.LeapDust, Feet);
        }

        public void StmTourLand()
        {
            // Only snaps when a glide is still running. The root moves so that the feet rest on
            // the target.
            if (m_flying) { m_flying = false; ModUtil.Teleport(gameObject, m_target - (Feet - (Vector2)transform.position)); }
            if (m_move) m_move.Stop();
            // Contact from a source whose name starts with "ModStmLanding" is what
            // MsgOnAttackContact treats as a check.
            if (Alive && StmFx.Landing) FxFactory.SpawnOwned(StmFx.Landing, Feet, Own(), 0f);
        }

        /// <summary>
        /// Ends the glide where it is, without snapping to the target.
        /// </summary>
        public void StmTourEnd() { m_flying = false; }

        void Update()
        {
            if (!m_flying) return;
            m_ft += Time.deltaTime;
            // u reaches 1 after 0.3 seconds and stays there, holding the statue on the target
            // until the glide ends.
            float u = Mathf.Clamp01(m_ft / Flight);
            // Move the root so that the feet end on the target.
            Vector2 to = m_target - (Feet - (Vector2)transform.position);
            ModUtil.Teleport(gameObject, Vector2.Lerp(m_from, to, u));
            if (m_move) m_move.Stop();

            // A fallback for a missing landing: at 0.9 seconds the glide ends and collision comes
            // back on.
            if (m_ft > Flight * 3f) { m_flying = false; if (m_player) m_player.AnimCollideOn(); }
        }

        public void StmGambitSlam()
        {
            GameObject hero = LiveHero();
            if (!hero || !Alive) return;
            if (!InCheck(hero)) return;
            Vector2 to = (Vector2)hero.transform.position - Feet;
            // Needs the hero within 34 units of the feet and not behind the statue's facing (dot
            // product at least 0). A slam then ends the check.
            if (to.magnitude > 34f || Vector2.Dot(to, Facing) < 0f) return;
            CheckUntil.Remove(hero);
            ModInd.Set(hero, StmFx.Check, false, 0f);
            if (StmFx.Checkmate) FxFactory.SpawnOwned(StmFx.Checkmate, hero.transform.position, Own(), 0f);
        }

        // A landing hit on the hero puts it in check.
        void MsgOnAttackContact(DamageInfo d)
        {
            GameObject hero = ModUtil.Hero();
            if (!Alive || d == null || !hero || d.m_victim != hero || !From(d, "ModStmLanding")) return;
            // A repeated hit pushes the deadline to CheckTime from now. The check indicator is
            // shown for the same time.
            CheckUntil[hero] = Time.time + CheckTime;
            ModInd.Set(hero, StmFx.Check, true, CheckTime);
        }
    }
    // === The Caryatid ===

    // Raises a column under the hero that stands a while; two at most, the oldest crumbles
    // first. Beside one of her columns she takes less damage.
    public class StmCaryatidBrain : StmBrain
    {
        public const int MaxColumns = 2;
        public const float ColumnLife = 8f;
        public const float CrumbleTime = 0.5f;
        public const float ShelterRange = 40f;
        public const float ShelterResist = 2f;

        /// <summary>
        /// until is the next deadline: the end of the column's life while standing, then the end of
        /// crumbling.
        /// </summary>
        class Column { public GameObject go; public float until; public bool crumbling; }
        readonly List<Column> m_columns = new List<Column>();
        /// <summary>
        /// The last shelter state shown, so the indicator changes only when shelter changes.
        /// </summary>
        bool m_sheltered;

        void OnEnable() { m_sheltered = false; }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Despawns columns that are still active and forgets the rest.
            foreach (var c in m_columns)
                if (c.go && c.go.activeInHierarchy) SystemPool.Despawn(c.go);
            m_columns.Clear();
            m_sheltered = false;
            ModInd.Set(gameObject, StmFx.Shelter, false, 0f);
        }

        public void StmRaiseColumn()
        {
            if (!Alive) return;
            GameObject hero = LiveHero();
            // The column goes under the hero, or else 40 units ahead, clipped by SafePoint.
            Vector2 at = hero ? (Vector2)hero.transform.position : ModUtil.SafePoint(Feet, Feet + Facing * 40f, 8f);
            // The burst spawns even when there is no column prefab.
            if (StmFx.ColumnBurst) FxFactory.SpawnOwned(StmFx.ColumnBurst, at, Own(), 0f);
            if (!StmFx.Column) return;
            int standing = 0;
            foreach (var c in m_columns) if (!c.crumbling) standing++;
            // The list is in spawn order, so the oldest standing column begins to crumble.
            // Crumbling columns stay in the list until they time out.
            if (standing >= MaxColumns)
                foreach (var c in m_columns) if (!c.crumbling) { Crumble(c); break; }
            GameObject col = SystemPool.Spawn(StmFx.Column, at);
            if (col) m_columns.Add(new Column { go = col, until = Time.time + ColumnLife });
        }

        void Crumble(Column c)
        {
            c.crumbling = true;
            // Whether or not a crumble animation plays, Update despawns the column 0.5 seconds
            // later.
            c.until = Time.time + CrumbleTime;
            var an = c.go ? c.go.GetComponent<exSpriteAnimation>() : null;
            if (an == null || StmFx.ColumnCrumble == null) return;
            // Adds the crumble clip to this column's animation the first time it is needed.
            if (an.GetAnimation(StmFx.ColumnCrumble.name) == null) an.AddAnimation(StmFx.ColumnCrumble);
            an.Play(StmFx.ColumnCrumble.name, 0);
        }

        void Update()
        {
            bool near = false;
            // Walks backwards so that RemoveAt does not skip the next entry.
            for (int i = m_columns.Count - 1; i >= 0; i--)
            {
                var c = m_columns[i];
                // Drops columns that were despawned or destroyed somewhere else.
                if (!c.go || !c.go.activeInHierarchy) { m_columns.RemoveAt(i); continue; }
                // A standing column starts to crumble after 8 seconds and is despawned 0.5 seconds
                // later, for 8.5 seconds in all.
                if (Time.time > c.until)
                {
                    if (!c.crumbling) { Crumble(c); continue; }
                    SystemPool.Despawn(c.go);
                    m_columns.RemoveAt(i);
                    continue;
                }
                // Only standing columns give shelter. The squared test means within 40 units, or
                // 1600 squared.
                if (!c.crumbling && ((Vector2)c.go.transform.position - Feet).sqrMagnitude < ShelterRange * ShelterRange)
                    near = true;
            }
            // A dead statue gets no shelter, which also resets resistance to 1.
            near &= Alive;
            // Called every frame, but Resist does nothing when the factor is unchanged.
            Resist(near ? ShelterResist : 1f);
            if (near == m_sheltered) return;
            m_sheltered = near;
            ModInd.Set(gameObject, StmFx.Shelter, near, 0f);
        }
    }

    // === The Lachrymosa ===

    /// <summary>The lights-out sound and how long the dark lasts.</summary>
    public static class LightsOut
    {
        /// <summary>
        /// Seconds of darkness that StmLightsOut adds.
        /// </summary>
        public const float Dark = 4f;
        static GameObject s_cue;

        public static GameObject Cue
        {
            get
            {
                // Created on first use, and again if the object has been destroyed.
                if (!s_cue) s_cue = Kit.SoundGO("SoundHauntCastStart");
                return s_cue;
            }
        }
    }

    // Watched by the hero she is slow stone that takes less damage; unseen she is swift and hits
    // harder (Patch_StatueDamageOut). Lights out leaves her unseen for a while.
    public class StmLachBrain : StmBrain
    {
        /// <summary>
        /// The minimum dot product between the hero's facing and the direction to the statue. 0.5
        /// means within 60 degrees.
        /// </summary>
        public const float WatchCone = 0.5f;
        public const float StoneSpeed = 0.4f;
        public const float StoneResist = 2f;
        public const float SwiftSpeed = 1.35f;
        public const float Fierce = 1.35f;

        public bool Unseen { get; private set; }
        /// <summary>
        /// The Time.time until which the hero cannot see her.
        /// </summary>
        float m_darkUntil;
        /// <summary>
        /// 1 when seen, 0 when unseen, -1 when not yet shown. Starting at -1 makes the first Update
        /// apply its state.
        /// </summary>
        int m_shown = -1;

        void OnEnable() { m_darkUntil = 0f; m_shown = -1; Unseen = false; }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Resets the speed multiplier, so a pooled statue is not left slow or fast.
            if (m_move) m_move.ResetSpeedMultiplier();
            ModInd.Set(gameObject, StmFx.Seen, false, 0f);
            ModInd.Set(gameObject, StmFx.Unseen, false, 0f);
            Unseen = false;
        }

        public void StmLightsOut()
        {
            if (!Alive) return;
            // A new call restarts the 4 seconds rather than adding to them.
            m_darkUntil = Time.time + LightsOut.Dark;
            if (StmFx.Snuff) SystemPool.Spawn(StmFx.Snuff, Feet);
        }

        bool Watched()
        {
            // While dark, or with no live hero that has PlayerMovement, she counts as unseen.
            if (Time.time < m_darkUntil) return false;
            GameObject hero = LiveHero();
            var mv = hero ? hero.GetComponent<PlayerMovement>() : null;
            if (!mv) return false;
            Vector2 face = R.Get<Vector2>(mv, "m_faceDirection");
            Vector2 to = Feet - (Vector2)hero.transform.position;
            // A zero facing, or a hero within 1 unit, counts as unseen. With a facing of (1, 0), a
            // statue direction of (0.8, 0.6) gives 0.8, which is watched; (0, 1) gives 0, which is
            // unseen.
            return face.sqrMagnitude > 0.01f && to.sqrMagnitude > 1f && Vector2.Dot(face.normalized, to.normalized) > WatchCone;
        }

        void Update()
        {
            // When dead, she keeps her last speed, resistance and indicators until disabled.
            if (!Alive) return;
            bool seen = Watched();
            Unseen = !seen;
            // Set every frame; Resist skips values that are unchanged.
            Resist(seen ? StoneResist : 1f);
            int state = seen ? 1 : 0;
            // Speed and indicators change only when the seen state changes, so the multiplier is
            // not reset every frame.
            if (state == m_shown) return;
            m_shown = state;
            // Seen, she moves at 0.4 times speed; unseen, at 1.35 times.
            if (m_move) m_move.SetSpeedMultiplier(seen ? StoneSpeed : SwiftSpeed);
            ModInd.Set(gameObject, StmFx.Seen, seen, 0f);
            ModInd.Set(gameObject, StmFx.Unseen, !seen, 0f);
        }
    }
}
