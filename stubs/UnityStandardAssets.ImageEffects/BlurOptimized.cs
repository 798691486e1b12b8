// Stand-in for the standard-assets blur image effect (UnityStandardAssets.ImageEffects.BlurOptimized): keeps its blur size and draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : MonoBehaviour
    {
        public float blurSize = 3.0f;
    }
}
