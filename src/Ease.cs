/*
 * Quartic easing curves on 0..1: In starts slow, Out ends slow, InOut does both.
 */
using UnityEngine;

public class Ease : MonoBehaviour {

	public static float In(float t) {
		
		return t * t * t * t;
	}
	
	public static float Out(float t) {
		
		return 1 - Mathf.Pow(1 - t, 4);
	}
	
	public static float InOut(float t) {
		
		return t < 0.5 ? 8 * t * t * t * t : 1 - Mathf.Pow(-2 * t + 2, 4) / 2;
	}
	
}
