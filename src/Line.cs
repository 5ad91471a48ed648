/*
 * Draws a rope, chain or vine as a LineRenderer through a mesh's vertices and sways it. SetLine
 * copies the vertices, sums their length and sets the swing axis, pivot, width and material. Start
 * caches the rest pose, and Update restores that pose each frame before rotating it.
 */
using UnityEngine;

public class Line : MonoBehaviour {
	private LineRenderer line;
	public Vector3 rotationAxis;
	public Vector3 rotationPoint;
	public bool wind = true;
	public float length;

	public float period = 6.28f;
	private float time;
	private Quaternion rotation0;
	private Vector3 position0;

	public void SetLine(MeshFilter meshFilter, string style) {
		line = GetComponent<LineRenderer>();
		line.SetVertexCount(meshFilter.sharedMesh.vertices.Length);

		int i = 0;
		length = 0;
		foreach(Vector3 v in meshFilter.sharedMesh.vertices) {
			line.SetPosition(i, v);
		
			if(i > 0) {
				length += Vector3.Distance(v, meshFilter.sharedMesh.vertices[i - 1]);
				Debug.Log("Length " + length);
			}
			i++;
		}

		// The axis runs from the first to the last vertex in world space, and the strand pivots on
		// the first vertex.
		rotationAxis = (transform.TransformPoint(meshFilter.sharedMesh.vertices[meshFilter.sharedMesh.vertices.Length - 1]) - transform.TransformPoint(meshFilter.sharedMesh.vertices[0])).normalized;
		rotationPoint = transform.TransformPoint(meshFilter.sharedMesh.vertices[0]);

		if(style == "rope") {
			line.SetWidth(0.2f, 0.2f);
			line.sharedMaterial = (Material)Resources.Load("Materials/rope");
		}
		else if(style == "chain") {
				line.SetWidth(0.3f, 0.3f);
				line.sharedMaterial = (Material)Resources.Load("Materials/chain");
		}
		else if(style == "liana") {
				line.SetWidth(0.15f, 0.15f);
				line.sharedMaterial = (Material)Resources.Load("Materials/liana");
		}
		else {
			line.SetWidth(0.2f, 0.2f);
			line.sharedMaterial = (Material)Resources.Load("Materials/rope");
		}
	}

	// Use this for initialization
	void Start () {
		line = GetComponent<LineRenderer>();
		position0 = transform.localPosition;
		rotation0 = transform.localRotation;
		time = Time.time;
		period = Random.Range(4.0f, 8.0f);

		// Tiles the texture once per unit of strand length, which matches the mesh only if SetLine
		// ran earlier.
		line.material.mainTextureScale = new Vector2(length, 1.0f);
	}
	
	// Update is called once per frame
	void Update () {	
		if(wind && rotationAxis != Vector3.zero) {
			transform.localRotation = rotation0;
			transform.localPosition = position0;

			time += Time.deltaTime;
			// Swings up to 10 degrees either way. The sine advances period / 6.28 radians per
			// second, so a period of 6.28 gives a cycle of about 6.28 seconds.
			transform.RotateAround(rotationPoint, rotationAxis, 10.0f * Mathf.Sin(time / 6.28318530718f * period));
		}

		line.sharedMaterial.color = Color.Lerp(Color.black, Color.white, DayManager.Get().globalLightPower);
	}
}
