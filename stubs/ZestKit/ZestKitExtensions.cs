// Stand-in for Prime31 ZestKit's ZK…To extension methods (the receivers src/ tweens) and a StopOn extension; compiled into the game assembly.
using Prime31.ZestKit;
using UnityEngine;
using UnityEngine.UI;

// In the global namespace: src/ calls these from files that import no ZestKit namespace.
public static class ZestKitExtensions
{
    const float DefaultDuration = 0.3f;

    // Transform

    public static ITween<Vector3> ZKpositionTo(this Transform self, Vector3 to, float duration = DefaultDuration)
    {
        return new Vector3Tween(new ZKPropertyTarget<Vector3>(self, () => self.position, v => self.position = v), to, duration);
    }

    public static ITween<Vector3> ZKlocalPositionTo(this Transform self, Vector3 to, float duration = DefaultDuration)
    {
        return new Vector3Tween(new ZKPropertyTarget<Vector3>(self, () => self.localPosition, v => self.localPosition = v), to, duration);
    }

    public static ITween<Vector3> ZKlocalScaleTo(this Transform self, Vector3 to, float duration = DefaultDuration)
    {
        return new Vector3Tween(new ZKPropertyTarget<Vector3>(self, () => self.localScale, v => self.localScale = v), to, duration);
    }

    public static ITween<Vector3> ZKlocalEulersTo(this Transform self, Vector3 to, float duration = DefaultDuration)
    {
        return new Vector3Tween(new ZKPropertyTarget<Vector3>(self, () => self.localEulerAngles, v => self.localEulerAngles = v), to, duration);
    }

    public static ITween<Quaternion> ZKrotationTo(this Transform self, Quaternion to, float duration = DefaultDuration)
    {
        return new QuaternionTween(new ZKPropertyTarget<Quaternion>(self, () => self.rotation, v => self.rotation = v), to, duration);
    }

    public static ITween<Quaternion> ZKlocalRotationTo(this Transform self, Quaternion to, float duration = DefaultDuration)
    {
        return new QuaternionTween(new ZKPropertyTarget<Quaternion>(self, () => self.localRotation, v => self.localRotation = v), to, duration);
    }

    // RectTransform

    public static ITween<Vector2> ZKanchoredPositionTo(this RectTransform self, Vector2 to, float duration = DefaultDuration)
    {
        return new Vector2Tween(new ZKPropertyTarget<Vector2>(self, () => self.anchoredPosition, v => self.anchoredPosition = v), to, duration);
    }

    public static ITween<Vector2> ZKsizeDeltaTo(this RectTransform self, Vector2 to, float duration = DefaultDuration)
    {
        return new Vector2Tween(new ZKPropertyTarget<Vector2>(self, () => self.sizeDelta, v => self.sizeDelta = v), to, duration);
    }

    // CanvasGroup, Graphic

    public static ITween<float> ZKalphaTo(this CanvasGroup self, float to, float duration = DefaultDuration)
    {
        return new FloatTween(new ZKPropertyTarget<float>(self, () => self.alpha, v => self.alpha = v), to, duration);
    }

    public static ITween<float> ZKalphaTo(this Graphic self, float to, float duration = DefaultDuration)
    {
        return new FloatTween(new ZKPropertyTarget<float>(self, () => self.color.a, v =>
        {
            Color c = self.color;
            c.a = v;
            self.color = c;
        }), to, duration);
    }

    public static ITween<Color> ZKcolorTo(this Graphic self, Color to, float duration = DefaultDuration)
    {
        return new ColorTween(new ZKPropertyTarget<Color>(self, () => self.color, v => self.color = v), to, duration);
    }

    // Material, Light, AudioSource

    public static ITween<Color> ZKcolorTo(this Material self, Color to, float duration = DefaultDuration, string propertyName = "_Color")
    {
        return new ColorTween(new ZKPropertyTarget<Color>(self, () => self.GetColor(propertyName), v => self.SetColor(propertyName, v)), to, duration);
    }

    public static ITween<Color> ZKcolorTo(this Light self, Color to, float duration = DefaultDuration)
    {
        return new ColorTween(new ZKPropertyTarget<Color>(self, () => self.color, v => self.color = v), to, duration);
    }

    public static ITween<float> ZKintensityTo(this Light self, float to, float duration = DefaultDuration)
    {
        return new FloatTween(new ZKPropertyTarget<float>(self, () => self.intensity, v => self.intensity = v), to, duration);
    }

    public static ITween<float> ZKvolumeTo(this AudioSource self, float to, float duration = DefaultDuration)
    {
        return new FloatTween(new ZKPropertyTarget<float>(self, () => self.volume, v => self.volume = v), to, duration);
    }

    /// <summary>Stops every running tween on this object (see ZestKit.StopOn).</summary>
    public static void StopOn(this Object self, bool bringToCompletion = false)
    {
        ZestKit.StopOn(self, bringToCompletion);
    }
}
