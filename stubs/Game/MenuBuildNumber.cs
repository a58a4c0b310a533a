// Stand-in for the game's MenuBuildNumber: writes the game's build number on its TextMesh.
using UnityEngine;

public class MenuBuildNumber : MonoBehaviour
{
    public string m_buildNumber = "1.0";

    private void Start()
    {
        TextMesh mesh = GetComponent<TextMesh>();
        if (mesh != null) mesh.text = m_buildNumber;
    }
}
