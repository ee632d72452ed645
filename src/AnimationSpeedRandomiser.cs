/*
 * Gives a named clip on this object's legacy animation component a random playback speed once,
 * when the object starts.
 */
using UnityEngine;

public class AnimationSpeedRandomiser : MonoBehaviour {

    public int LowestRandomValue = 8;
    public int HighestRandomValue = 12;
    public string AnimationName = "idle";

	// Use this for initialization
	void Start () {




        int UsingRandomvalue = Random.Range(LowestRandomValue, HighestRandomValue);
        // Integer Random.Range excludes its upper bound, so the defaults 8 and 12 pick 8 to 11,
        // giving a speed of 0.8 to 1.1.
        float CurrentSpeed = UsingRandomvalue / 10.0f;

        if (animation[AnimationName] != null)
        {
            animation[AnimationName].speed = CurrentSpeed;
        }





	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
