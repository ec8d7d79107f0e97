/*
 * Loads the per-feature access levels and answers which user access level a feature needs. Start
 * runs RefreshFeatureAccess, which fetches a descriptor file, reads an identifier from it through
 * GetUUIDFromFileAt, downloads the JSON that identifier points to, and reports success and text
 * through a callback. On success the callback rebuilds list_features from each entry's FeatureName
 * and AccessLevel and stores it in MANAGER_UserManagement. On failure it rebuilds the list from
 * the settings the manager already holds, or stores the inspector list if there are none. The
 * headers dictionary is filled by RefreshFeatureAccess before GetUUIDFromFileAt reuses it.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using SimpleJSON;

public class FeatureAccessLevel : MonoBehaviour
{
	//PROPERTIES
	[SerializeField]
	private List<FeatureAccess> list_features = new List<FeatureAccess>();

	[SerializeField]
	private float f_timeOutOnCheck = 12;
	

	Dictionary<string/*Key*/, string/*Value*/> headers = new Dictionary<string, string>();


	[System.Serializable]
	public class FeatureAccess
	{
		/// <summary>
		/// When set, GetAccessLevel reports NONE for this entry; entries built from downloaded or
		/// stored JSON always leave it false.
		/// </summary>
		public bool debug = false;
		public string featureID = "";
		public FeatureID ID = FeatureID.NONE;

		public Object_User.UserAccessLevel accesslevel = Object_User.UserAccessLevel.NONE;
	}

	public enum FeatureID
	{
		PVTool = 0,
		Hold_insp = 1,
		Hold_exp = 2,
		IASV = 3,
		NONE = 4
	}


	//METHODS
	public Object_User.UserAccessLevel GetAccessLevel(FeatureID id)
	{
		Object_User.UserAccessLevel accessLevel = Object_User.UserAccessLevel.NONE;
		// Find returns the first entry with a matching ID, so a feature listed twice uses its
		// first entry; a feature not listed gives NONE.
		FeatureAccess fAccess = list_features.Find(entry => entry.ID.Equals(id));

		if (fAccess != null)
		{
			if(!fAccess.debug)
			accessLevel = fAccess.accesslevel;
			else
				accessLevel = Object_User.UserAccessLevel.NONE;
		}
		
		return accessLevel;
	}

	void Start()
	{
		StartCoroutine(RefreshFeatureAccess((KeyValuePair<bool, string> value) =>
		{
			string str_value = value.Value;
			if (value.Key)
			{
				JSONNode node = JSONNode.Parse(str_value);

				List<FeatureAccess> temp_list = new List<FeatureAccess>();
				for (int i = 0; i < node.Count; i++)
				{
					temp_list.Add(new FeatureAccess());
					temp_list[i].featureID = node[i]["FeatureName"];
					temp_list[i].ID = GetFeatureIDFromString(temp_list[i].featureID);
					temp_list[i].accesslevel = GetAccessLevelFromString(node[i]["AccessLevel"]);
				}


				// The whole list is replaced, so a feature missing from the downloaded file falls
				// back to NONE in GetAccessLevel.
				list_features = new List<FeatureAccess>(temp_list);

				if (MANAGER_UserManagement.Instance)
					MANAGER_UserManagement.Instance.SetFeatureAccesslevel(list_features);

			}
			else
			{
				if(MANAGER_UserManagement.Instance)
				{
					JSONNode userSetting = MANAGER_UserManagement.Instance.GetFeatureAccesslevel();

					// With no stored settings, the inspector list is stored as the manager's
					// setting and kept as it is.
					if(userSetting == null)
					{
						MANAGER_UserManagement.Instance.SetFeatureAccesslevel(list_features);
						return;
					}

					List<FeatureAccess> temp_list = new List<FeatureAccess>();
					for (int i = 0; i < userSetting.Count; i++)
					{
						temp_list.Add(new FeatureAccess());
						temp_list[i].featureID = userSetting[i]["FeatureName"];
						temp_list[i].ID = GetFeatureIDFromString(temp_list[i].featureID);
						temp_list[i].accesslevel = GetAccessLevelFromString(userSetting[i]["AccessLevel"]);
					}


					list_features = new List<FeatureAccess>(temp_list);
				}
			}
		}));
	}

	private IEnumerator RefreshFeatureAccess(Action<KeyValuePair<bool, string>> value)
	{
		if (MANAGER_UserManagement.Instance) // if Manager is accessible
		{
			headers.Clear();
			headers.Add("AUTHORIZATION", MANAGER_UserManagement.Instance.superAuthorization);

			// The path segment is chosen from the product name, and any name without that marker
			// takes the other family.
			string prodFamily = Application.productName.Contains("C6") ? "C6" : "C3";
			string link = "https://www.ventsim.example/.rest/nodes/v1/dam/Static/sim/" + prodFamily + "/featureAccessLevel.json";
			string uuid = "";

			WWW request = new WWW(link, null, headers);


			float timer = 0;
			// The timer grows by 0.1 for each 0.1 s real-time wait, so the default 12 allows about
			// 120 waits before the request counts as timed out.
			while (!request.isDone && timer <= f_timeOutOnCheck)
			{
				timer += 0.1f;
				yield return new WaitForSecondsRealtime(0.1f);
			}
			yield return null;

			// A timeout counts as a failed request, so the stored settings get applied.
			if (timer > f_timeOutOnCheck)
			{
				value.Invoke(new KeyValuePair<bool, string>(false, ""));
				Debug.LogWarning("Fetching featureAccessLevel: TIME OUT");
			}
			else
			{
				if (request.bytesDownloaded > 0)
				{
					if (string.IsNullOrEmpty(request.error))
					{
						// Requests the same link again and waits for GetUUIDFromFileAt to finish;
						// uuid stays empty if no identifier comes back.
						yield return StartCoroutine(GetUUIDFromFileAt((uuidValue) =>
						{
							if (!string.IsNullOrEmpty(uuidValue)) { uuid = uuidValue; }
						}, link));
					}
					else
					{
						value.Invoke(new KeyValuePair<bool, string>(false, ""));
						Debug.LogWarning("ERROR while getting Feature Access Level file!");
						yield break;
					}
				}
				else
				{
					value.Invoke(new KeyValuePair<bool, string>(false, ""));
					Debug.LogWarning(("Feature Access Level file could not be found!"));
					yield break;
				}
				


				// Without an identifier there is no file to fetch, so the request counts as failed.
				if (string.IsNullOrEmpty(uuid))
				{
					value.Invoke(new KeyValuePair<bool, string>(false, ""));
					yield break;
				}
				// The identifier is appended to a fixed path to form the address of the actual
				// access-level JSON.
				string JSON_url = "https://www.ventsim.example/dam/jcr:" + uuid;
				WWW actualRequest = new WWW(JSON_url);

				while (!actualRequest.isDone)
				{
					yield return null;
				}

				if (actualRequest.bytesDownloaded > 0)
				{
					var node = JSON.Parse(actualRequest.text);
					// The parsed node is serialized back to a string, and Start parses it again.
					value.Invoke(new KeyValuePair<bool, string>(true, node.ToString()));
				}
				else
				{
					Debug.LogError("Feature Access Level file not found on server!");
					value.Invoke(new KeyValuePair<bool, string>(false, ""));
				}
			}

			yield return null;
		}
		else
		{
			value.Invoke(new KeyValuePair<bool, string>(false, ""));
		}
	}

	public IEnumerator GetUUIDFromFileAt(Action<string> returnUUID, string url)
	{
		WWW request = new WWW(url, null, headers);

		while (!request.isDone)
		{
			yield return null;
		}

		// Every '@' is removed before parsing, so a key written as '@identifier' is read as
		// 'identifier' below.
		string inputString = request.text.Replace("@", ""); //remove the @ from the string!

		if (string.IsNullOrEmpty(inputString))
		{
			Debug.LogError("UUID NOT FOUND");
			// An empty string reaches the caller, which RefreshFeatureAccess treats as a failed
			// fetch.
			returnUUID("");
		}
		else
		{
			var node = JSON.Parse(inputString);
			string UUID = node["identifier"];
			returnUUID(UUID);
		}
		yield return null;
	}




	public Object_User.UserAccessLevel GetAccessLevelFromString(string input)
	{
		Object_User.UserAccessLevel returnValue = Object_User.UserAccessLevel.NONE;

		// Matching is case-insensitive; 'Regular' and 'Basic' both map to Basic, and any other
		// text gives NONE.
		switch (input.ToUpper())
		{
			case "BASIC":
			case "REGULAR":
				returnValue = Object_User.UserAccessLevel.Basic;
				break;
			case "ADVANCED":
				returnValue = Object_User.UserAccessLevel.Advanced;
				break;
			case "EXPERT":
				returnValue = Object_User.UserAccessLevel.Expert;
				break;
			default:
				break;
		}

		return returnValue;
	}


	public FeatureID GetFeatureIDFromString(string input)
	{
		FeatureID returnValue = FeatureID.NONE;

		// Each feature accepts four spellings: joined, hyphen, underscore or space. For example
		// 'Hold-Exp' becomes 'HOLD-EXP' and maps to Hold_exp; unrecognised names give NONE.
		switch (input.ToUpper())
		{
			case "PVTOOL":
			case "PV-TOOL":
			case "PV_TOOL":
			case "PV TOOL":
				returnValue = FeatureID.PVTool;
				break;
			case "HOLDINSP":
			case "HOLD-INSP":
			case "HOLD_INSP":
			case "HOLD INSP":
				returnValue = FeatureID.Hold_insp;
				break;
			case "HOLDEXP":
			case "HOLD-EXP":
			case "HOLD_EXP":
			case "HOLD EXP":
				returnValue = FeatureID.Hold_exp;
				break;
			case "IASV":
			case "I-ASV":
			case "I_ASV":
			case "I ASV":
				returnValue = FeatureID.IASV;
				break;
			default:
				break;
		}

		return returnValue;
	}
}
