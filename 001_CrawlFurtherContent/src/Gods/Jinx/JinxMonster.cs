/*
 * Gives a monster chance-driven moves and an orbiting card effect. ModWildCard rolls one of four
 * buffs and shows a matching suit on a card. ModPopNearHero teleports the monster beside the hero.
 * ModShuffle swaps the monster's place with the nearest eligible non-player actor. ModRollDice
 * fans one to six shards around the monster. The damage surge shares m_surgeData, m_surgeFx and
 * m_surgeId with EndSurge, which undoes it. JinxOrbitCardFx is a pooled card that circles its
 * owner on an ellipse until its launch delay runs out, then flies at the hero; Bind must be called
 * after each spawn.
 */
using System.Collections;
using CrawlFurther.Content.Gods.Umbrael;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CrawlFurther.Content.Gods.Jinx;

public class JinxMonster : MonsterBehaviour
{
    /// <summary>
    /// DamageSurge adds the modifier under this key and EndSurge removes it by the same key, so the
    /// two must match.
    /// </summary>
    const string SurgeModifier = "modwildcard";

    Player      m_player;
    exSprite    m_sprite;
    PlayerData  m_surgeData;
    GameObject  m_surgeFx;
    /// <summary>
    /// Raised by each surge; a surge coroutine ends the surge only if its id is still the latest.
    /// </summary>
    int         m_surgeId;

    protected override void Awake()
    {
        base.Awake();
        m_player = GetComponent<Player>();
        m_sprite = GetComponent<exSprite>();
    }

    void OnDisable() => EndSurge();    // surges are timed; don't leak the buff

    public void ModWildCard()
    {
        // The integer upper bound is exclusive, so the four outcomes are equally likely. The same
        // index also picks the suit face.
        int c = Random.Range(0, 4);
        if (JinxFx.WildCard != null)
        {
            var go = SystemPool.Spawn(JinxFx.WildCard, (Vector2)transform.position + new Vector2(0, 18));
            var anim = go != null ? go.GetComponent<exSpriteAnimation>() : null;
            if (anim != null && JinxFx.Suits != null && JinxFx.Suits[c] != null)
                StartCoroutine(ShowSuit(anim, JinxFx.Suits[c]));
        }
        switch (c)
        {
            case 0: Monster.Heal(1);       break;
            case 1: StartCoroutine(DamageSurge(3f)); break;
            // This adds at least 2 plates: maxPlates 5 adds 5, while maxPlates 0 adds 2.
            case 2: Monster.AddPlate(Mathf.Max(2, Monster.Traits.maxPlates)); break;
            default: Monster.ModSprint(2.5f); break;
        }
    }

    IEnumerator ShowSuit(exSpriteAnimation anim, exSpriteAnimClip face)
    {
        // The card may be despawned during this wait, hence the check before playing.
        yield return new WaitForSeconds(0.32f);
        if (anim != null && anim.isActiveAndEnabled) anim.Play(face);
    }

    IEnumerator DamageSurge(float t)
    {
        var pd = m_player != null ? R.Get<PlayerData>(m_player, "m_playerData") : null;
        if (pd == null) yield break;
        // Ending any earlier surge first keeps two 1.5x scales from stacking.
        EndSurge();
        m_surgeData = pd;
        int id = ++m_surgeId;
        pd.GameData.AddBaseModifier(SurgeModifier,
            new PlayerModifier { m_modify = PlayerModifier.eType.DamageAll, m_type = ValueModifier.eModifierType.Scale, m_value = 1.5f });
        // Only the tint changes; the alpha is kept.
        if (m_sprite != null) m_sprite.color = new Color(1f, 0.7f, 0.7f, m_sprite.color.a);
        if (JinxFx.SurgeAura != null) m_surgeFx = ModAttach.Spawn(JinxFx.SurgeAura, gameObject, Vector2.zero, 0.01f, true);
        yield return new WaitForSeconds(t);
        // Surge A gets id 1 and B starts a second later with id 2. When A wakes, 1 != 2, so B runs
        // on to its own end.
        if (id == m_surgeId) EndSurge();
    }

    void EndSurge()
    {
        if (m_surgeData == null) return;
        if (m_surgeData.GameData != null) m_surgeData.GameData.RemoveModifiers(SurgeModifier);
        m_surgeData = null;
        ModAttach.Drop(m_surgeFx, gameObject);
        m_surgeFx = null;
        if (m_sprite != null) m_sprite.color = new Color(1f, 1f, 1f, m_sprite.color.a);
    }

    public void ModPopNearHero()
    {
        var hero = Monster.HeroPos;
        // This is a point 22 to 34 units from the hero in a random direction, then passed through
        // SafePoint before the teleport.
        Vector2 c = Quaternion.Euler(0, 0, Random.Range(0f, 360f)) * Vector2.right * Random.Range(22f, 34f);
        if (JinxFx.PopPuff != null || JinxFx.ConfettiPop != null)
            SystemPool.Spawn(JinxFx.PopPuff ?? JinxFx.ConfettiPop, transform.position);
        ModUtil.Teleport(gameObject, ModUtil.SafePoint(hero, hero + c, 6f));
        Monster.FaceHero();
    }

    public void ModShuffle()
    {
        Vector2 hero = Monster.HeroPos;
        Player swap = null; float best = 1e9f;
        foreach (var p in Object.FindObjectsOfType<Player>())
        {
            // The checks here and below skip self, the hero, ghosts, dead actors, human or bot
            // players and anything under a Boss.
            if (p == null || p == m_player || p.gameObject == ModUtil.Hero() || ModUtil.IsGhost(p)) continue;
            var h = p.GetComponent<Health>();
            if (h == null || !h.IsAlive()) continue;
            var d = p.GetPlayerData();
            if (d != null && (d.IsHuman || d.IsBot)) continue;
            if (p.GetComponentInParent<Boss>() != null) continue;
            // Comparing squared distances picks the same nearest actor as comparing real
            // distances.
            float sq = ((Vector2)p.transform.position - hero).sqrMagnitude;
            if (sq < best) { best = sq; swap = p; }
        }
        if (swap == null) { ModPopNearHero(); return; }
        // Both positions are read before either teleport so the two swap exactly.
        var a = (Vector2)transform.position; var b = (Vector2)swap.transform.position;
        var flash = JinxFx.Shuffle ?? UmbraelFx.SwapFlash;     // shuffle flash, falls back to the shared swap flash
        if (flash != null) { SystemPool.Spawn(flash, a); SystemPool.Spawn(flash, b); }
        ModUtil.Teleport(swap.gameObject, a);
        ModUtil.Teleport(gameObject,      b);
        Monster.FaceHero();
    }

    public void ModRollDice()
    {
        if (JinxFx.DieShard == null) return;
        // This gives 1 to 6 inclusive.
        int n = Random.Range(1, 7);
        FloatNumber.RollOver(gameObject, n, 6, 2f);
        float baseAngle = Random.Range(0f, 360f);
        // The shards are evenly spaced: with n=4 and base 30 they fly at 30, 120, 210 and 300
        // degrees.
        for (int i = 0; i < n; i++)
            FxFactory.SpawnOwned(JinxFx.DieShard, (Vector2)transform.position + new Vector2(0f, 6f),
                Monster.OwnSource(), baseAngle + i * 360f / n);
    }
}

/// <summary>One card of the orbit: circles the caster, then launches at the hero.</summary>
public class JinxOrbitCardFx : MonoBehaviour
{
    public const float RadiusX = 20f;          // wider than tall: an ellipse
    public const float RadiusY = 8f;
    public const float Height = 14f;
    public const float Spin = 220f;
    public const float Speed = 170f;
    public const float FlyTime = 1.1f;

    Transform m_owner;
    Health    m_ownerHealth;
    /// <summary>
    /// m_angle is in degrees, m_launchIn is the orbit seconds left, and m_fly is the seconds flown.
    /// </summary>
    float     m_angle, m_launchIn, m_fly;
    Vector2   m_dir;
    bool      m_flying;

    /// <summary>
    /// This resets flight state for a reused pooled card and places it at once, so its first frame
    /// is on the orbit.
    /// </summary>
    public void Bind(Transform owner, Health h, float angle, float launchIn)
    {
        m_owner = owner; m_ownerHealth = h; m_angle = angle; m_launchIn = launchIn;
        m_flying = false; m_fly = 0;
        Place();
    }

    /// <summary>
    /// Clearing the owner stops a reused card from following an old caster before Bind.
    /// </summary>
    void OnDisable() { m_owner = null; m_ownerHealth = null; m_flying = false; }

    void Place()
    {
        if (m_owner == null) return;
        float r = m_angle * Mathf.Deg2Rad;
        var c = m_owner.position;
        // At angle 0 the card sits at (x+20, y+14); at 90 degrees it sits at (x, y+22).
        transform.position = new Vector3(c.x + RadiusX * Mathf.Cos(r), c.y + Height + RadiusY * Mathf.Sin(r), transform.position.z);
    }

    void Update()
    {
        if (m_flying)
        {
            m_fly += Time.deltaTime;
            var p = (Vector2)transform.position + m_dir * Speed * Time.deltaTime;
            transform.position = new Vector3(p.x, p.y, transform.position.z);
            // At 170 units per second over 1.1 s, a card flies about 187 units.
            if (m_fly > FlyTime) SystemPool.Despawn(gameObject);
            return;
        }
        if (m_owner == null) return;
        if (!m_owner.gameObject.activeInHierarchy || (m_ownerHealth != null && !m_ownerHealth.IsAlive()))
        { m_owner = null; SystemPool.Despawn(gameObject); return;     // caster gone mid-set: retract, fire nothing
        }
        // At 220 degrees per second, one lap takes about 1.6 s.
        m_angle += Spin * Time.deltaTime;
        Place();
        m_launchIn -= Time.deltaTime;
        if (m_launchIn > 0) return;
        var hero = ModUtil.Hero();
        var target = hero != null ? (Vector2)hero.transform.position + new Vector2(0, 6) : (Vector2)transform.position + Vector2.right;
        m_dir = target - (Vector2)transform.position;
        // A target this close falls back to right rather than normalising a near-zero vector.
        m_dir = m_dir.sqrMagnitude > 0.01f ? m_dir.normalized : Vector2.right;
        m_flying = true;
    }
}
