// Stand-in for the Standard Assets image effect DepthOfFieldScatter: a plain component, renders nothing.
using UnityEngine;

// MasterManager toggles it with F2 through enabled; the camera controller sets aperture for its blur.
public class DepthOfFieldScatter : MonoBehaviour
{
	public float aperture;
}
