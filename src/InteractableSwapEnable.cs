using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Activate or Disables objects on something is interactable. This is used in Tutorial B&A
/// </summary>
[RequireComponent(typeof(Button))]
public class InteractableSwapEnable : MonoBehaviour
{
    private Button _myButton;
    public GameObject[] myGameObjectsToActivate;

    void Start()
    {
        _myButton = gameObject.GetComponent<Button>();

        // With an empty list, Update would fail on index 0, so the component disables and removes
        // itself; Destroy alone waits for the end of the frame, after this frame's Update.
        if (myGameObjectsToActivate.Length == 0)
        {
            enabled = false;
            Destroy(this);
            Debug.LogError("The interaction activate swap has no objects to activate{0}", gameObject);
        }
    }

    void Update()
    {
        // Only the first object is checked; all the others are assumed to share its active state.
        if (!myGameObjectsToActivate[0].activeSelf && !_myButton.interactable)
        {
            foreach (GameObject go in myGameObjectsToActivate)
            {
                go.SetActive(true);
            }
        }
        else if (myGameObjectsToActivate[0].activeSelf && _myButton.interactable)
        {
            foreach (GameObject go in myGameObjectsToActivate)
            {
                go.SetActive(false);
            }
        }
    }
}
