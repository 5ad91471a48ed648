/*
 * A switch the hero or a projectile opens; a switch with a key opens only once the key is found
 * (story flag "<key>Found"). Opening it opens the doors it commands. Opened stays opened in the save.
 */
using UnityEngine;

public class Switch : MonoBehaviour
{
	public string key = string.Empty;

	void Start()
	{
		if (IsOpened())
		{
			Open();
		}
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
		foreach (Door door in Object.FindObjectsOfType<Door>())
		{
			if (door.doorSwitch == this)
			{
				door.Open();
			}
		}
	}
}
