using UnityEngine;

namespace CrawlFurther.Objects
{
    // hangs off its own object, since an object tears itself down on a reset
    // and would take the bookkeeping with it
    internal class BuffTicker : MonoBehaviour
    {
        private static BuffTicker s_inst;

        internal static BuffTicker Inst
        {
            get { Ensure(); return s_inst; }
        }

        internal static void Ensure()
        {
            if (s_inst != null) return;
            GameObject go = new GameObject("CrawlFurther_ObjectBuffs");
            DontDestroyOnLoad(go);
            s_inst = go.AddComponent<BuffTicker>();
        }

        private void Update()
        {
            ObjectKit.TickBuffs();
        }
    }
}
