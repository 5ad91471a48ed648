/*
 * Rebuilds an imported level model once at start. Children whose names begin with "pp" are
 * replaced by copies of loaded GameObjects matched by name, with their own children placed under
 * each copy. Other children get a MeshCollider or a hidden renderer, depending on their names.
 * generateLevel must fill the name lookup before any copying, and it resets the counter that
 * loadSimplePrefab appends to names.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LevelEditorManager : MonoBehaviour
{
	public Transform levelFbx;
	Dictionary<string, GameObject> prefabList = new Dictionary<string, GameObject>();
	private int nb;

	void Start ()
	{
		if(levelFbx != null)
		{
			generateLevel(levelFbx.gameObject);
		}
	}
	

	void Update ()
	{
	
	}

	void loadDictionary()
	{
		prefabList.Clear();
		
		GameObject[] allPrefabs =Resources.FindObjectsOfTypeAll(typeof(GameObject)) as GameObject[];
		
		foreach(GameObject go in allPrefabs) 
		{
			// Duplicate names overwrite, so the last object found under a name wins.
			prefabList[go.name] = go;
		}
	}

	GameObject loadSimplePrefab(Transform t, Transform parent)
	{
		string[] name = t.gameObject.name.Split('_','.');
		string prefabName = name[0];
		// Example: "ppTree_01.001" splits to "ppTree", and dropping two characters and lowercasing
		// gives "tree".
		prefabName = prefabName.Substring(2).ToLower();

		if(!prefabList.ContainsKey(prefabName))
		{
			// Falls back to "treeroot"; null is returned when neither name exists.
			prefabName += "root";
			if(!prefabList.ContainsKey(prefabName))
			{
				return null;
			}
		}

		

		GameObject g = Instantiate(prefabList[prefabName]) as GameObject;
		g.transform.position = t.position;
		// Adds 90 degrees of X rotation only when the copy's own quaternion x component is near
		// zero.
		float addrotx = Mathf.Abs(g.transform.rotation.x) <= 0.1f ? 90 : 0;
		g.transform.rotation = Quaternion.Euler(t.rotation.eulerAngles.x + addrotx, t.rotation.eulerAngles.y, t.rotation.eulerAngles.z);
		g.transform.localScale = new Vector3(t.localScale.x,t.localScale.z ,t.localScale.y);
		g.transform.parent = parent;
		// The counter suffix keeps copy names distinct within one run.
		g.name += nb.ToString();
		nb += 1;
		return g;
	}
	
	

	void generateLevel(GameObject g)
	{
		loadDictionary();

		List<GameObject> toRemove = new List<GameObject>();
		List<Transform> colliders = new List<Transform>();

		GameObject generatedParent = GameObject.Find(g.name + "Generated");
		// Removing the previous output lets repeated runs replace the result instead of stacking
		// copies.
		GameObject.DestroyImmediate(generatedParent);
		GameObject newParent = new GameObject(g.name + "Generated");

		GameObject generatedCollidersParent = new GameObject(g.name + "Colliders");

		nb = 0;

		// Merge by prefab

		foreach (Transform t in g.transform)
		{
			string objectName = t.gameObject.name;


			if(objectName[0] == 'p'  && objectName[1] == 'p')
			{
				Debug.Log("Processing " + objectName);
				
				GameObject p = loadSimplePrefab(t, newParent.transform);

				if(p != null)
				{
					foreach (Transform child in t.gameObject.transform)
					{
						loadSimplePrefab(child, p.transform);
					}
				}
				// The source is removed even when no match was found, so unmatched "pp" objects
				// disappear.
				toRemove.Add(t.gameObject);
			}
			else
			{
				if(objectName.ToLower().Contains("collider"))
				{
					Debug.Log("Processing " + objectName + "Add collider");
					t.gameObject.AddComponent(typeof(MeshCollider)); 
					t.gameObject.tag = "Climbable";
					
					colliders.Add(t);

				}
					
				if(objectName.ToLower().Contains("norender"))
				{
					t.gameObject.renderer.enabled = false;
				}
			}

			

		}

		// Moving these out of g during the child loop would change the set being enumerated.
		foreach(Transform t in colliders)
		{
			t.parent = generatedCollidersParent.transform;
		}

		foreach(GameObject t in toRemove)
		{
			DestroyImmediate(t);
		}

		
	}
}
