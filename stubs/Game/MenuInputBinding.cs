// Stand-in for the game's MenuInputBinding: the page that rebinds one input: it asks for a press, and a
// held press fills its bar.
using UnityEngine;

public class MenuInputBinding : MonoBehaviour
{
    private TextMesh m_textHold;
    private GUIBar m_barHold;
    private bool m_narrow;
    private eController m_controller = eController.None;
    private eInput m_input;
    private int m_beginFrame = -1;

    public void Begin(eController controller, eInput input)
    {
        m_controller = controller;
        m_input = input;
        m_beginFrame = Time.frameCount;
        gameObject.SetActive(true);
        if (m_textHold != null) m_textHold.text = "Press a key for " + input;
        if (m_barHold != null) m_barHold.SetValue(0f);
    }

    // The first key pressed is the input's binding: the page's owner hears OnInputBound(key).
    private void Update()
    {
        // the press that opened the page is not a binding
        if (m_controller == eController.None || Time.frameCount == m_beginFrame || !Input.anyKeyDown) return;
        foreach (KeyCode key in System.Enum.GetValues(typeof(KeyCode)))
            if (key != KeyCode.None && Input.GetKeyDown(key))
            {
                m_controller = eController.None;
                SendMessageUpwards("OnInputBound", (int)key, SendMessageOptions.DontRequireReceiver);
                return;
            }
    }

    public eController GetController()
    {
        return m_controller;
    }

    public eInput GetInput()
    {
        return m_input;
    }

    // The binding page: its TextTitle, the TextHold prompt and the hold bar.
    public static MenuInputBinding Build(Transform parent, bool narrow)
    {
        GameObject root = SystemMenu.NewObject(parent, "InputBinding", false);
        MenuInputBinding b = root.AddComponent<MenuInputBinding>();
        b.m_narrow = narrow;
        SystemMenu.NewTextMesh(root.transform, "TextTitle", "CONTROLS", "CrawlMedium", new Vector3(0f, 20f, 0f));
        b.m_textHold = SystemMenu.NewTextMesh(root.transform, "TextHold", null, "CrawlSmall", Vector3.zero);
        b.m_barHold = GUIBar.Build(root.transform, "BarHold", new Vector3(0f, -10f, 0f));
        return b;
    }
}
