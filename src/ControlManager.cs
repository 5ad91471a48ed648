/*
 * Reads Unity's input axes and buttons once per frame into cached fields and serves them through
 * getter methods, so game code asks this component instead of calling Input directly. Each input
 * group has a flag in the public flags struct, and while a flag is false, Update writes zero or
 * false for that group, so callers see neutral input without checking the flag. Get locates the
 * instance by tag or instantiates its prefab. Awake turns every flag on, so flag values set before
 * Awake are replaced.
 */
using UnityEngine;

public class ControlManager : MonoBehaviour {
	/// <summary>
	/// One switch per input group: the Direction2 flag covers both mouse axes, and each button flag
	/// covers that button's held, down and up values together.
	/// </summary>
	public struct ControlManagerFlags {
		public bool enableHorizontal;
		public bool enableVertical;
		public bool enableDirection2;
		public bool enableJump;
		public bool enableAction1;
		public bool enableAction2;
		public bool enableAction3;
		public bool enableMenu;
	}
	public ControlManagerFlags flags;
	
	float horizontal = 0f;
	float vertical = 0f;
	float horizontalRaw = 0f;
	float verticalRaw = 0f;
	float horizontal2 = 0f;
	float vertical2 = 0f;
	bool jump = false;
	bool jumpDown = false;
	bool jumpUp = false;
	bool action1 = false;
	bool action1Down = false;
	bool action1Up = false;
	bool action2 = false;
	bool action2Down = false;
	bool action2Up = false;
	bool action3 = false;
	bool action3Down = false;
	bool action3Up = false;
	bool menu = false;
	bool menuDown = false;
	bool menuUp = false;
	
	/// <summary>
	/// Because flags is a struct field, these methods and callers writing flags.enableX change the
	/// component's own copy, while editing a local copy of flags has no effect.
	/// </summary>
	public void DisableAll()
	{
		flags.enableHorizontal = false;
		flags.enableVertical = false;
		flags.enableDirection2 = false;
		flags.enableJump = false;
		flags.enableAction1 = false;
		flags.enableAction2 = false;
		flags.enableAction3 = false;
		flags.enableMenu = false;
	}
	public void EnableAll()
	{
		flags.enableHorizontal = true;
		flags.enableVertical = true;
		flags.enableDirection2 = true;
		flags.enableJump = true;
		flags.enableAction1 = true;
		flags.enableAction2 = true;
		flags.enableAction3 = true;
		flags.enableMenu = true;
	}
	/// <summary>
	/// Looks for an object tagged ControlManager and otherwise instantiates the prefab from
	/// Resources; a later call finds that instance again only if the prefab's object carries the
	/// tag, otherwise each call creates another.
	/// </summary>
	public static ControlManager Get()
	{
		GameObject go = GameObject.FindGameObjectWithTag("ControlManager");
		if(go == null) {
			go = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Utils/Managers/controlManager"));
		}
		return go.GetComponent<ControlManager>();
	}
	// Use this for initialization
	void Awake () {
		horizontal = 0f;
		vertical = 0f;
		horizontalRaw = 0f;
		verticalRaw = 0f;
		horizontal2 = 0f;
		vertical2 = 0f;
		jump = false;
		jumpDown = false;
		jumpUp = false;
		action1 = false;
		action1Down = false;
		action1Up = false;
		action2 = false;
		action2Down = false;
		action2Up = false;
		action3 = false;
		action3Down = false;
		action3Up = false;
		menu = false;
		menuDown = false;
		menuUp = false;
		EnableAll();
	}
	
	// Update is called once per frame
	void Update () {
		// GetAxis returns the value smoothed by the Input Manager settings and GetAxisRaw the
		// unsmoothed one, so the pair can differ for a few frames after a key changes.
		if(flags.enableHorizontal) {
			horizontal = Input.GetAxis("Horizontal");
			horizontalRaw = Input.GetAxisRaw("Horizontal");
		}
		else {
			// A disabled axis reads as 0 from both the smoothed and the raw getter.
			horizontal = horizontalRaw = 0f;
		}
		if(flags.enableVertical) {
			vertical = Input.GetAxis("Vertical");
			verticalRaw = Input.GetAxisRaw("Vertical");
		}
		else {
			vertical = verticalRaw = 0f;
		}
		// Mouse X and Mouse Y report mouse movement during the frame rather than a position, so
		// these values fall back to 0 when the mouse stops.
		if(flags.enableDirection2) {
			horizontal2 = Input.GetAxis("Mouse X");
			vertical2 = Input.GetAxis("Mouse Y");
		}
		else {
			horizontal2 = vertical2 = 0f;
		}
		// The Down and Up values are true only for the frame in which the button changed, so a
		// component whose Update runs before this one in a frame reads the previous frame's
		// values.
		if(flags.enableJump) {
			jump = Input.GetButton("Jump");
			jumpDown = Input.GetButtonDown("Jump");
			jumpUp = Input.GetButtonUp("Jump");
		}
		else {
			jump = jumpDown = jumpUp = false;
		}
		if(flags.enableAction1) {
			action1 = Input.GetButton("Fire1");
			action1Down = Input.GetButtonDown("Fire1");
			action1Up = Input.GetButtonUp("Fire1");
		}
		else {
			action1 = action1Down = action1Up = false;
		}
		if(flags.enableAction2) {
			action2 = Input.GetButton("Fire2");
			action2Down = Input.GetButtonDown("Fire2");
			action2Up = Input.GetButtonUp("Fire2");
		}
		else {
			action2 = action2Down = action2Up = false;
		}
		if(flags.enableAction3) {
			action3 = Input.GetButton("Fire3");
			action3Down = Input.GetButtonDown("Fire3");
			action3Up = Input.GetButtonUp("Fire3");
		}
		else {
			action3 = action3Down = action3Up = false;
		}
		if(flags.enableMenu) {
			menu = Input.GetButton("Start");
			menuDown = Input.GetButtonDown("Start");
			menuUp = Input.GetButtonUp("Start");
		}
		else {
			menu = menuDown = menuUp = false;
		}
	}
	public float GetHorizontal() {
		return horizontal;
	}
	public float GetHorizontalRaw() {
		return horizontalRaw;
	}
	public float GetVertical() {
		return vertical;
	}
	public float GetVerticalRaw() {
		return verticalRaw;
	}
	public float GetHorizontal2() {
		return horizontal2;
	}
	public float GetVertical2() {
		return vertical2;
	}
	public bool GetJumpButton() {
		return jump;
	}
	public bool GetJumpButtonDown() {
		return jumpDown;
	}
	public bool GetJumpButtonUp() {
		return jumpUp;
	}
	public bool GetAction1Button() {
		return action1;
	}
	public bool GetAction1ButtonDown() {
		return action1Down;
	}
	public bool GetAction1ButtonUp() {
		return action1Up;
	}
	public bool GetAction2Button() {
		return action2;
	}
	public bool GetAction2ButtonDown() {
		return action2Down;
	}
	public bool GetAction2ButtonUp() {
		return action2Up;
	}
	public bool GetAction3Button() {
		return action3;
	}
	public bool GetAction3ButtonDown() {
		return action3Down;
	}
	public bool GetAction3ButtonUp() {
		return action3Up;
	}
	public bool GetMenuButton() {
		return menu;
	}
	public bool GetMenuUp() {
		return menuUp;
	}
	public bool GetMenuDown() {
		return menuDown;
	}
}
