// Stand-in for Unity's UI (UnityEngine.UI): the Image that the mod reads. Nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public Material material { get; set; }
    }
}
