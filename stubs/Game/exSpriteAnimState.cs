// Stand-in for the game's exSpriteAnimState (ex2D sprite library): one clip as an animation plays it.
using System;
using UnityEngine;

public class exSpriteAnimState
{
    public string name;
    public exSpriteAnimClip clip;
    public float time;
    public float speed = 1f;
    public WrapMode wrapMode;
    public float length;

    public exSpriteAnimState(string _name, exSpriteAnimClip _animClip)
    {
        name = _name;
        clip = _animClip;
        wrapMode = _animClip != null ? _animClip.wrapMode : WrapMode.Once;
        speed = _animClip != null ? _animClip.speed : 1f;
        length = _animClip != null ? _animClip.length : 0f;
    }

    public exSpriteAnimState(exSpriteAnimClip _animClip)
        : this(_animClip != null ? _animClip.name : null, _animClip)
    {
    }
}
