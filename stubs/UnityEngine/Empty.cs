namespace UnityEngine {
public class Object {} public class Component : Object {} public class Behaviour : Component {} public class MonoBehaviour : Behaviour {}
public class GameObject : Object {} public class Transform : Component {} public class RectTransform : Transform {}
public class Texture : Object {} public class Texture2D : Texture {} public class RenderTexture : Texture {} public class Material : Object {} public class Sprite : Object {}
public struct Vector3 {} public struct Vector2 {} public struct Vector2Int {} public struct Color {} public struct Color32 {} public struct Rect {}
public class Camera : Behaviour {} public class Mesh : Object {} public class Renderer : Component {} public class MeshRenderer : Renderer {} public class MeshFilter : Component {}
public class AudioSource : Behaviour {} public class AudioClip : Object {} public static class Debug {}
}
namespace UnityEngine.UI { public class Image : UnityEngine.MonoBehaviour {} public class RawImage : UnityEngine.MonoBehaviour {} public class Toggle : UnityEngine.MonoBehaviour {} public class ToggleGroup : UnityEngine.MonoBehaviour {} public class Slider : UnityEngine.MonoBehaviour {} public class Button : UnityEngine.MonoBehaviour {} }
namespace UnityEngine.EventSystems { public class PointerEventData {} public interface IEventSystemHandler {} public interface IPointerEnterHandler : IEventSystemHandler {} public interface IPointerExitHandler : IEventSystemHandler {} public interface IPointerMoveHandler : IEventSystemHandler {} public interface IPointerDownHandler : IEventSystemHandler {} public interface IPointerUpHandler : IEventSystemHandler {} }
namespace UnityEngine.Rendering { class X{} }
namespace UnityEngine.SceneManagement { class X{} }
namespace UnityEngine.Networking { class X{} }
namespace UnityEngine.SocialPlatforms { class X{} }
namespace UnityEngine { public class Canvas : Behaviour {} }
namespace TMPro { public class TextMeshProUGUI : UnityEngine.MonoBehaviour {} public class TMP_InputField : UnityEngine.MonoBehaviour {} }
namespace Unity.Mathematics { public struct uint2 {} }
namespace Unity.Collections { class X{} }
