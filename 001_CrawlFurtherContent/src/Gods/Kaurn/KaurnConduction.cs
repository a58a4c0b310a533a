/*
 * Runs one persistent controller that links Kaurn units, conducting nodes and other living players
 * with arcs, draws those arcs and damages the hero with them. Every 0.1 seconds Rescan rebuilds
 * the link list from nearby ends, and while the hero is Wired it also links the hero to the
 * closest Kaurn ends. Each frame, links with an invalid end are dropped, Draw lays pooled arc
 * segments along the rest, and Hurt applies damage. The instance, the Wired deadline and two
 * damage cooldowns are static, so Wire and HurtHero work through the instance Ensure creates and
 * share timers with Hurt.
 */
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
   public class KaurnConduction : MonoBehaviour
   {
      /// <summary>
      /// One endpoint of a link: a Kaurn unit, a conducting node, another player (other set) or the
      /// hero (hero set). h is the arc height above the feet, and range is the link length the end
      /// allows.
      /// </summary>
      public class End
      {
         public Component c;
         public float h;
         public float range;
         public KaurnUnit unit;
         public KrnNode node;
         public Health other;
         public bool hero;
         public Vector2 Feet => unit != null ? unit.FeetPos : (Vector2)c.transform.position;
         public Vector2 Top => Feet + new Vector2(0f, h);
         /// <summary>
         /// Validity depends on the kind of end. Another player must be alive, the hero end lasts
         /// only while Wired, a unit must be alive, and a node only needs to be active.
         /// </summary>
         public bool Valid => c != null && c.gameObject.activeInHierarchy && (other != null ? other.IsAlive() : hero ? Wired : unit == null || unit.Alive);
         public DamageSource Source()
         {
            // Damage is credited to the unit, else to the node, else to nobody (null) for player
            // and hero ends.
            return unit != null ? unit.OwnSource() : node == null ? null : node.Source();
         }
      }

      public class Link
      {
         public End a, b;
         /// <summary>
         /// A link is hot when either end is a hot node. Hot links are drawn with the hot arc and
         /// deal HotDamage.
         /// </summary>
         public bool Hot => a.node != null && a.node.Hot || b.node != null && b.node.Hot;
         public bool ToHero => a.hero || b.hero;
         public bool Has(Component c) => a.c == c || b.c == c;
         public End Other(Component c) => a.c == c ? b : a;
         /// <summary>
         /// The Kaurn side: a if it is a unit or node, otherwise b.
         /// </summary>
         public End Kaurn => a.unit != null || a.node != null ? a : b;
      }

      public const float Range = 70f;
      public const float TickTime = 0.5f;
      public const float TickDamage = 0.3f;
      public const float HotDamage = 0.6f;
      /// <summary>
      /// HitDist is how close the hero must be to a link to be hurt. SegLen is the nominal length
      /// of one arc sprite.
      /// </summary>
      public const float HitDist = 5.5f;
      public const float SegLen = 12f;
      public const float ActiveRadius = 260f;
      /// <summary>
      /// MaxLinks caps ordinary links per scan, MaxNodes caps the ends considered, and MaxHeroLinks
      /// caps the hero links added on top, so up to 8 links can exist.
      /// </summary>
      public const int MaxLinks = 6;
      public const int MaxSegs = 10;
      public const int MaxNodes = 16;
      public const int MaxHeroLinks = 2;

      /// <summary>
      /// Returned by Links before any instance exists, so callers can iterate without null checks.
      /// </summary>
      private static readonly List<Link> s_empty = new List<Link>();

      public static List<Link> Links => s_inst != null ? s_inst.m_links : s_empty;

      public static bool Wired => Time.time < s_wiredUntil;

      private static KaurnConduction s_inst;
      private static float s_wiredUntil;
      /// <summary>
      /// Shared cooldowns: s_nextHurt gates HurtHero, and s_nextWired gates the Wired tick in Hurt.
      /// </summary>
      private static float s_nextHurt;
      private static float s_nextWired;

      private readonly List<Link> m_links = new List<Link>();
      private readonly List<GameObject> m_segs = new List<GameObject>();
      /// <summary>
      /// Cached scene players, refreshed at most every 0.25 seconds by Rescan.
      /// </summary>
      private Player[] m_players = new Player[0];
      private float m_playerScanAt = -1f;
      /// <summary>
      /// Countdown to the next Rescan. Wire zeroes it so hero links appear on the next Update.
      /// </summary>
      private float m_rescan;

      public static void Wire(float seconds)
      {
         Ensure();
         // Extends but never shortens the Wired window: wiring for 2 seconds while 5 remain keeps
         // 5.
         s_wiredUntil = Mathf.Max(s_wiredUntil, Time.time + seconds);
         GameObject hero = ModUtil.Hero();
         if (hero != null && KaurnFx.WiredInd != null) ModInd.Set(hero, KaurnFx.WiredInd, true, seconds);
         s_inst.m_rescan = 0f;
      }

      public static bool Linked(Component c)
      {
         foreach (Link l in Links)
            if (l.Has(c))
               return true;
         return false;
      }

      public static List<Link> LinksOf(Component c)
      {
         List<Link> list = new List<Link>();
         foreach (Link l in Links)
            if (l.Has(c))
               list.Add(l);
         return list;
      }

      public static bool HurtHero(float damage, DamageSource src, Vector2 from)
      {
         // Shared cooldown: after a hit, further calls return false for TickTime (0.5 s), whatever
         // the source.
         if (Time.time < s_nextHurt)
            return false;
         GameObject hero = ModUtil.Hero();
         Health hp = hero != null ? hero.GetComponent<Health>() : null;
         if (hp == null || !hp.IsAlive())
            return false;
         Vector2 p = hero.transform.position;
         Vector2 n = p - from;
         // Pushes away from the source point, defaulting to the right when the hero stands on it.
         hp.Damage(new DamageInfo(damage, 0f, 0f, n.sqrMagnitude > 0.01f ? n.normalized : Vector2.right, src), false);
         if (KaurnFx.HitFx != null)
            SystemPool.Spawn(KaurnFx.HitFx, p + new Vector2(0f, 7f));
         s_nextHurt = Time.time + TickTime;
         return true;
      }

      private static float OtherHeight(Player p)
      {
         Transform t = p.transform.Find("HitZone");
         BoxCollider b = t != null ? t.GetComponent<BoxCollider>() : null;
         // Height for other players comes from the top of their HitZone box, scaled by 0.6 and
         // clamped to 6..20. With no box, the fallback of 14 gives 8.4; a box topping at 40 gives
         // 24, which is clamped to 20.
         return Mathf.Clamp((b != null ? b.center.y + b.size.y * 0.5f : 14f) * HotDamage, 6f, 20f);
      }

      public static void Ensure()
      {
         if (s_inst != null)
            return;
         GameObject go = new GameObject("CrawlMod_KaurnConduction");
         // Keeps the single controller across scene loads.
         DontDestroyOnLoad(go);
         s_inst = go.AddComponent<KaurnConduction>();
      }

      private void Rescan()
      {
         // Links are rebuilt from scratch on each scan. With no hero, none remain.
         m_links.Clear();
         GameObject hero = ModUtil.Hero();
         if (hero == null)
            return;
         Vector2 heroPos = hero.transform.position;

         List<End> ends = new List<End>();
         foreach (KaurnUnit u in Registered<KaurnUnit>.All)
         {
            if (u == null || !u.Alive)
               continue;
            // Only ends within ActiveRadius (260) of the hero are considered, compared by squared
            // distance.
            if ((u.FeetPos - heroPos).sqrMagnitude >= ActiveRadius * ActiveRadius)
               continue;
            ends.Add(new End { c = u, h = u.height, unit = u, range = u.linkRange });
         }
         foreach (KrnNode node in Registered<KrnNode>.All)
         {
            if (node == null || !node.gameObject.activeInHierarchy || !node.Conducts)
               continue;
            if (((Vector2)node.transform.position - heroPos).sqrMagnitude >= ActiveRadius * ActiveRadius)
               continue;
            ends.Add(new End { c = node, h = node.height, node = node, range = Range });
         }
         if (ends.Count == 0)
            return;

         Player[] ps;

         // Refreshes when 0.25 s have passed, or when the clock reads earlier than the last scan.
         if (Time.time - m_playerScanAt >= 0.25f || Time.time < m_playerScanAt)
         {
            m_players = Object.FindObjectsOfType<Player>();
            m_playerScanAt = Time.time;
         }
         ps = m_players;

         for (int k = 0; k < ps.Length; k++)
         {
            Player pl = ps[k];
            // Skips the hero, players driven by a KaurnUnit (already added as units), ghosts and
            // the dead.
            if (pl == null || pl.gameObject == hero || pl.GetComponent<KaurnUnit>() != null)
               continue;
            if (((Vector2)pl.transform.position - heroPos).sqrMagnitude >= ActiveRadius * ActiveRadius)
               continue;
            if (ModUtil.IsGhost(pl))
               continue;
            Health h = pl.GetComponent<Health>();
            if (h == null || !h.IsAlive())
               continue;
            ends.Add(new End { c = pl, h = OtherHeight(pl), other = h, range = Range });
         }

         if (ends.Count > MaxNodes)
            ends.Sort((x, y) => (x.Feet - heroPos).sqrMagnitude.CompareTo((y.Feet - heroPos).sqrMagnitude));
         int n = Mathf.Min(ends.Count, MaxNodes);

         List<KeyValuePair<float, Link>> cand = new List<KeyValuePair<float, Link>>();
         for (int i = 0; i < n; i++)
         for (int j = i + 1; j < n; j++)
         {
            // Two non-Kaurn players are never linked to each other.
            if (ends[i].other != null && ends[j].other != null)
               continue;
            float maxRange = Mathf.Max(ends[i].range, ends[j].range);
            float d = (ends[i].Feet - ends[j].Feet).sqrMagnitude;
            // A pair must be within the larger of the two ranges and at least 4 units apart
            // (squared 16). A unit with range 100 and a node with 70 may link up to 100 apart.
            if (d > maxRange * maxRange || d < 16f)
               continue;
            cand.Add(new KeyValuePair<float, Link>(d, new Link { a = ends[i], b = ends[j] }));
         }
         // The shortest candidates are taken first, up to MaxLinks, and only when the line between
         // the feet is clear.
         cand.Sort((x, y) => x.Key.CompareTo(y.Key));
         foreach (KeyValuePair<float, Link> p in cand)
         {
            if (m_links.Count >= MaxLinks)
               break;
            if (ModUtil.Clear(p.Value.a.Feet, p.Value.b.Feet))
               m_links.Add(p.Value);
         }

         if (!Wired)
            return;
         // Hero links exist only while Wired. They go to the two closest non-player ends within
         // Range (70) that have a clear line, and the hero end's height is fixed at 8.
         End heroEnd = new End { c = hero.transform, h = 8f, hero = true, range = Range };
         List<KeyValuePair<float, End>> near = new List<KeyValuePair<float, End>>();
         for (int i = 0; i < n; i++)
         {
            if (ends[i].other != null)
               continue;
            float d = (ends[i].Feet - heroPos).sqrMagnitude;
            if (d > Range * Range || d <= 16f || !ModUtil.Clear(ends[i].Feet, heroPos))
               continue;
            near.Add(new KeyValuePair<float, End>(d, ends[i]));
         }
         near.Sort((x, y) => x.Key.CompareTo(y.Key));
         for (int i = 0; i < near.Count && i < MaxHeroLinks; i++)
            m_links.Add(new Link { a = near[i].Value, b = heroEnd });
      }

      private void Update()
      {
         m_rescan -= Time.deltaTime;
         if (m_rescan <= 0f)
         {
            m_rescan = 0.1f;
            Rescan();
         }
         // Runs every frame, so a link whose end dies or whose wiring expires disappears before
         // the next scan.
         m_links.RemoveAll(l => !l.a.Valid || !l.b.Valid);
         Draw();
         Hurt();
      }

      private GameObject Seg(int i, GameObject tmpl)
      {
         // Grows the slot list so that index i exists.
         while (m_segs.Count <= i)
            m_segs.Add(null);
         GameObject go = m_segs[i];
         // A live segment from a different prefab is returned to the pool and replaced, so one
         // slot can switch between hot, thin and normal arcs.
         if (go != null && go.activeInHierarchy && ModUtil.PrefabName(go) != tmpl.name)
         {
            SystemPool.Despawn(go);
            go = null;
         }
         if (go == null || !go.activeInHierarchy)
         {
            go = SystemPool.Spawn(tmpl, transform.position);
            m_segs[i] = go;
         }
         return go;
      }

      private void Draw()
      {
         int count = 0;
         foreach (Link l in m_links)
         {
            Vector2 a = l.a.Top;
            Vector2 d = l.b.Top - a;
            float len = d.magnitude;
            if (len < 1f)
               continue;
            // Hot links use the hot arc, links longer than 72 use the thin arc, and others use the
            // normal one. A missing template falls back to the normal arc, and the link is skipped
            // if that is missing too.
            GameObject tmpl = l.Hot ? KaurnFx.ArcHot : len > 72f ? KaurnFx.ArcThin : KaurnFx.ArcSeg;
            if (tmpl == null)
               tmpl = KaurnFx.ArcSeg;
            if (tmpl == null)
               continue;
            // A length of 30 gives ceil(2.5) = 3 segments, each scaled 30/3/12 ≈ 0.83. Beyond 120
            // the count stays at 10 and segments stretch, so a length of 150 scales each by 1.25.
            int n = Mathf.Clamp(Mathf.CeilToInt(len / SegLen), 1, MaxSegs);
            float ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            float xs = len / n / SegLen;
            for (int i = 0; i < n; i++)
            {
               // count runs across all links, so every segment gets its own pool slot.
               GameObject s = Seg(count++, tmpl);
               if (s == null)
                  continue;
               Vector2 p = a + d * ((i + 0.5f) / n);
               s.transform.position = new Vector3(p.x, p.y, s.transform.position.z);
               s.transform.rotation = Quaternion.Euler(0f, 0f, ang);
               // Every other segment is mirrored vertically.
               s.transform.localScale = new Vector3(xs, i % 2 == 0 ? 1f : -1f, 1f);
            }
         }
         // Slots past this frame's count are despawned and removed from the end of the list.
         for (int i = m_segs.Count - 1; i >= count; i--)
         {
            if (m_segs[i] != null && m_segs[i].activeInHierarchy)
               SystemPool.Despawn(m_segs[i]);
            m_segs.RemoveAt(i);
         }
      }

      private void Hurt()
      {
         if (m_links.Count == 0)
            return;
         GameObject hero = ModUtil.Hero();
         if (hero == null)
            return;
         Vector2 p = hero.transform.position;

         // Wired damage: every hero link deals TickDamage from its Kaurn end in the same tick, so
         // two links deal 0.6, and then the tick waits TickTime.
         if (Wired && Time.time >= s_nextWired)
         {
            Health hp = hero.GetComponent<Health>();
            int n = 0;
            foreach (Link l in m_links)
            {
               if (!l.ToHero || hp == null || !hp.IsAlive())
                  continue;
               End kaurn = l.Kaurn;
               Vector2 nrm = p - kaurn.Feet;
               hp.Damage(new DamageInfo(TickDamage, 0f, 0f, nrm.sqrMagnitude > 0.01f ? nrm.normalized : Vector2.right, kaurn.Source()), false);
               n++;
            }
            if (n > 0)
            {
               s_nextWired = Time.time + TickTime;
               if (KaurnFx.HitFx != null)
                  SystemPool.Spawn(KaurnFx.HitFx, p + new Vector2(0f, 7f));
            }
         }

         // Touching an ordinary link uses the HurtHero cooldown, which any other HurtHero caller
         // also sets.
         if (Time.time < s_nextHurt)
            return;
         foreach (Link l in m_links)
         {
            if (l.ToHero)
               continue;
            float t;
            if (KaurnFx.SegDist(p, l.a.Feet, l.b.Feet, out t) > HitDist)
               continue;
            // The hero must be within HitDist of the link, and t values below 0.1 or above 0.9 are
            // skipped.
            if (t < 0.1f || t > 0.9f)
               continue;
            End kaurn = l.a.unit != null || l.a.node != null ? l.a : l.b;
            // Stops at the first link that lands a hit. Hot links deal HotDamage (0.6), and others
            // deal TickDamage (0.3).
            if (HurtHero(l.Hot ? HotDamage : TickDamage, kaurn.Source(), kaurn.Feet))
               return;
         }
      }
   }
}
