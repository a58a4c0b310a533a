using System;
using System.Collections.Generic;
using CrawlFurther.Combat;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    /// <summary>
    /// A live object of this kind, tracked while it is enabled. Queries walk the tracked list
    /// instead of the whole scene. OnEnable/OnDisable overrides must call base.
    /// </summary>
    public abstract class Registered<T> : MonoBehaviour where T : Registered<T>
    {
        public static readonly List<T> All = new List<T>();

        protected virtual void OnEnable()
        {
            if (!All.Contains((T)this))
                All.Add((T)this);
        }

        protected virtual void OnDisable()
        {
            All.Remove((T)this);
        }

        protected virtual void OnDestroy()
        {
            All.Remove((T)this);
        }

        public Vector2 Pos { get { return transform.position; } }

        public static T Nearest(Vector2 p, float maxDist = 9999f, Predicate<T> filter = null)
        {
            T best = null;
            float bestDist = maxDist * maxDist;
            for (int i = 0; i < All.Count; i++)
            {
                T x = All[i];
                if (x == null)
                    continue;
                if (filter != null && !filter(x))
                    continue;
                float d = (x.Pos - p).sqrMagnitude;
                if (d < bestDist)
                {
                    bestDist = d;
                    best = x;
                }
            }
            return best;
        }

        /// <summary>Drops destroyed entries, then hands out a copy that is safe to walk while the scene changes.</summary>
        public static List<T> Snapshot()
        {
            All.RemoveAll(x => x == null);
            return new List<T>(All);
        }
    }
}
