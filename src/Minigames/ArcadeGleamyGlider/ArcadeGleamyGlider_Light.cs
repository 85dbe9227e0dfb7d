/*
 * Tints one material slot of a renderer and lets it fade back to a default colour. Every instance
 * registers in allLights, and non-target lights also register in allSnakeLights, which the
 * objectives scan each frame. Objectives mark themselves as inside through EnterLight and
 * ExitLight, and the colour holds steady until the last one leaves. An objective's Stop colours
 * the light by objective type and then starts it blinking.
 */
namespace Minigames.ArcadeGleamyGlider
{
    using System;
    using UnityEngine;
    public class ArcadeGleamyGlider_Light : MonoBehaviour
    {
        [Serializable]
        public class LightContext
        {
            public ArcadeGleamyGliderManager.ObjectiveType type;
            public Color color;
        }

        public static System.Collections.Generic.List<ArcadeGleamyGlider_Light> allLights = new System.Collections.Generic.List<ArcadeGleamyGlider_Light>();
        public static System.Collections.Generic.List<ArcadeGleamyGlider_Light> allSnakeLights = new System.Collections.Generic.List<ArcadeGleamyGlider_Light>();

        [SerializeField] private LightContext[] lightContexts;
        [Space(10)]
        [SerializeField] private Color defaultColor;
        [SerializeField] private float colorFadeRate = 1.0f;
        [SerializeField] private MeshRenderer lightRenderer;
        [SerializeField] private int materialIndex;
        [SerializeField] private string materialColorPropID = "_Color";
        [SerializeField] private bool isTargetLight;
        
        private Material mMat;
        private int hashedMatColorPropID;

        private Color mCurrentColor;

        private WaitForSeconds mWaitSecs = new WaitForSeconds(0.1f);
        /// <summary>
        /// Transforms currently inside the light; fading runs only while this list is empty, and a
        /// transform added twice needs two ExitLight calls.
        /// </summary>
        private System.Collections.Generic.List<Transform> activators = new System.Collections.Generic.List<Transform>();
        private System.Collections.IEnumerator mIEBlink;

        private void Awake()
        {
            allLights.Add(this);

            if (isTargetLight == false)
            {
                allSnakeLights.Add(this);
            }
            
            // The slot's material is copied and written back through the whole array, because
            // changing an element of the returned array alone would not reach the renderer;
            // SetColor then affects only this light.
            mMat = new Material(lightRenderer.materials[materialIndex]);
            Material[] mats = lightRenderer.materials;
            mats[materialIndex] = mMat;
            lightRenderer.materials = mats;
            hashedMatColorPropID = Shader.PropertyToID(materialColorPropID);
            SetColor(defaultColor);
        }

        private void OnDestroy()
        {
            allLights.Remove(this);
            allSnakeLights.Remove(this);
        }

        public void EnterLight(Transform o)
        {
            activators.Add(o);
        }
        public void ExitLight(Transform o)
        {
            activators.Remove(o);
        }

        public void SetColorByType(ArcadeGleamyGliderManager.ObjectiveType objective)
        {
            for (int i = 0; i < lightContexts.Length; i++)
            {
                LightContext context = lightContexts[i];
                // The first context with a matching type wins; if none matches, defaultColor is
                // used.
                if (context.type == objective)
                {
                    SetColor(context.color);
                    return;
                }
            }
            SetColor(defaultColor);
        }

        private void SetColor(Color clr)
        {
            mCurrentColor = clr;
            mMat.SetColor(hashedMatColorPropID, clr);
        }

        public void SetDefaultColor()
        {
            SetColor(defaultColor);
        }

        private void Update()
        {
            if (isTargetLight || activators.Count > 0)
            {
                return;
            }

            if (mCurrentColor == defaultColor)
            {
                return;
            }
            
            // Moves colorFadeRate times deltaTime of the remaining gap each frame; at rate 1 and
            // 60 fps that is about 1.7% per frame.
            SetColor(Color.Lerp(mCurrentColor, defaultColor, colorFadeRate * Time.deltaTime));
        }

        public void StartBlink()
        {
            // Stopping the old blink first keeps a single blink coroutine running.
            StopBlink();
            mIEBlink = _Blink();
            StartCoroutine(mIEBlink);
        }
        public void StopBlink()
        {
            if (mIEBlink != null)
            {
                StopCoroutine(mIEBlink);
            }
        }
        private System.Collections.IEnumerator _Blink()
        {
            // The colour is captured at the start, so the loop alternates between default and that
            // colour every 0.1 s until StopBlink, which leaves whichever of the two was set last.
            Color clr = mCurrentColor;

            while (true)
            {
                SetColor(defaultColor);
                yield return mWaitSecs;
                SetColor(clr);
                yield return mWaitSecs;
            }
        }
    }
}
