using UnityEngine;

/// <summary>
/// Marks the slider object of the quick-adjust controls.
/// </summary>
public class SliderInterface : MonoBehaviour
{
}
