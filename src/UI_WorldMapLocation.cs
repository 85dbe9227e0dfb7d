/*
 * Caches the direct child named "hover", which must exist, for this map location.
 */
using UnityEngine;
using TMPro;

public class UI_WorldMapLocation : MonoBehaviour
{
    public SceneTag location;
    public RectTransform balloonLocation;
    [HideInInspector] public GameObject hover;

    void Awake()
    {
        hover = transform.Find("hover").gameObject;
    }
}
