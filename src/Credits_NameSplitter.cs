/*
 * Declares an empty MonoBehaviour with no fields or behaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Credits_NameSplitter : MonoBehaviour
{
}
