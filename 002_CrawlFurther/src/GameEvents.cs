using System;
using BepInEx.Logging;

namespace CrawlFurther
{
    // Readiness and gameplay events for plugins. One handler's exception is logged rather than unwinding the game loop.
    public static class GameEvents
    {
        /// <summary>Fires once, when systems and packs are ready.</summary>
        public static event Action GameReady;
        /// <summary>Fires when a run begins.</summary>
        public static event Action RunStart;
        /// <summary>Fires when a room is entered.</summary>
        public static event Action<Room> RoomChanged;
        /// <summary>Fires when a monster is spawned onto the floor.</summary>
        public static event Action<Player> MonsterSpawned;
        /// <summary>Fires after the hero takes damage. Arguments: damage info.</summary>
        public static event Action<DamageInfo> HeroDamaged;
        /// <summary>Fires when a floor loads.</summary>
        public static event Action FloorStart;
        /// <summary>Fires when the game goes on after the boss fight. Argument: the continue count.</summary>
        public static event Action<int> GameContinued;

        // Dispatch a named event safely; one subscriber's exception won't unwind the game loop.
        static void Raise(Action h, string name)
        {
            if (h == null) return;
            foreach (Action d in h.GetInvocationList()) try { d(); } catch (Exception ex) { FurtherCore.Log.LogError(name + " handler " + Describe(d) + " failed: " + ex); }
        }
        static void Raise<T>(Action<T> h, T arg, string name)
        {
            if (h == null) return;
            foreach (Action<T> d in h.GetInvocationList()) try { d(arg); } catch (Exception ex) { FurtherCore.Log.LogError(name + " handler " + Describe(d) + " failed: " + ex); }
        }
        static string Describe(Delegate d) { return d.Method.DeclaringType != null ? d.Method.DeclaringType.FullName + "." + d.Method.Name : d.Method.Name; }

        internal static void RaiseGameReady() { Raise(GameReady, "GameReady"); }
        internal static void RaiseRunStart() { Raise(RunStart, "RunStart"); }
        internal static void RaiseFloorStart() { Raise(FloorStart, "FloorStart"); }
        internal static bool HasRoomChanged { get { return RoomChanged != null; } }
        internal static void RaiseRoomChanged(Room room) { Raise(RoomChanged, room, "RoomChanged"); }
        internal static bool HasMonsterSpawned { get { return MonsterSpawned != null; } }
        internal static void RaiseMonsterSpawned(Player p) { Raise(MonsterSpawned, p, "MonsterSpawned"); }
        internal static bool HasHeroDamaged { get { return HeroDamaged != null; } }
        internal static void RaiseHeroDamaged(DamageInfo d) { Raise(HeroDamaged, d, "HeroDamaged"); }
        internal static void RaiseGameContinued(int continues) { Raise(GameContinued, continues, "GameContinued"); }
    }
}
