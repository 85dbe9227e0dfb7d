/*
 * Holds a RectTransform reference in newRect and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class ScrollerCustomSelect : MonoBehaviour
{
    public RectTransform newRect;

}
