// Stand-in for the post-processing stack (UnityEngine.Rendering.PostProcessing): inert values.
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : MonoBehaviour
    {
        public float weight = 1f;
    }
}
