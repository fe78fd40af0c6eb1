// Stand-in for the Unity engine's UI text and scene manager, which can't be had here: only the
// members that src/ calls.
namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
        public int fontSize;
        public Color color;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active;

        public static Scene GetActiveScene() => active;

        /// <summary>Makes that the active scene; the start ends when it becomes "Menu".</summary>
        public static void LoadScene(string sceneName) => active = new Scene { name = sceneName };
    }
}
