// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects): inert values.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : MonoBehaviour
    {
        public int downsample = 1;
        public float blurSize = 3f;
        public int blurIterations = 2;
    }
}
