/*
 * Runs a looping day/night cycle. normalizedTime goes from 0 to 1 over period seconds and is
 * turned into a night blend, where 1 is full night and 0 is full day. That blend drives the
 * skybox, the ambient light, the fog and camera background colours, and the intensities of the sun
 * and moon lights. The sun and moon children are kept on opposite sides of the main camera's
 * ground position, with a half-turn between them. Other code reads the blend through
 * GetNightFactor or GetDayFactor, and reads the light level of the listed materials through
 * globalLightPower.
 */
using UnityEngine;

public class DayManager : MonoBehaviour {

	public float period = 60.0f; // in seconds
	public float normalizedTransitionTime = 0.2f; 

	public float sunScale = 100.0f;
	public float sunDistance = 700.0f;
	public float moonScale = 150.0f;
	public float moonDistance = 700.0f;

	public float normalizedTime = 0;
	public float sunAngleY = 0;	
	public float moonAngleY = 0;

	public float sunMaxIntensity = 0.8f;
	public float sunMaxBackIntensity = 0.2f;
	public float moonMaxIntensity = 0.4f;
	public float moonMaxBackIntensity = 0.1f;

	public Color ambientLight = new Color(0.2f,0.2f,0.2f,1.0f);
	public Color nightAmbientLight = new Color(0.2f,0.2f,0.2f,1.0f);

	public Material skyboxMaterial = null;

	[HideInInspector]
	public float globalLightPower = 1.0f;
	public Texture2D textureDay;
	public Texture2D textureNight;
	public Material[] globalLightMaterial;

	Color colorDay;
	Color colorNight;

	GameObject mainCamera = null;
	Transform sun = null;
	Transform moon = null;

	Light sunLight = null;
	Light sunBackLight = null; 

	Light moonLight = null;
	Light moonBackLight = null;

	float blend = 0.0f;

	float GetBlend()
	{
		return blend;
	}

	public float GetNightFactor()
	{
		return blend;
	}

	public float GetDayFactor()
	{
		return 1.0f - blend;
	}

	/// <summary>
	/// Returns the DayManager on the object tagged "DayManager". If no such object exists, a new
	/// one is made from the prefab, so repeated calls made before the prefab is tagged can create
	/// more than one.
	/// </summary>
	public static DayManager Get()
	{
		GameObject go = GameObject.FindGameObjectWithTag ("DayManager");

		if (!go) {
			go = Instantiate(Resources.Load("Prefabs/Utils/Managers/dayManager")) as GameObject;
		}

		return go.GetComponent<DayManager>();
	}

	// Use this for initialization
	void Start () {
		sun = transform.Find ("sun");
		sunLight = sun.GetComponent<Light> ();
		sunBackLight = sun.transform.Find ("backLight").GetComponent<Light> ();

		moon = transform.Find ("moon");
		moonLight = moon.GetComponent<Light> ();
		moonBackLight = moon.transform.Find ("backLight").GetComponent<Light> ();

		RenderSettings.ambientLight = ambientLight;

		mainCamera = GameObject.FindGameObjectWithTag ("MainCamera");

		Debug.Log ("Set skybox");
			RenderSettings.skybox = null;

		colorDay = textureDay.GetPixel (textureDay.width / 2, textureDay.height / 2);
		colorNight = textureNight.GetPixel (textureNight.width / 2, textureNight.height / 2);
	}

	// Update is called once per frame
	void Update () {
		// Until an object tagged MainCamera exists, Start is re-run every frame and nothing else
		// is updated.
		if (!mainCamera)
			Start ();
		if (!mainCamera)
			return;

		// Wraps the time back into the range 0 to 1. Subtracting 1 keeps any overshoot, so a frame
		// that ends at 1.02 continues at 0.02.
		normalizedTime += Time.deltaTime / period;
		if(normalizedTime > 1)
			normalizedTime--;

		blend = 1.0f;

		// With a transition time of 0.2, the thresholds are 0.15, 0.35, 0.65 and 0.85. The blend
		// is 1 before 0.15, falls to 0.5 at 0.25 and to 0 at 0.35, then climbs again between 0.65
		// and 0.85. From 0.85 it stays at the 1 set above.
		float t0 = 0.25f - 0.5f * normalizedTransitionTime;
		float t1 = 0.25f + 0.5f * normalizedTransitionTime;
		float t2 = 0.75f - 0.5f * normalizedTransitionTime;
		float t3 = 0.75f + 0.5f * normalizedTransitionTime;

		if (normalizedTime < t0)
			blend = 1.0f;
		else if (normalizedTime < t1)
			blend = 1.0f - (normalizedTime - t0)/normalizedTransitionTime;
		else if (normalizedTime < t2)
			blend = 0.0f;
		else if (normalizedTime < t3)
			blend = (normalizedTime - t2) / normalizedTransitionTime;

		skyboxMaterial.SetFloat ("_Blend", blend);

		RenderSettings.ambientLight = Color.Lerp (ambientLight, nightAmbientLight, blend);

		// Three sine arcs that meet at 0.4 at times 0.25 and 0.75. The middle arc peaks at 1.0 at
		// time 0.5, and the outer arcs reach 0.7 at times 0 and 1.
		if (normalizedTime < 0.25f)
			globalLightPower = 0.3f * Mathf.Sin ((normalizedTime + 0.25f) * Mathf.PI / 0.5f) + 0.4f;
		else if (normalizedTime < 0.75f)
			globalLightPower = 0.6f * Mathf.Sin ((normalizedTime - 0.25f) * Mathf.PI / 0.5f) + 0.4f;
		else
			globalLightPower = 0.3f * Mathf.Sin ((normalizedTime - 0.75f) * Mathf.PI / 0.5f) + 0.4f;
		
		foreach (Material m in globalLightMaterial) {
			if(m)
				m.color = Color.Lerp(Color.black, Color.white, globalLightPower);
		}
		
		RenderSettings.fog = true;
		RenderSettings.fogColor = Color.Lerp (colorDay, colorNight, blend);
		RenderSettings.fogEndDistance = 1500.0f;
		RenderSettings.fogStartDistance = 0.0f;
		RenderSettings.fogMode = FogMode.Linear;

		foreach (Camera c in Camera.allCameras) {
			c.backgroundColor = Color.Lerp(colorDay, colorNight, blend);
		}

		// The sun is pitched at time × 360 − 90 and pushed back along its forward axis. At time
		// 0.5 the pitch is 90, which places it sunDistance above the camera's ground point.
		sun.transform.position = new Vector3 (mainCamera.transform.position.x, 0.0f, mainCamera.transform.position.z);
		sun.transform.rotation = Quaternion.Euler ((normalizedTime) * 360.0f-90.0f, sunAngleY, 0.0f);
		sun.transform.position -= sun.transform.forward*sunDistance;
		sun.transform.localScale = new Vector3 (sunScale, sunScale, sunScale);

		moon.transform.position = new Vector3 (mainCamera.transform.position.x, 0.0f, mainCamera.transform.position.z);
		// The moon is pitched 180 degrees behind the sun, so it is overhead at time 0.
		moon.transform.rotation = Quaternion.Euler ((normalizedTime) * 360.0f-270.0f, moonAngleY, 0.0f);
		moon.transform.position -= moon.transform.forward*moonDistance;
		moon.transform.localScale = new Vector3 (moonScale, moonScale, moonScale);

		// The product over the sum of the two maxima is the level both lights share at blend 0.5.
		// With the defaults, the main level is 0.8 × 0.4 / 1.2 ≈ 0.267 and the back level is 0.2 ×
		// 0.1 / 0.3 ≈ 0.067.
		float maxSunBackIntensity = sunMaxBackIntensity * moonMaxBackIntensity / (sunMaxBackIntensity + moonMaxBackIntensity);
		float maxSunIntensity = sunMaxIntensity * moonMaxIntensity / (sunMaxIntensity + moonMaxIntensity);

		// Piecewise linear ramps. From blend 0 to 0.5 the sun falls from its maximum to the shared
		// level while the moon rises from 0 to it. From 0.5 to 1 the sun falls to 0 and the moon
		// rises to its maximum.
		if (blend < 0.5f) {
			sunLight.intensity = -(sunMaxIntensity - maxSunIntensity) / 0.5f * blend + sunMaxIntensity;
			moonLight.intensity = blend * maxSunIntensity / 0.5f;

			sunBackLight.intensity = -(sunMaxBackIntensity - maxSunBackIntensity) / 0.5f * blend + sunMaxBackIntensity;
			moonBackLight.intensity = blend * maxSunBackIntensity / 0.5f;
		}
		else {
			sunLight.intensity = -maxSunIntensity / 0.5f * (blend - 0.5f) + maxSunIntensity;
			moonLight.intensity = (blend-0.5f) * (moonMaxIntensity - maxSunIntensity) / 0.5f + maxSunIntensity;

			sunBackLight.intensity = -maxSunBackIntensity / 0.5f * (blend - 0.5f) + maxSunBackIntensity;
			moonBackLight.intensity = (blend-0.5f) * (moonMaxBackIntensity - maxSunBackIntensity) / 0.5f + maxSunBackIntensity;
		}
	}
}
