// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects): camera components that only hold the values src/ sets.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// Only fields here; the Standard Assets effects process the camera image, while these draw
    /// nothing.
    /// </summary>
    public class BlurOptimized : MonoBehaviour
    {
        public float blurSize = 3f;
        public int blurIterations = 2;
        public Shader blurShader;
    }

    public class TiltShift : MonoBehaviour
    {
        public enum TiltShiftMode
        {
            TiltShiftMode,
            IrisMode
        }

        public TiltShiftMode mode = TiltShiftMode.TiltShiftMode;
        public float blurArea = 1f;
        public float maxBlurSize = 5f;
        public Shader tiltShiftShader;
    }

    public class VignetteAndChromaticAberration : MonoBehaviour
    {
        public bool disableVignetting;
    }

    public class ColorCorrectionRamp : MonoBehaviour
    {
        public Texture textureRamp;
    }

    public class ColorCorrectionCurves : MonoBehaviour
    {
    }

    public class GlobalFog : MonoBehaviour
    {
        public float height = 1f;
    }
}
