/*
 * Spins the object about its local up axis while the mouse drags over it.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Rotate : MonoBehaviour
{
	public float rotSpeed = 200;

	public void OnMouseDrag()
	{
		float xRotation = Input.GetAxis("Mouse X") * rotSpeed * Mathf.Deg2Rad;
		transform.Rotate(Vector3.up, -xRotation);
	}
}
