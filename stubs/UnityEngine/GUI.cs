// Stand-in for Unity's immediate-mode GUI (GUI.Label, GUIStyle): styles hold values, drawing does nothing.
namespace UnityEngine
{
    [System.Serializable]
    public class GUIStyleState
    {
        public Color textColor;
    }

    [System.Serializable]
    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
    }

    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style)
        {
        }
    }
}
