/*
 * Names what the action key will do for the thing in front of the player.
 */
using System;

/// <summary>
/// To know what action to prepare for when pressing the action key (what's in front of the player)
/// </summary>
public enum Action
{
    None,
	Save,
	OpenDoor,
	OpenChest,
	OpenSwitch,
	Speak,
	Look,
	Turtle,
	Swim,
	Shoot,
	SelectMelody
}
