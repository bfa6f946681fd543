using UnityEngine;
using UnityEngine.UI;

public class WaitingRoomController : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// Quits the build; the Unity editor ignores this call.
    /// </summary>
    public void OnClosedClicked()
    {
        Application.Quit();
    }
}
