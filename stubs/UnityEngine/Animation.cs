// Engine stand-in: sound and animation as plain data. Audio sources keep their settings and
// play state; Animation and Animator keep parameters, the current state and cross-fades. There are
// no clips and no animation events: a host or test sends an event as a message.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

	public class AudioClip : Object
	{
		public float length = 1f;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public float time;
		public bool isPlaying { get; private set; }

		/// <summary>
		/// isPlaying stays true until Stop and time never advances, unlike Unity, where a clip that
		/// does not loop stops playing at its end.
		/// </summary>
		public void Play() { isPlaying = true; time = 0f; }
		public void Stop() { isPlaying = false; }
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}

	public class AnimationClip : Object
	{
		public float length = 1f;
		public WrapMode wrapMode;
	}

	public class AnimationState
	{
		public string name;
		public float speed = 1f;
		public float length = 1f;
		public float time;
		public float weight;
		public bool enabled;
		public WrapMode wrapMode;
	}

	public class Animation : Behaviour
	{
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		string playing;

		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;

		/// <summary>
		/// A name with no state gets a new one here, unlike Unity, which returns null for a name
		/// without a clip.
		/// </summary>
		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				if (!states.TryGetValue(name, out s))
				{
					s = new AnimationState { name = name };
					states[name] = s;
				}
				return s;
			}
		}

		public bool isPlaying
		{
			get { return playing != null; }
		}

		public bool Play()
		{
			return Play(clip != null ? clip.name : string.Empty);
		}

		public bool Play(string animation)
		{
			if (playing != null)
			{
				this[playing].enabled = false;
			}
			playing = animation;
			AnimationState s = this[animation];
			s.enabled = true;
			s.time = 0f;
			s.weight = 1f;
			return true;
		}

		public void CrossFade(string animation) { CrossFade(animation, 0.3f); }
		/// <summary>
		/// fadeLength is ignored and the animation switches at once, where Unity fades over
		/// fadeLength seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void Blend(string animation) { this[animation].weight = 1f; }
		public void Blend(string animation, float targetWeight) { this[animation].weight = targetWeight; }
		public bool IsPlaying(string name) { return playing == name; }
		public void Stop() { playing = null; }
		public void Stop(string name) { if (playing == name) playing = null; }
		public void Rewind() { foreach (AnimationState s in states.Values) s.time = 0f; }
		public void Rewind(string name) { this[name].time = 0f; }
	}

	public struct AnimatorStateInfo
	{
		internal string name;

		public float normalizedTime;
		public float length;

		public bool IsName(string stateName)
		{
			return name == stateName;
		}

		public int nameHash
		{
			get { return name == null ? 0 : name.GetHashCode(); }
		}
	}

	public class Avatar : Object
	{
	}

	public class Animator : Behaviour
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		Dictionary<int, float> layerWeights = new Dictionary<int, float>();
		Dictionary<AvatarIKGoal, Vector3> ikPositions = new Dictionary<AvatarIKGoal, Vector3>();
		Dictionary<AvatarIKGoal, float> ikWeights = new Dictionary<AvatarIKGoal, float>();
		int ikFrame = -1;
		string current;
		string next;

		public float speed = 1f;
		public bool applyRootMotion;
		public bool stabilizeFeet;
		public Avatar avatar;
		public bool feetPivotActive;
		public float gravityWeight;
		public Vector3 pivotPosition;
		public float pivotWeight;
		public float leftFeetBottomHeight;
		public float rightFeetBottomHeight;

		T Get<T>(string name)
		{
			object v;
			return parameters.TryGetValue(name, out v) && v is T ? (T)v : default(T);
		}

		public bool GetBool(string name) { return Get<bool>(name); }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public int GetInteger(string name) { return Get<int>(name); }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public float GetFloat(string name) { return Get<float>(name); }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public void SetLayerWeight(int layer, float weight) { layerWeights[layer] = weight; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
		{
			return new AnimatorStateInfo { name = current, length = 1f };
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layer)
		{
			return new AnimatorStateInfo { name = next, length = 1f };
		}

		public void CrossFade(string stateName, float transitionDuration)
		{
			CrossFade(stateName, transitionDuration, -1, 0f);
		}

		public void CrossFade(string stateName, float transitionDuration, int layer)
		{
			CrossFade(stateName, transitionDuration, layer, 0f);
		}

		/// <summary>
		/// The duration, layer and normalizedTime are ignored and the switch is immediate, so
		/// GetNextAnimatorStateInfo never names a target, unlike Unity during a transition.
		/// </summary>
		public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime)
		{
			current = stateName;
			next = null;
		}

		public void Play(string stateName)
		{
			current = stateName;
			next = null;
		}

		// A goal reads as set during this frame; before that, as the animated pose, which with no
		// clips stays at the animator.
		public Vector3 GetIKPosition(AvatarIKGoal goal)
		{
			Vector3 p;
			return ikFrame == Time.frameCount && ikPositions.TryGetValue(goal, out p) ? p : transform.position;
		}

		public void SetIKPosition(AvatarIKGoal goal, Vector3 position)
		{
			if (ikFrame != Time.frameCount)
			{
				ikPositions.Clear();
				ikFrame = Time.frameCount;
			}
			ikPositions[goal] = position;
		}

		public void SetIKPositionWeight(AvatarIKGoal goal, float weight) { ikWeights[goal] = weight; }
	}
}
