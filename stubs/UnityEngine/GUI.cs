// Stand-in for the Unity engine: the immediate-mode GUI. Nothing is drawn.
namespace UnityEngine
{
    public static class GUI
    {
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void Label(Rect position, string text)
        {
        }
    }
}
