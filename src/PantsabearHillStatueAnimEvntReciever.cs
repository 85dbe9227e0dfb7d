/*
 * Passes four parameterless calls on to the PantsabearHillStatueAssemble found among its parents
 * at Awake, letting the child object reach the assembler.
 */
using UnityEngine;

public class PantsabearHillStatueAnimEvntReciever : MonoBehaviour
{
	PantsabearHillStatueAssemble parent;

	void Awake ()
	{
		parent = GetComponentInParent<PantsabearHillStatueAssemble> ();
	}

	void BeginShake ()
	{
		parent.BeginShake ();
	}

	void Impact ()
	{
		parent.Impact ();
	}

	void Dissolve ()
	{
		parent.Dissolve ();
	}

	void Finished ()
	{
		parent.Finished ();
	}
}
