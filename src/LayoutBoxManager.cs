/*
 * Shows one GameObject from the LayoutBox list at a time: ActivateLayoutBox switches on the one at
 * the given index and switches off all others, and ignores indices outside the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class LayoutBoxManager : MonoBehaviour {

    [SerializeField]
    public List<GameObject> LayoutBox;

    // Use this for initialization
    void Start () {
		
	}
	
    public void ActivateLayoutBox(int index)
    {
        if(index>-1 && index<LayoutBox.Count)
        {
            for (int i = 0; i < LayoutBox.Count; i++)
            {
                if(index==i)
                {
                    LayoutBox[i].SetActive(true);
                }
                else
                {
                    LayoutBox[i].SetActive(false);
                }
            }
        }
    }
}
