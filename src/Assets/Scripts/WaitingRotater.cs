/*
 * Turns this object by -0.4 degrees about its local z axis every physics step.
 */
using UnityEngine;

public class WaitingRotater : MonoBehaviour {

    float rotateSpeed = -0.4f;

	// Use this for initialization
	void Start () {
		
	}

    private void FixedUpdate()
    {
        transform.Rotate(Vector3.forward * rotateSpeed);
    }
}
