/*
 * Darkens the screen by an amount set from outside. The alpha eases toward that target each frame
 * rather than jumping. `Get` returns the recorded instance, or asks `UIManager` for the panel if
 * none is recorded.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_SleepyDarkener : UI_Panel, IRecordInstance
{
    public static UI_SleepyDarkener instance;

    private CanvasGroup grp;

    private float alpha;

    public float lerpedAlpha;

    public void RecordInstance()
    {
        instance = this;
    }

    private void Awake()
    {
        // Expects a child named "panel" that carries a `CanvasGroup`.
        grp = base.transform.Find("panel").GetComponent<CanvasGroup>();
    }

    public void SetValue(float value)
    {
        // The value is inverted and capped at 0.75. For example, 0.6 gives 0.4, while 0.1 gives
        // 0.9, which is clamped to 0.75.
        alpha = 1f - value;
        if (alpha > 0.75f)
        {
            alpha = 0.75f;
        }
    }

    private void Update()
    {
        // Moves a frame-rate-scaled step (10 × frame time) toward the target each frame, so
        // changes ease in over several frames.
        lerpedAlpha = Mathf.Lerp(lerpedAlpha, alpha, Time.deltaTime * 10f);
        grp.alpha = lerpedAlpha;
    }

    public static void CloseIfInstanced()
    {
        if (!(instance == null) && !instance.closing)
        {
            instance.BeginClose();
        }
    }

    public static UI_SleepyDarkener Get()
    {
        if (instance == null)
        {
            return ManagerSingleton<UIManager>.I().GetPanel<UI_SleepyDarkener>();
        }
        return instance;
    }
}
