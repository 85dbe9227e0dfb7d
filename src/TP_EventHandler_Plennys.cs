/*
 * Town project handler that overrides OnDone with an empty body, so finishing this project
 * triggers nothing here.
 */
using UnityEngine;

public class TP_EventHandler_Plennys : TP_EventHandler
{
	public override void OnDone()
	{

	}
}
