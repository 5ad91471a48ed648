/*
 * A door: opened by hand, or by its switch when it has one. An open door lets the hero through.
 * Opened stays opened in the save.
 */
using UnityEngine;

public class Door : MonoBehaviour
{
	public Switch doorSwitch;

	void Start()
	{
		if (IsOpened())
		{
			Open();
		}
	}

	public bool HasSwitch()
	{
		return doorSwitch != null;
	}

	public bool IsOpened()
	{
		return SaveData.story.ContainsKey(Utils.GetFullName(gameObject) + "Opened");
	}

	public void Open()
	{
		if (!IsOpened())
		{
			SaveData.story.Add(Utils.GetFullName(gameObject) + "Opened", string.Empty);
		}
		if (animation != null)
		{
			animation.Play();
		}
		foreach (Collider c in GetComponentsInChildren<Collider>())
		{
			if (!c.isTrigger)
			{
				c.enabled = false;
			}
		}
	}
}
