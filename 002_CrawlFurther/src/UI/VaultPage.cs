/*
 * Plain data holder: six text fields plus a delegate that reports whether it is locked.
 */
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.UI
{
    public class VaultPage
    {
        public string kind;
        public string id;
        public string name;
        public string text;
        public string art;
        public string unlock;
        /// <summary>
        /// Being a delegate, the lock state is recomputed on each call rather than stored.
        /// </summary>
        public System.Func<bool> locked;
    }
}
