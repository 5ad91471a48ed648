/*
 * Pushes both foot IK goals half a unit below where the Animator places them, with full position
 * weight. This is done both in the IK callback and again after animation each frame. Start turns
 * off foot stabilization and logs several Animator settings.
 */
using UnityEngine;

public class IKCorrect : MonoBehaviour {
	Animator anim;
	
	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator>();
		anim.stabilizeFeet = false;
		
		
		Debug.Log(anim.avatar);
		Debug.Log(anim.feetPivotActive);
		Debug.Log(anim.gravityWeight);
		Debug.Log(anim.pivotPosition);
		Debug.Log(anim.pivotWeight);
		Debug.Log(anim.leftFeetBottomHeight);
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Unity calls this during the IK pass for layers that have IK Pass enabled. Reading the
	/// current goal first and adding a downward offset keeps the foot's horizontal placement from
	/// the animation and only lowers it.
	/// </summary>
	void OnAnimatorIK(int layer) {
		Vector3 leftPos = anim.GetIKPosition(AvatarIKGoal.LeftFoot);
		Vector3 rightPos = anim.GetIKPosition(AvatarIKGoal.RightFoot);
	
		
		Vector3 normal = Vector3.up;
		
		anim.SetIKPosition(AvatarIKGoal.LeftFoot, leftPos + normal*-0.5f);
		anim.SetIKPosition(AvatarIKGoal.RightFoot, rightPos + normal*-0.5f);
		anim.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 1);
		anim.SetIKPositionWeight(AvatarIKGoal.RightFoot, 1);
	}
	

	void LateUpdate() {
		Vector3 leftPos = anim.GetIKPosition(AvatarIKGoal.LeftFoot);
		Vector3 rightPos = anim.GetIKPosition(AvatarIKGoal.RightFoot);
		
		
		Vector3 normal = Vector3.up;
		
		anim.SetIKPosition(AvatarIKGoal.LeftFoot, leftPos + normal*-0.5f);
		anim.SetIKPosition(AvatarIKGoal.RightFoot, rightPos + normal*-0.5f);
		
		
		anim.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 1);
		anim.SetIKPositionWeight(AvatarIKGoal.RightFoot, 1);
	}
}
