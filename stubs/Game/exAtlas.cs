// Stand-in for the game's exAtlas (ex2D sprite library): a texture and the named elements cut from it.
using System;
using UnityEngine;

public class exAtlas : ScriptableObject
{
    [Serializable]
    public class Element
    {
        public string name;
        public int originalWidth;
        public int originalHeight;
        public Rect trimRect;
        public Rect coords;
        public bool rotated;
    }

    public Element[] elements = new Element[0];
    public Texture2D texture;
    public Material material;

    public int GetIndexByName(string name)
    {
        if (elements == null) return -1;
        for (int i = 0; i < elements.Length; i++)
            if (elements[i] != null && elements[i].name == name) return i;
        return -1;
    }
}
