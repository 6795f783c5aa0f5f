/*
 * On each enable, moves the object last among its siblings so it draws on top.
 */
using UnityEngine;

public class BringToFront : MonoBehaviour {
	void OnEnable()
	{
		transform.SetAsLastSibling();
	}
}
