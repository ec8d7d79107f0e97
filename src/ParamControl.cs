using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A setting's control. A click on its button selects it as the active and hot control; a second
/// click, or a confirm that sets it as the clicked control, ends the editing.
/// </summary>
public class ParamControl : MonoBehaviour
{
	#region Params
	public string unity_ID = "";
	public bool bIsVirtual;
	public ButtonRefHolder myBRef;
	#endregion

	#region Properties
	private ActiveStateSpriteSwap activeStateSpriteSwap;
	#endregion

	#region Methods
	private void Awake()
	{
		if (myBRef == null)
			myBRef = GetComponent<ButtonRefHolder>();
		activeStateSpriteSwap = GetComponent<ActiveStateSpriteSwap>();

		Button button = GetComponent<Button>();
		if (button != null)
			button.onClick.AddListener(OnClick);
	}

	private void Update()
	{
		if (GlobalVariables.clickedParamControl == this)
			Confirm();
	}

	private void OnClick()
	{
		if (GlobalVariables.activeControl == this)
			Confirm();
		else
			Select();
	}

	/// <summary>
	/// Makes this the active and hot control, with the active look; a control selected before it
	/// loses its look.
	/// </summary>
	public void Select()
	{
		if (GlobalVariables.activeControl != null && GlobalVariables.activeControl != this)
			GlobalVariables.activeControl.SetActiveLook(false);
		GlobalVariables.activeControl = this;
		GlobalVariables.hotParamControl = this;
		SetActiveLook(true);
	}

	/// <summary>
	/// Ends the editing: no active, hot or clicked control, nothing dirty, the look off, and
	/// EndedEditingHotControl raised.
	/// </summary>
	public void Confirm()
	{
		GlobalVariables.activeControl = null;
		GlobalVariables.hotParamControl = null;
		GlobalVariables.clickedParamControl = null;
		GlobalVariables.HotParamIsDirty = false;
		SetActiveLook(false);
		EventSystemExtension.EndedEditingHotControl.Invoke();
	}

	private void SetActiveLook(bool on)
	{
		if (activeStateSpriteSwap != null)
			activeStateSpriteSwap.ActiveStateSet(on);
	}
	#endregion
}
