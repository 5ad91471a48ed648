/*
 * A chest; what it holds is found when it is opened (story flag "<content>Found", the flag a
 * switch's key waits for). Opened stays opened in the save.
 */
using UnityEngine;

public class Chest : MonoBehaviour
{
	public string key = string.Empty;
	public string content = string.Empty;

	void Start()
	{
		if (IsOpened() && animation != null)
		{
			animation.Play();
		}
	}

	public bool IsOpened()
	{
		return SaveData.story.ContainsKey(Utils.GetFullName(gameObject) + "Opened");
	}

	public void Open()
	{
		SaveData.story.Add(Utils.GetFullName(gameObject) + "Opened", string.Empty);
		if (content != string.Empty && !SaveData.story.ContainsKey(content + "Found"))
		{
			SaveData.story.Add(content + "Found", string.Empty);
		}
		if (animation != null)
		{
			animation.Play();
		}
	}
}
