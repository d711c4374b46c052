// Stand-in for Valheim's assembly_valheim: the windows that take the keyboard, the pause menu,
// and the scene of networked objects that wakes when a world loads.
using UnityEngine;

public class Chat : MonoBehaviour {
    public static Chat instance;
    public bool m_chatWindowVisible;

    private void Awake() => instance = this;

    public bool IsChatDialogWindowVisible() => m_chatWindowVisible;
}

public class Minimap {
    public static bool m_inTextInput;

    public static bool InTextInput() => m_inTextInput;
}

public class Console {
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class TextInput {
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class Game {
    public static bool m_paused;

    public static bool IsPaused() => m_paused;
}

public class ZNetScene : MonoBehaviour {
    public static ZNetScene instance;

    private void Awake() => instance = this;
}
