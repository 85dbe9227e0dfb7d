/*
 * Opens the configured url through Application.OpenURL when Open is called.
 */
using UnityEngine;


public class OpenWebsiteButton : MonoBehaviour
{
    public string url = "";

    public void Open()
    {
        Application.OpenURL(url);
    }
}
