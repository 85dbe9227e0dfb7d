/*
 * Links a button to one binding slot of an ActionBinderObject.
 */
using UnityEngine;

public class ButtonBindingInfo : MonoBehaviour
{

    public int buttonIndex;
    public ActionBinderObject buttonBinderScript;
}
