// Stand-in for the Standard Assets image effect Bloom: a plain component, renders nothing.
using UnityEngine;

// MasterManager toggles it with F2 through enabled; nothing else is used.
public class Bloom : MonoBehaviour
{
}
