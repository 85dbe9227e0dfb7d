/*
 * Passes Unity collision enter, stay and exit messages from this object on to the receiver that
 * Init stored. Init must run before the first collision, because each handler calls the receiver
 * directly.
 */
using UnityEngine;

public class CollisionForwarder : MonoBehaviour
{
	public void Init(ICollisionReciever reciever)
	{
		this.reciever = reciever;
	}

	public void OnCollisionEnter(Collision collision)
	{
		this.reciever.OnICollisionEnter(collision);
	}

	public void OnCollisionStay(Collision collision)
	{
		this.reciever.OnICollisionStay(collision);
	}

	public void OnCollisionExit(Collision collision)
	{
		this.reciever.OnICollisionExit(collision);
	}

	private ICollisionReciever reciever;
}
