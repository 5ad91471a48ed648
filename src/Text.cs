/*
 * Something written that the hero can read: looking at it plays its dialog.
 */
using UnityEngine;

public class Text : MonoBehaviour
{
	public string dialogKey = "sign";

	public void Look()
	{
		MasterManager.GetDialogPlayer().Play(dialogKey);
	}
}
