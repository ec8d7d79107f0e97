using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// The signed-in user's side of the simulator: the server authorization and the feature access
/// list kept in PlayerPrefs.
/// </summary>
public class MANAGER_UserManagement : MonoBehaviour
{
	#region Params
	[SerializeField]
	public string superAuthorization = "";
	#endregion

	#region Properties
	public static MANAGER_UserManagement Instance;
	private const string s_featureAccessKey = "featureAccessLevel";
	#endregion

	#region Methods
	private void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Stores the list as a JSON array of { FeatureName, AccessLevel }, named as the enums name them.
	/// </summary>
	public void SetFeatureAccesslevel(List<FeatureAccessLevel.FeatureAccess> features)
	{
		List<Dictionary<string, string>> entries = new List<Dictionary<string, string>>();
		foreach (FeatureAccessLevel.FeatureAccess feature in features)
		{
			entries.Add(new Dictionary<string, string>
			{
				{ "FeatureName", feature.ID.ToString() },
				{ "AccessLevel", feature.accesslevel.ToString() },
			});
		}
		PlayerPrefs.SetString(s_featureAccessKey, JsonSerializer.Serialize(entries));
	}

	/// <summary>
	/// The stored list, or null when none is stored.
	/// </summary>
	public JSONNode GetFeatureAccesslevel()
	{
		if (!PlayerPrefs.HasKey(s_featureAccessKey))
			return null;
		return JSONNode.Parse(PlayerPrefs.GetString(s_featureAccessKey));
	}
	#endregion
}
