/*
 * Every frame, from Awake and each Update, sets the sibling CanvasScaler to match width or height
 * according to the UI manager's screen resolution.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasScaler))]
public class CustomCanvasScaler : MonoBehaviour
{
    private CanvasScaler scaler;

    private void Awake ()
    {
        scaler = gameObject.GetComponent<CanvasScaler>();
        UpdateScaler();
    }
    private void Update ()
    {
        UpdateScaler();
    }

    private void UpdateScaler ()
    {
        Vector2 resolution = ManagerSingleton<UIManager>.I().ScreenResolution;
        // For 1920x1080, 1080 > 960, so the scaler matches width (0). For 2560x1080, 1080 < 1280,
        // so it matches height (1).
        if (resolution.y > resolution.x * 0.5f)
        {
            scaler.matchWidthOrHeight = 0f;
        }
        else
        {
            scaler.matchWidthOrHeight = 1f;
        }
    }
}
