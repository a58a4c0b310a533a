/*
 * Checks the vault challenges for this mod's monsters, returning early with a note when the vault
 * does not exist yet. For each god it walks the evolution tree breadth-first from the starting
 * monsters and checks each distinct monster against the tier goal. It then checks every built
 * secret monster, confirms the ghost blobs carry no challenge, and finishes with a summary note.
 * Problems go to bad and the summary goes to note.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Heroes;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using CrawlFurther.UI;

namespace CrawlFurther.Content.Library
{
    using Secrets = CrawlFurther.UI.Secrets;

    /// <summary>Checks that every monster this mod adds has the game's
    /// challenge in the vault.</summary>
    public static class MonsterChallenges
    {
        /// <summary>
        /// Exact counts, not minimums: a tree of 20 or 22 monsters is reported, and so is any
        /// secret count other than 15.
        /// </summary>
        const int PerGod = 21;
        // 3 silver + 7 gold + 5 statues
        const int SecretMonsters = 15;

        /// <summary>Every god monster and secret monster this mod adds
        /// has a challenge from the game's own table; the ghost blobs
        /// have none.</summary>
        public static void SelfCheck(System.Action<string> bad, System.Action<string> note)
        {
            // A challenge is given to a vault entry, so the vault has to
            // exist first.
            if (!Singleton<global::SystemLibrary>.HasInstance() || !LibraryEntries.HasModEntries)
            {
                note("the vault is not built yet: challenges are given when it is");
                return;
            }
            // Every monster of every god's evolution tree has its
            // challenge, and each tree holds PerGod monsters.
            int gods = 0, inTrees = 0;
            foreach (string gn in ContentChecks.GodNames)
            {
                Deity d = SystemDeity.GetDeity(gn);
                if (d == null) continue;
                gods++;
                int n = 0;
                // The queue pairs each monster with its tier: starters are 1 and each evolution
                // adds 1. The set counts a monster reached by two paths only once, at the tier it
                // was first dequeued with.
                var done = new System.Collections.Generic.HashSet<global::Player>();
                var todo = new System.Collections.Generic.Queue<KeyValuePair<global::Player, int>>();
                // A null starting list is treated as empty, and null objects or objects without a
                // Player are skipped.
                foreach (GameObject p in d.GetStartingMonsters() ?? new GameObject[0])
                {
                    var pl = p != null ? p.GetComponent<global::Player>() : null;
                    if (pl != null) todo.Enqueue(new KeyValuePair<global::Player,int>(pl, 1));
                }
                while (todo.Count > 0)
                {
                    var f = todo.Dequeue();
                    if (!done.Add(f.Key)) continue;          // one monster, one entry
                    n++;
                    Check(f.Key, gn + " T" + f.Value, Challenges.GoalFor(f.Key), bad);
                    foreach (global::Player nx in f.Key.GetEvolveTo() ?? new global::Player[0])
                        if (nx != null) todo.Enqueue(new KeyValuePair<global::Player,int>(nx, f.Value + 1));
                }
                if (n != PerGod)
                    bad(gn + ": " + n + " monsters in the tree, " + PerGod + " expected");
                inTrees += n;
            }

            int secrets = 0;
            foreach (SecretDef sd in Secrets.All)
            {
                global::Player p = LibraryEntries.SecretMonster(sd);
                if (p == null)
                {
                    // A missing monster is only reported when the secret says it has one. Null
                    // secrets and secrets without a monster are skipped silently.
                    if (sd != null && sd.monster) bad("secret monster " + sd.id + " is not built");
                    continue;
                }
                Check(p, "secret", Challenges.GoalFor(p), bad);
                secrets++;
            }
            if (secrets != SecretMonsters)
                bad(secrets + " secret monsters have a challenge, " + SecretMonsters +
                    " expected (3 silver, 7 gold, 5 statues)");

            // A ghost blob has no challenge: the game's own blobs have none.
            foreach (global::Player g in new[] { Content.Ghosts.GhostPack.Mote,
                     Content.Ghosts.GhostPack.Spitter, Content.Ghosts.GhostPack.Gel,
                     Content.Ghosts.GhostPack.Brute, Content.Ghosts.GhostPack.Titan,
                     Content.Ghosts.GhostPack.King })
            {
                // Pack slots that are not built are skipped.
                if (g == null) continue;
                var ent = SystemLibrary.GetMonsterEntry(g.gameObject);
                if (ent != null && LibraryEntries.HasChallenge(ent))
                    bad(g.gameObject.name + ": a ghost blob has a challenge (the game's blobs have none)");
            }
            note(inTrees + " god monsters (" + gods + " gods) and " + secrets +
                 " secret monsters have the game's challenge; the ghost blobs have none");
        }

        /// <summary>
        /// Stops at the first failure: no entry, then no challenge. The score is compared with the
        /// tier goal only when Challenges.Of gives null for the monster's name.
        /// </summary>
        static void Check(global::Player p, string where, int goal, System.Action<string> bad)
        {
            var ent = SystemLibrary.GetMonsterEntry(p.gameObject);
            string at = where + " " + p.gameObject.name;
            if (ent == null) { bad(at + ": no vault entry"); return; }
            if (!LibraryEntries.HasChallenge(ent)) { bad(at + ": no challenge"); return; }
            if (Challenges.Of(p.gameObject.name) == null && ent.m_targetScore != goal)
                bad(at + ": goal " + ent.m_targetScore + ", the tier table gives " + goal);
        }
    }
}
