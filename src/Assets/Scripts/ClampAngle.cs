using UnityEngine;

public class ClampAngle : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}

	// Make sure angles given as arguments are between -180 and 180 degrees (so are easy to compare)
	public static float Clamp(float angle, float min, float max) {
		angle = NormalizeAngle(angle);
		
		if(angle > 180) {
			angle -= 360;
		} else if(angle < -180) {
			angle += 360;
		}
		
		min = NormalizeAngle(min);
		if(min > 180) {
			min -= 360;
		} else if(min < -180) {
			min  += 360;
		}
		max = NormalizeAngle(max);
		if(max > 180) {
			max -= 360;
		} else if(max < -180) {
			max += 360;
		}
		return Mathf.Clamp(angle,min,max);
	}

	// Make sure angle is between 0 and 360 degrees
	protected static float NormalizeAngle(float angle) {
		while (angle > 360)
			angle -= 360;
		while (angle < 0)
			angle += 360;
		return angle;
	}

}
