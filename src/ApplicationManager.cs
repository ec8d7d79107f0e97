using UnityEngine;

/// <summary>
/// Application-wide facts, such as which product family this build is.
/// </summary>
public class ApplicationManager : MonoBehaviour
{
	#region Properties
	public static ApplicationManager Instance;

	/// <summary>
	/// True for the C6 product family, read from the product name as FeatureAccessLevel does.
	/// </summary>
	public bool isC6;
	#endregion

	#region Methods
	private void Awake()
	{
		Instance = this;
		isC6 = Application.productName.Contains("C6");
	}
	#endregion
}
