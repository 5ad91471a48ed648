/*
 * The whole game state that a save slot holds. The static members read and write the state of
 * SaveLoadManager.data, so loading a slot, which replaces data, switches the whole game state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class Item
{
	/// <summary>
	/// Whether the hero has the item; the constructor leaves it false, so every item starts locked.
	/// </summary>
	public bool enabled;
	public int ammo;
	public float range;
	public float charge;
	public float v0;
	public string prefab;

	public Item(int ammo, float range, float charge, float v0, string prefab)
	{
		this.ammo = ammo;
		this.range = range;
		this.charge = charge;
		this.v0 = v0;
		this.prefab = prefab;
	}
}

[Serializable]
public class Mission
{
	public string name;
	public bool enabled;
	public bool done;
	public bool read;
	public int money;

	/// <summary>
	/// A mission starts neither enabled, done nor read; money is what it pays.
	/// </summary>
	public Mission(string name, int money)
	{
		this.name = name;
		this.money = money;
	}
}

[Serializable]
public class HeroSaveData
{
	public float life = 3f;
	public float lifeMax = 3f;
	public float climbForce = 5f;
	public float climbForceMax = 5f;
	public int money;
	public bool swimEnabled;

	// Indexed by ItemName; an ammo of -1 never runs out.
	public Item[] items = new Item[]
	{
		new Item(0, 3f, 1f, 0f, string.Empty),
		new Item(0, 3f, 1f, 0f, string.Empty),
		new Item(10, 30f, 0.5f, 30f, "Prefabs/Items/arrowRoot"),
		new Item(-1, 20f, 0.3f, 20f, "Prefabs/Items/stoneRoot"),
		new Item(0, 20f, 0.3f, 0f, string.Empty),
		new Item(5, 15f, 0.5f, 15f, "Prefabs/Items/bombRoot"),
		new Item(5, 15f, 0.5f, 15f, "Prefabs/Items/regenFruitRoot"),
		new Item(0, 0f, 0.5f, 0f, string.Empty)
	};

	public Mission[] missions = new Mission[]
	{
		new Mission("theEgg", 50),
		new Mission("thePirateWarehouse", 100)
	};

	/// <summary>
	/// The enum value is the array index, so items must stay in ItemName order: Bomb is 5, which
	/// gives items[5] with the bomb prefab.
	/// </summary>
	public void EnableItem(ItemName item)
	{
		items[(int)item].enabled = true;
	}

	public void EnableItem(string item)
	{
		// The name must match an ItemName member exactly; Enum.Parse throws on any other string.
		EnableItem((ItemName)Enum.Parse(typeof(ItemName), item));
	}

	Mission GetMission(string name)
	{
		foreach (Mission mission in missions)
		{
			if (mission.name == name)
			{
				return mission;
			}
		}
		Debug.LogError("Unknown mission " + name);
		// An unknown name gets a new mission that is not in the array, so enabling or completing
		// it changes nothing saved, and the queries return false.
		return new Mission(name, 0);
	}

	public void EnableMission(string name)
	{
		GetMission(name).enabled = true;
	}

	public void MissionComplete(string name)
	{
		Mission mission = GetMission(name);
		// Completing a mission also enables it, so a mission done without being started still
		// counts as enabled.
		mission.enabled = true;
		mission.done = true;
	}

	public bool IsMissionComplete(string name)
	{
		return GetMission(name).done;
	}

	public bool IsMissionEnabled(string name)
	{
		return GetMission(name).enabled;
	}
}

[Serializable]
public class ControlsSaveData
{
	/// <summary>
	/// A new game has the Bo on the primary slot and nothing on the other two.
	/// </summary>
	public ItemName primary = ItemName.Bo;
	public ItemName secondary = ItemName.None;
	public ItemName tertiary = ItemName.None;
}

[Serializable]
public class SaveData
{
	/// <summary>
	/// These fields are private; the rest of the game reaches them through the static properties
	/// below.
	/// </summary>
	HeroSaveData heroData = new HeroSaveData();
	Dictionary<string, string> storyData = new Dictionary<string, string>();
	Dictionary<string, string> inventoryData = new Dictionary<string, string>();
	Dictionary<string, string> dialogsData = new Dictionary<string, string>();
	Dictionary<string, string> itemsData = new Dictionary<string, string>();
	MenuSaveData menuData = new MenuSaveData();
	ControlsSaveData controlsData = new ControlsSaveData();
	string levelName = string.Empty;
	float time;
	bool heroPlaced;
	Vector3 heroPosition;
	Quaternion heroRotation;

	/// <summary>
	/// Each property reads SaveLoadManager.data when called, so a dictionary or object kept from
	/// before a load or a new game still points to the old state.
	/// </summary>
	public static HeroSaveData hero { get { return SaveLoadManager.data.heroData; } }
	public static Dictionary<string, string> story { get { return SaveLoadManager.data.storyData; } }
	public static Dictionary<string, string> inventory { get { return SaveLoadManager.data.inventoryData; } }
	public static Dictionary<string, string> dialogs { get { return SaveLoadManager.data.dialogsData; } }
	public static Dictionary<string, string> items { get { return SaveLoadManager.data.itemsData; } }
	public static MenuSaveData menu { get { return SaveLoadManager.data.menuData; } }
	public static ControlsSaveData controls { get { return SaveLoadManager.data.controlsData; } }

	public static string level
	{
		get { return SaveLoadManager.data.levelName; }
		set { SaveLoadManager.data.levelName = value; }
	}

	public static float playedTime
	{
		get { return SaveLoadManager.data.time; }
		set { SaveLoadManager.data.time = value; }
	}

	// Records the level to reload and where the hero stands.
	public void PreSaveUpdate()
	{
		levelName = Application.loadedLevelName;
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		// With no hero in the level, heroPlaced is false and the old position is kept but not used
		// by PostLoadUpdate.
		heroPlaced = player != null;
		if (heroPlaced)
		{
			heroPosition = player.transform.position;
			heroRotation = player.transform.rotation;
		}
	}

	// Once the saved level is loaded, puts the hero back where the save was made.
	public void PostLoadUpdate()
	{
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		// The hero is moved only when the save recorded one and the loaded level has one;
		// otherwise he stays at the level's own spawn.
		if (heroPlaced && player != null)
		{
			player.GetComponent<MainCharacterControl>().SetPosition(heroPosition, heroRotation);
		}
	}
}
