// Stand-in for the game's exPlane (ex2D sprite library): a flat drawn plane: anchor, offset,
// camera, clipping and which parts need rebuilding.
using System;
using UnityEngine;

public class exPlane : MonoBehaviour
{
    // The mod spells the anchors several ways: every spelling of one anchor shares its value.
    public enum Anchor
    {
        TopLeft = 0,
        TopCenter = 1,
        TopRight = 2,
        MidLeft = 3,
        MiddleLeft = MidLeft,
        MID_LEFT = MidLeft,
        MidCenter = 4,
        MiddleCenter = MidCenter,
        MID_CENTER = MidCenter,
        MIDDLE_CENTER = MidCenter,
        MidRight = 5,
        MiddleRight = MidRight,
        BotLeft = 6,
        BottomLeft = BotLeft,
        BotCenter = 7,
        BottomCenter = BotCenter,
        BotRight = 8,
        BottomRight = BotRight,
    }

    [Flags]
    public enum UpdateFlags
    {
        None = 0,
        Vertex = 1,
        UV = 2,
        Color = 4,
        Text = 8,
        Index = 16,
        All = Vertex | UV | Color | Text | Index,
    }

    public Anchor anchor = Anchor.MidCenter;
    public Vector2 offset;
    public float width;
    public float height;
    public Camera renderCamera;
    public Camera renderCameraForPrefab;
    public exClipping clippingPlane;
    public UpdateFlags updateFlags;

    // The plane's rect in its local space, after anchor and offset.
    public Rect GetRect()
    {
        float x = (int)anchor % 3 == 0 ? 0f : (int)anchor % 3 == 1 ? -width * 0.5f : -width;
        float y = (int)anchor / 3 == 0 ? -height : (int)anchor / 3 == 1 ? -height * 0.5f : 0f;
        return new Rect(x + offset.x, y + offset.y, width, height);
    }

    protected virtual void LateUpdate()
    {
        updateFlags = UpdateFlags.None;
    }
}
