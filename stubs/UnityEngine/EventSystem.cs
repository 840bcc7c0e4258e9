// Stand-in for Unity's EventSystem: only the current one and its selected object.
namespace UnityEngine.EventSystems;

public class EventSystem : MonoBehaviour
{
    public static EventSystem current { get; set; }
    public GameObject currentSelectedGameObject { get; set; }
    void OnEnable() { current = this; }
}
