/*
 * Serializable link-menu positions; the constructor and ReInit reset the menu to 0 and mission and
 * inventory to -1.
 */
using UnityEngine;

[System.Serializable]
public class MenuSaveData {
	public int linkCurrentMenu;
	public int linkCurrentMission;
	public int linkCurrentInventory;
	public MenuSaveData() {
		ReInit();
	}
	public void ReInit() {
		linkCurrentMenu = 0;
		linkCurrentMission = -1;
		linkCurrentInventory = -1;
	}
	
}
