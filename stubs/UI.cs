// Stand-in for Unity's UI (UnityEngine.UI, EventSystems), SceneManagement and TextMeshPro's input field.
// Not Unity: the elements hold their state; the example prints them and calls what their buttons call.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem
    {
        public static EventSystem current { get; } = new EventSystem();
        public bool IsPointerOverGameObject() => false;
    }
}

namespace UnityEngine.SceneManagement
{
    // The scripts import this namespace and call nothing in it.
    internal static class SceneManager { }
}

namespace UnityEngine.UI
{
    public class Text : EventSystems.UIBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Image : EventSystems.UIBehaviour
    {
        public Sprite sprite;
    }

    public class Slider : EventSystems.UIBehaviour
    {
        public float value;
    }

    public class Button : EventSystems.UIBehaviour
    {
        public bool interactable = true;
    }
}

namespace TMPro
{
    public class TMP_InputField : UnityEngine.EventSystems.UIBehaviour
    {
        public string text = "";
    }
}
