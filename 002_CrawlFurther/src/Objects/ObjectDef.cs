/*
 * Plain data describing one kind of object: how it is used and paid for, its scripts, its trap
 * attacks, its body and use area, and where it may spawn. ModObject reads the use, cost, fight,
 * touch and script fields at run time. Every field has a default, so a definition sets only what
 * differs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CrawlFurther.Objects
{
    public class ObjEffect
    {
        public GameObject fx;
        public int frame;
        public float x, y, angle;
        public bool attach;
        public float delay;
    }

    public class ObjTrapAttack
    {
        public string anim = "Action";
        public float cooldown = 1f;
        public List<ObjEffect> effects = new List<ObjEffect>();
    }

    public class ObjSpawn
    {
        public float weight = 10f;
        public float chance;
        /// <summary>
        /// Floors 1 to 99 by default.
        /// </summary>
        public int minFloor = 1, maxFloor = 99;
        public ObjRoom rooms = ObjRoom.Fight | ObjRoom.Quiet
            | ObjRoom.Statue | ObjRoom.Trapped | ObjRoom.Stairs;
        public ObjRoom notRooms;
        public ObjEnv env = ObjEnv.Any;
        public int maxPerFloor = 1;
        public ObjPlace place;
        public bool pair;
    }

    public class ObjectDef
    {
        public string id, name, vault;
        public string tip1, tip2;

        /// <summary>
        /// The prefab name of the art.
        /// </summary>
        public string art;

        public ObjKind kind = ObjKind.Use;
        public ObjUser users = ObjUser.Hero;
        public string actionText = "USE";
        /// <summary>
        /// The default of 1 spends the object on its first use; Fire treats 0 or less as unlimited.
        /// </summary>
        public int uses = 1;
        /// <summary>
        /// Seconds after each use before the object is Ready again.
        /// </summary>
        public float cooldown = 0f;

        public int costGold = 0;
        public int costEcto = 0;
        public float costHealth = 0f;

        /// <summary>
        /// offDuringFight switches the whole object off while the room's doors are locked or
        /// enemies are unspawned; with heroInFight false, heroes alone are refused under the same
        /// rule.
        /// </summary>
        public bool offDuringFight = true;
        public bool heroInFight = false;
        public bool bounce = true;

        /// <summary>
        /// Touch objects fire for players within touchRadius world units, and rearm is each
        /// player's hold-off in seconds after firing.
        /// </summary>
        public float touchRadius = 5f;
        public float rearm = 3f;

        /// <summary>
        /// canUse returning false or throwing refuses the use; onUse runs after the price is taken.
        /// </summary>
        public System.Func<ObjUse, bool> canUse;
        public Action<ObjUse> onUse;

        public float[] angles;
        public float startAngle;
        public string useSound = "SoundPropActivate";

        public string secret;
        public HashSet<string> once = new HashSet<string>();
        public Dictionary<string, string> then = new Dictionary<string, string>();

        public List<ObjTrapAttack> attacks = new List<ObjTrapAttack>();
        public bool aims = true;
        public float snap = 7.5f;
        public Vector2 node = new Vector2(0f, 7f);
        public float difficulty = 1f;

        public float enterArrowY = 12f;

        public Vector2 useBox = new Vector2(30f, 22f);

        /// <summary>
        /// The size of the object's own mechanical block; the art is raised by bodyY.
        /// </summary>
        public Vector2 bodySize = new Vector2(10f, 5f);
        public float bodyY = 1.5f;

        public ObjSpawn spawn = new ObjSpawn();
        public Action<GameObject> customize;
        public Action<GameObject> onSpawned;

        public string PrefabName
        {
            // An id of "Well" gives "ModObjWell"; a null id gives "ModObj".
            get { return "ModObj" + id; }
        }
    }
}
