// Stand-in for the game's exSpriteAnimClip (ex2D sprite library): frames of atlas elements with
// timed events (messages sent to the object playing it).
using System;
using System.Collections.Generic;
using UnityEngine;

public class exSpriteAnimClip : ScriptableObject
{
    public enum StopAction
    {
        DoNothing = 0,
        DefaultAnimation = 1,
        Hide = 2,
        Deactivate = 3,
        Destroy = 4,
    }

    [Serializable]
    public class FrameInfo
    {
        public string textureGUID = "";
        public float length;
        public exAtlas atlas;
        public int index;
    }

    [Serializable]
    public class EventInfo
    {
        public enum ParamType
        {
            None = 0,
            String = 1,
            Float = 2,
            Int = 3,
            Bool = 4,
            Object = 5,
        }

        public float time;
        public string methodName;
        public ParamType paramType;
        public string stringParam = "";
        public float floatParam;
        public int intParam;
        public bool boolParam;
        public UnityEngine.Object objectParam;
        public SendMessageOptions msgOptions = SendMessageOptions.DontRequireReceiver;

        public object GetParam()
        {
            switch (paramType)
            {
                case ParamType.String: return stringParam;
                case ParamType.Float: return floatParam;
                case ParamType.Int: return intParam;
                case ParamType.Bool: return boolParam;
                case ParamType.Object: return objectParam;
                default: return null;
            }
        }
    }

    public WrapMode wrapMode = WrapMode.Once;
    public StopAction stopAction = StopAction.DoNothing;
    public float length = 1f;
    public float speed = 1f;
    public List<FrameInfo> frameInfos = new List<FrameInfo>();
    public List<EventInfo> eventInfos = new List<EventInfo>();

    // The frame shown at this time into the clip.
    public FrameInfo GetFrame(float time)
    {
        float t = 0f;
        foreach (FrameInfo f in frameInfos)
        {
            t += f.length;
            if (time < t) return f;
        }
        return frameInfos.Count > 0 ? frameInfos[frameInfos.Count - 1] : null;
    }
}
