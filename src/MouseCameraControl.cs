/*
 * Keeps the camera orbiting a point yOffset above the target, driven by the second stick and the
 * mouse wheel. InitPosition places it behind and above the hero. Each UpdateCamera, called by the
 * hero, accumulates yaw in x and pitch in y from input, clamps the pitch, and applies wheel zoom. It
 * then puts the camera at the look-at point minus the view direction times distance, and aims it
 * there; then it shakes the camera, eases the blur and the field of view back, and tells how close
 * it is to the hero.
 */
using UnityEngine;

public class MouseCameraControl : MonoBehaviour
{
    public Transform target;
    public float distance = 5.0f;
    public float wheelSpeed = 10.0f;
    public float xSpeed = 6.0f;
    public float ySpeed = 6.0f;
    
    public float yOffset = 1.5f;
	
	public float yMinLimit = -20f;
	public float yMaxLimit = 80f;
	public float xClimbLimit = 80f;
	public float defaultFov = 60f;

	[HideInInspector]
	public float proximityFactor = 1f;
	
	GameObject player;
	MainCharacterControl playerScript;
	MainCharacterControl.State playerLastState;
	
	float x;
	float y;
	Vector3 lookAt;
	float buzzPower;
	float buzzDuration;
	float buzzEnd;
	float blur;
	float targetFov = 60f;
	float fovSpeed = 0.1f;

	ControlManager controlManager;
	
	public float DistanceToTarget()
	{
		return this.distance;
	}

    void Start()
    {
		controlManager = GameObject.FindGameObjectWithTag("ControlManager").GetComponent<ControlManager>();
		InitPosition();
	}

	public void InitPosition()
	{
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		if (player != null)
		{
			target = player.transform;
		}
		if (target == null)
		{
			return;
		}
        x = target.rotation.eulerAngles.y;
        y = 0;
	
        // Subtracting half the up vector tilts the view downward, so the camera starts above and
        // behind; with forward (0,0,1), up (0,1,0) and distance 5 the offset from lookAt is about
        // (0, 2.24, -4.47).
        Vector3 direction = target.transform.forward - 0.5f * target.transform.up;
        direction.Normalize();
		
		lookAt = target.transform.position + yOffset * target.transform.up;
		transform.position = lookAt - direction * distance;
		
		transform.LookAt(lookAt);
    }
	
	void Update()
	{
	}
	
	public void SetBuzz(float power, float duration)
	{
		buzzPower = power;
		buzzDuration = duration;
		buzzEnd = Time.time + duration;
	}

	public void SetBlur(float amount)
	{
		blur = amount;
	}

	public void SetFov(float fov, float speed)
	{
		targetFov = fov;
		fovSpeed = speed;
	}

    public void UpdateCamera()
    {	
		x += controlManager.GetHorizontal2() * xSpeed;
		y -= controlManager.GetVertical2() * ySpeed;
    
        if (x > 360) x -= 360;
        if (x < -360) x += 360;
        if (y > 360) y -= 360;
        if (y < -360) y += 360;
		
		float x_tmp = x;
		float y_tmp = y;
		
        // The clamped value is written back into y, so held input cannot push the stored pitch
        // past the limits; for example, 95 becomes 80.
        y = ClampAngle(y, yMinLimit, yMaxLimit);
		y_tmp = y;
        
		distance -= Input.GetAxis("Mouse ScrollWheel") * wheelSpeed;
		// The 0.5 floor stops zooming from reaching or crossing the look-at point; there is no
		// upper bound.
		if (distance < 0.5f) distance = 0.5f;
        
        // Pitch turns about X and yaw about Y, with no roll; direction points from the camera
        // toward lookAt.
        Quaternion rotation = Quaternion.Euler(y_tmp, x_tmp, 0);
        Vector3 direction = rotation * Vector3.forward;
		
		lookAt = target.transform.position + yOffset * target.transform.up;
		Vector3 lookTo = lookAt - direction * distance;
		
		transform.position = Vector3.Lerp(transform.position, lookTo, 0.2f); 
		transform.position = lookTo;
		transform.LookAt(lookAt);

		if (Time.time < buzzEnd)
		{
			transform.position += Random.insideUnitSphere * buzzPower * (buzzEnd - Time.time) / buzzDuration;
		}
		blur = Mathf.Lerp(blur, 0f, 2f * Time.deltaTime);
		DepthOfFieldScatter depthOfField = GetComponent<DepthOfFieldScatter>();
		if (depthOfField != null)
		{
			depthOfField.aperture = blur;
		}
		camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, targetFov, fovSpeed);
		targetFov = defaultFov;
		fovSpeed = 0.1f;
		proximityFactor = Mathf.Clamp01((distance - 0.5f) / 1.5f);
    }
	
	float ClampAngle(float angle, float min, float max)
	{
		if (angle < -360f)
			angle += 360f;
		if (angle > 360f)
			angle -= 360f;
		return Mathf.Clamp(angle, min, max);
	}
}
