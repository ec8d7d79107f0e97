using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Sends a message with the value of a buttons interactive status to any components on its GameObject implementing
/// that message.
/// </summary>
public class InteractableMessageSender : MonoBehaviour
{
    //This bool is used to see if the button's state has changed. we don't want to send a message on every cycle, because an event with no change is spammy
    private bool lastCaughtChange = true;
    private Button myButton;
    public string MessageWithInteracableParam;

    // Use this for initialization
    void Start()
    {
        myButton = gameObject.GetComponent<Button>();
    }

    // Called every update
    void Update()
    {
        if (myButton != null)
        {
            if (lastCaughtChange != myButton.interactable)
            {
                lastCaughtChange = myButton.interactable;
                // The receiver must take one bool argument; SendMessage reaches every component on
                // this GameObject only.
                gameObject.SendMessage(MessageWithInteracableParam, myButton.interactable);
            }
        }

    }
}
