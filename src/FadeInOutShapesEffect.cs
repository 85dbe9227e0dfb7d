/*
 * Pulses UI image alpha on a sine wave, each image phase-shifted by offset times its index;
 * unscaled time keeps it running while timeScale is zero.
 */
using UnityEngine;
using UnityEngine.UI;
public class FadeInOutShapesEffect : MonoBehaviour
{
    public float amplitude = 1;
    public float ySpeed = 1;
    [Header("Object References")]
    public Image[] shapes;
    public float offset;
    void Update()
    {
        for (int i = 0; i < shapes.Length; i++)
        {
            var unscaled = Time.unscaledTime + (offset * (i));
            float y = (amplitude * Mathf.Sin(ySpeed * unscaled) + 1) * 0.5f;
            shapes[i].color = new Color(1, 1, 1, y);
        }
    }
}
