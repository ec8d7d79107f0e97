/*
 * Sets this scrollbar from the trends dropdown selection when the parent is a clone, and applies
 * the same value again after a short delay.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventSensitiveScrollRect : MonoBehaviour
{
    private Dropdown dd_trends;
    private Scrollbar scrl_trends;
    private bool b_isCorrectObject;
    [SerializeField] private float targetValue;

    private void OnEnable()
    {
        if (this.gameObject.transform.parent.name.EndsWith("(Clone)"))
        {
            scrl_trends = this.GetComponent<Scrollbar>();


            dd_trends = GameObject.Find("TrendsDropdown").GetComponent<Dropdown>();

            // Maps the selection index onto the scrollbar. With 4 options, index 0 gives 1 and
            // index 2 gives 0.
            float targetScrollValue = 1 - ((float)dd_trends.value / (dd_trends.options.Count - 2));
            Debug.Log(targetScrollValue);
            scrl_trends.value = targetScrollValue;
            targetValue = targetScrollValue;
            // DelayedSet reapplies targetValue 0.05 seconds later.
            Invoke("DelayedSet", 0.05f);
        }
    }
    private void DelayedSet()
    {
        scrl_trends.value = targetValue;
    }
}
