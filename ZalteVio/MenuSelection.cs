using UnityEngine;

/// <summary>
/// Holds inspector references only and has no behaviour of its own.
/// </summary>
public class MenuSelection : MonoBehaviour
{
    public GameObject[] MenuButtons;
    
    public Camera MainCamera;
}
