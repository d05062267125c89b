/*
 * Smooths the raw accelerometer reading with a low-pass filter: Start seeds it, then each
 * UpdateValues call moves it part way toward the newest reading.
 */
using UnityEngine;

public class AccelerometerInput : MonoBehaviour {
	public Vector3 Acceleration;
	public float AccelerometerUpdateInterval = 1.0f / 15; //15 Hz
	public float LowPassKernelWidthInSeconds = 0.1f;
	private float LowPassFilterFactor;
	
	// Use this for initialization
	void Start () {
		Acceleration = Input.acceleration;
	}
	
	public void UpdateValues () {
		//low pass filter
		LowPassFilterFactor = AccelerometerUpdateInterval / LowPassKernelWidthInSeconds;
		Acceleration = Vector3.Lerp(Acceleration, Input.acceleration, LowPassFilterFactor);
	}
}
