/*
 * Builds a ribbon mesh behind a swinging blade from samples of the _base and _tip transforms. Each
 * LateUpdate can count down _emitTime. It adds a raw sample when the blade has moved far enough
 * and its path bends or jumps; otherwise it drags the newest sample along with the blade.
 * Catmull-Rom smoothing turns the raw samples into _smoothedPoints. Both lists drop entries older
 * than _lifeTime, and the remaining entries become a quad strip, coloured and widened by age.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeleeWeaponTrail : MonoBehaviour
{
	[SerializeField]
	bool _emit = true;
	[SerializeField]
	float _emitTime = 0.0f;
	[SerializeField]
	float _lifeTime = 1.0f;
	[SerializeField]
	Material _material;
	[SerializeField]
	Color[] _colors;
	[SerializeField]
	float[] _sizes;
	[SerializeField]
	float _minVertexDistance = 0.1f;
	[SerializeField]
	float _maxVertexDistance = 10.0f;
	[SerializeField]
	float _maxAngle = 3.0f;
	[SerializeField]
	bool _autoDestruct;
	
	[SerializeField]
	int subdivisions = 4;
	
	[SerializeField]
	Transform _base, _tip;

	/// <summary>
	/// A separate object under Utils.GetDynamicTransform(), not under the weapon, so moving the
	/// weapon does not move vertices already laid down.
	/// </summary>
	GameObject _trailObject;
	List<Point> _points = new List<Point>();
	/// <summary>
	/// Gets one placeholder for the first raw sample and 1 + subdivisions placeholders for each
	/// later one. Once four raw samples exist, spline points overwrite the placeholders.
	/// </summary>
	List<Point> _smoothedPoints = new List<Point>();
	Mesh _trailMesh;

	Vector3 _lastPosition;
	Vector3 _lastCameraPosition1;
	Vector3 _lastCameraPosition2;
	
	bool _lastFrameEmit = true;
	
	public bool Emit
	{
		set
		{
			_emit = value;
		}
	}

	void OnEnable ()
	{		
		_lastPosition = transform.position;

		_trailObject = new GameObject("Trail");
		_trailObject.transform.parent = Utils.GetDynamicTransform();
		// Sample positions are world space and go straight into the mesh, which is why this object
		// is reset to the origin with identity rotation.
		_trailObject.transform.position = Vector3.zero;
		_trailObject.transform.rotation = Quaternion.identity;
		_trailObject.transform.localScale = Vector3.one;
		_trailObject.AddComponent(typeof(MeshFilter));
		_trailObject.AddComponent(typeof(MeshRenderer));
		
		_trailObject.renderer.material = _material;

		_trailMesh = new Mesh();
		_trailMesh.name = name + "TrailMesh";
		_trailObject.GetComponent<MeshFilter>().mesh = _trailMesh;
	}
	
	void OnDisable()
	{
		GameObject.Destroy(_trailObject);
		GameObject.Destroy(_trailMesh);
	}

	void LateUpdate ()
	{
		// An _emitTime of 0 means no time limit. A positive value counts down, and emission
		// switches off once it drops below zero; a value landing exactly on 0 is pushed to -1 so
		// it still counts as expired.
		if (_emit && _emitTime != 0.0f)
		{
			_emitTime -= Time.deltaTime;
			
			if (_emitTime == 0.0f)
			{
				_emitTime = -1.0f;
			}
			
			if ((_emitTime) < 0.0f)
			{
				_emit = false;
			}
		}
		
		if (!_emit && _points.Count == 0 && _autoDestruct)
		{
			GameObject.Destroy(_trailObject);
			GameObject.Destroy(gameObject);
		}

		if (!Camera.main)
		{
			// Without a main camera the whole frame is skipped, so samples neither age nor move.
			return;
		}

		float dist = (_lastPosition - transform.position).magnitude;

		if (_emit)
		{
			if (dist > _minVertexDistance)
			{
				bool make = false;
				
				// The first three samples are always kept. After that, a sample is added only if
				// the last two stored tip segments bend more than _maxAngle or the move exceeds
				// _maxVertexDistance.
				if (_points.Count < 3)
				{
					make = true;
				}
				else
				{
					var a = (_points[_points.Count - 2].tipPosition - _points[_points.Count - 3].tipPosition);
					var b = (_points[_points.Count - 1].tipPosition - _points[_points.Count - 2].tipPosition);
					if (Vector3.Angle(a, b) > _maxAngle || dist > _maxVertexDistance)
					{
						make = true;
					}	
				}
				
				if (make)
				{
					var p = new Point();
					p.basePosition = _base.position;
					p.tipPosition = _tip.position;
					p.timeCreated = Time.time;
					_points.Add(p);
					
					_lastPosition = transform.position;

					if (_points.Count == 1)
					{
						_smoothedPoints.Add(p);
					}
					else if (_points.Count > 1)
					{
						for (int i = 0; i < 1 + subdivisions; i++)
						{
							_smoothedPoints.Add(p);
						}
					}
					
					if (_points.Count >= 4)
					{
						var tipControlPoints = new Vector3[]{
							_points[_points.Count - 4].tipPosition,
							_points[_points.Count - 3].tipPosition,
							_points[_points.Count - 2].tipPosition,
							_points[_points.Count - 1].tipPosition
						};
						
						var newTipPoints = Interpolate.NewCatmullRom(tipControlPoints, subdivisions, false);
						
						var baseControlPoints = new Vector3[]{
							_points[_points.Count - 4].basePosition,
							_points[_points.Count - 3].basePosition,
							_points[_points.Count - 2].basePosition,
							_points[_points.Count - 1].basePosition
						};
						
						var newBasePoints = Interpolate.NewCatmullRom(baseControlPoints, subdivisions, false);
						
						var newTipPointsList = new List<Vector3>(newTipPoints);
						var newBasePointsList = new List<Vector3>(newBasePoints);
						
						// Spline points get creation times spread between the oldest and newest of
						// the four control samples. With five points the fractions are 0, 0.2,
						// 0.4, 0.6 and 0.8.
						float oldest = _points[_points.Count - 4].timeCreated;
						float newest = _points[_points.Count - 1].timeCreated;

						for (int i = 0; i < newTipPointsList.Count; i++)
						{
							// Fills the list backwards from its end, replacing the newest
							// placeholders. The range check skips spline points that would fall
							// before the start of the list.
							int index = _smoothedPoints.Count - (newTipPointsList.Count - i);
							if (index > -1 && index < _smoothedPoints.Count)
							{
								var sp = new Point();
								sp.basePosition = newBasePointsList[i];
								sp.tipPosition = newTipPointsList[i];
								sp.timeCreated = Mathf.Lerp (oldest, newest, (float)i / (float)newTipPointsList.Count);
								_smoothedPoints[index] = sp;
							}
						}
					}
				}
				else
				{
					// For straight, short moves, the newest sample is dragged to the blade's
					// current position instead of a new sample being added.
					_points[_points.Count - 1].basePosition = _base.position;
					_points[_points.Count - 1].tipPosition = _tip.position;
					
					_smoothedPoints[_smoothedPoints.Count - 1].basePosition = _base.position;
					_smoothedPoints[_smoothedPoints.Count - 1].tipPosition = _tip.position;
				}
			}
			else
			{
				if (_points.Count > 0)
				{
					_points[_points.Count - 1].basePosition = _base.position;
					_points[_points.Count - 1].tipPosition = _tip.position;
				}
				
				if (_smoothedPoints.Count > 0)
				{
					_smoothedPoints[_smoothedPoints.Count - 1].basePosition = _base.position;
					_smoothedPoints[_smoothedPoints.Count - 1].tipPosition = _tip.position;
				}
			}
		}
		
		if (!_emit && _lastFrameEmit && _points.Count > 0)
		{
			_points[_points.Count - 1].lineBreak = true;
		}
		
		_lastFrameEmit = _emit;

		var removeUs = new List<Point>();
		
		foreach (var p in _points)
		{
			if (Time.time - p.timeCreated > _lifeTime)
			{
				removeUs.Add(p);
			}
		}
		
		foreach (var r in removeUs)
		{
			_points.Remove(r);
		}

		removeUs = new List<Point>();
		
		foreach (var p in _smoothedPoints)
		{
			if (Time.time - p.timeCreated > _lifeTime)
			{
				removeUs.Add(p);
			}
		}
		
		// Remove drops only the first match each time, but a shared placeholder can appear in
		// removeUs several times, so every copy is removed.
		foreach (var r in removeUs)
		{
			_smoothedPoints.Remove(r);
		}
		
		var smoothPoints = _smoothedPoints;
		
		if (smoothPoints.Count > 1)
		{
			// Each sample gives two vertices, base at the even index and tip at the odd one, and
			// each gap between samples gives two triangles. Three samples make six vertices and
			// twelve indices.
			var newVertices = new Vector3[smoothPoints.Count * 2];
			var newUVs = new Vector2[smoothPoints.Count * 2];
			var newTriangles = new int[(smoothPoints.Count - 1)* 6];
			var newColors = new Color[smoothPoints.Count * 2];

			for (int i = 0; i < smoothPoints.Count; i++)
			{
				var p = smoothPoints[i];
				float time = (Time.time - p.timeCreated) / _lifeTime;
				Color color = Color.Lerp(Color.white, Color.clear, time);

				if (_colors != null && _colors.Length > 0)
				{
					// Maps age onto the colour array. With three colours and age 0.75, findex is
					// 1.5, which blends colours 1 and 2 half and half.
					float findex = time * (_colors.Length - 1);
					float index = Mathf.Floor(findex);
					float index2 = Mathf.Clamp(Mathf.Ceil(findex), 1, _colors.Length - 1);
					float ffrac = Mathf.InverseLerp(index, index2, findex);
					
					if (index >= _colors.Length)
					{
						index = _colors.Length - 1;
					}
					if (index < 0)
					{
						index = 0;
					}

					if (index2 >= _colors.Length)
					{
						index2 = _colors.Length - 1;
					}
					if (index2 < 0)
					{
						index2 = 0;
					}

					color = Color.Lerp(_colors[(int)index], _colors[(int)index2], ffrac);
				}
			
				// Width defaults to 0, which spans exactly from base to tip.
				float width = 0.0f;
				
				if (_sizes != null && _sizes.Length > 0)
				{
					float findex = time * (_sizes.Length - 1);
					float index = Mathf.Floor(findex);
					float index2 = Mathf.Clamp(Mathf.Ceil(findex), 1, _sizes.Length - 1);
					float ffrac = Mathf.InverseLerp(index, index2, findex);
					
					if (index >= _sizes.Length)
					{
						index = _sizes.Length - 1;
					}
					if (index < 0)
					{
						index = 0;
					}
					
					if (index2 >= _sizes.Length)
					{
						index2 = _sizes.Length - 1;
					}
					if (index2 < 0)
					{
						index2 = 0;
					}					
					
					width = Mathf.Lerp(_sizes[(int)index], _sizes[(int)index2], ffrac);
				}

				var diff = (p.tipPosition - p.basePosition);
				
				// Width is a fraction of the blade span added beyond each end, half per side. A
				// width of 0.2 pushes base and tip outward by 10% of the span each.
				newVertices[i * 2] = p.basePosition - diff * (width * 0.5f);
				newVertices[i * 2 + 1] = p.tipPosition + diff * (width * 0.5f);
				
				newColors[i * 2] = newColors[i*2+1] = color;
				
				// U runs from 0 up to (Count-1)/Count, so the newest sample never reaches u = 1.
				float uvRatio = (float)i / (float)smoothPoints.Count;
				
				newUVs[i * 2] = new Vector2(uvRatio, 0.0f);
				newUVs[i * 2 + 1] = new Vector2(uvRatio, 1.0f);
				
				if (i > 0)
				{
					newTriangles[(i - 1) * 6 + 0] = (i * 2) - 2;
					newTriangles[(i - 1) * 6 + 1] = (i * 2) - 1;
					newTriangles[(i - 1) * 6 + 2] = (i * 2);

					newTriangles[(i - 1) * 6 + 3] = (i * 2) + 1;
					newTriangles[(i - 1) * 6 + 4] = (i * 2);
					newTriangles[(i - 1) * 6 + 5] = (i * 2) - 1;
				}
			}
			
			_trailMesh.Clear();
			_trailMesh.vertices = newVertices;
			_trailMesh.colors = newColors;
			_trailMesh.uv = newUVs;
			_trailMesh.triangles = newTriangles;			
		}
		else 
		{
			_trailMesh.Clear();
		}
	}

	/// <summary>
	/// Mutable reference type. Placeholders share the raw sample's instance until the spline
	/// replaces them, so editing a sample through one list changes the other too.
	/// </summary>
	public class Point
	{
		public float timeCreated;
		public Vector3 basePosition;
		public Vector3 tipPosition;
		public bool lineBreak;
	}
}
