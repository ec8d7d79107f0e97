/*
 * While the run mode is Running, makes a button non-interactable once both an active control and a
 * hot control are set, and interactable again only after both are cleared.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class InactiveButtonWhenHotControl : MonoBehaviour
{
    public Button buttonToDeactivate;

    void Update()
    {
        if(buttonToDeactivate!= null)
        {
            if (VentilatorLogic.Instance.RunModeActive == RunMode.Running)
            {
                if (buttonToDeactivate.interactable)
                {
                    if(GlobalVariables.activeControl!= null && GlobalVariables.hotParamControl != null)
                    {
                        buttonToDeactivate.interactable = false;
                    }
                }
                else if (!buttonToDeactivate.interactable)
                {
                    // Both must be null here, so with only one of them set the button stays
                    // disabled.
                    if(GlobalVariables.activeControl == null && GlobalVariables.hotParamControl == null)
                    {
                        buttonToDeactivate.interactable = true;
                    }
                }
            }//runmodeActive
        }//btn null
    }
}
