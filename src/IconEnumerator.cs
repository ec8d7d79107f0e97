/*
 * Shows one sprite from a list on an Image, picked by an integer index such as an enum value cast
 * to int. If no Image is assigned, it uses the one on its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
public class IconEnumerator : MonoBehaviour
{
    public Image myImage;
    public Sprite[] mySprites;
    // Use this for initialization
    void Start()
    {
        if (myImage == null)
            myImage = gameObject.GetComponent<Image>();
    }

    public void ConvertEnumToValue(int valFromEnum)
    {
        if (myImage != null)
        {
            if(mySprites.Length > 0)
                myImage.sprite = mySprites[valFromEnum];
        }
    }
}
