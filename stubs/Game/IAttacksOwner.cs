// Stand-in for the game's IAttacksOwner: what owns an Attacks (a body, a trap) and aims its effects.
using UnityEngine;

public interface IAttacksOwner
{
    Quaternion GetFaceRotation(int effectId);
    bool GetFlipped(int effectId);
    Vector2 GetAttackSpawnNode();
    GameObject GetGameObject();
}
