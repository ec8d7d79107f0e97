using System.IO;
using System;
using System.Text;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class ExpiryMenu : MonoBehaviour
{
	[SerializeField]
	GameObject go_expiryMenu = null;

	[SerializeField]
	Text txt_message1 = null;
	[SerializeField]
	Text txt_date = null;
	[SerializeField]
	Text txt_msgdate = null;
	[SerializeField]
	Text txt_message2 = null;
	[SerializeField]
	Text txt_btnMsg = null;

	[SerializeField]
	Button btn_continue = null;
	

	public static Action onDateChecked;
	
	public int key = 129;


	
	[Serializable]
	public class ExpiryDate
	{
		public string date = "";


		public ExpiryDate() { }
		public ExpiryDate(string date) { this.date = date; }
	}


	/// <summary>
	/// Read the stored expiry date and show it
	/// </summary>
	public void Start()
	{
		string filePath = Path.Combine(Application.streamingAssetsPath, "expiry.json");


		//Check if te file exists
		if (File.Exists(filePath))
		{
			// Read the json from the file into a string
			string dataAsJson = File.ReadAllText(filePath, Encoding.UTF8);
			// Decrypt the json and let JsonUtility create an ExpiryDate object from it
			ExpiryDate encryptedData = JsonUtility.FromJson<ExpiryDate>(EncryptDecrypt(dataAsJson));

			string loadedData = encryptedData.date;
			txt_date.text = loadedData;
		}
	}

	/// <summary>
	/// Function WriteDate
	/// </summary>
	public void WriteDate()
	{
		DateTime newDate = new DateTime(2018, 5, 21); //Set Date format
		CultureInfo cultureInfo = CultureInfo.CurrentCulture; //GET REGION INFO

		ExpiryDate epDate = new ExpiryDate(newDate.ToString("yyyy/MM/dd", cultureInfo)); //Set Date

		string filePath = Path.Combine(Application.streamingAssetsPath, "expiry.json");

		//Check if te file exists
		if (File.Exists(filePath))
		{
			string json = JsonUtility.ToJson(epDate);
			File.WriteAllText(filePath, EncryptDecrypt(json), Encoding.UTF8);
		}
	}

	/// <summary>
	/// Function CheckDate
	/// </summary>
	public void CheckDate()
	{
		// Does nothing when there are no subscribers.
		if (onDateChecked != null)
			onDateChecked();
	}


	//Compare Date with today and return number of days passed
	public int CompareDates(string dateToCompare)
	{
		CultureInfo cultureInfo = CultureInfo.CurrentCulture; //GET REGION INFO

		// Parsing uses the current culture, so a "yyyy/MM/dd" string may fail or be read
		// differently on machines with other date orders.
		DateTime newDate = DateTime.Parse(dateToCompare, cultureInfo);
		// Days is whole days, truncated toward zero; a date in the future gives a negative count.
		int i_daysPassed = (DateTime.Now - newDate).Days;
		return i_daysPassed;
	}



	//Compare Date with today and return true or false
	public bool HasExpired(string dateToCompare)
	{
		CultureInfo cultureInfo = CultureInfo.CurrentCulture; //GET REGION INFO
		DateTime newDate = DateTime.Parse(dateToCompare, cultureInfo), currDate = DateTime.Now;


		// Expired on and after the stored moment, so a date with no time counts as expired from
		// midnight of that day.
		if (DateTime.Compare(newDate, currDate) <= 0) //if newDate <= currDate
			return true;
		else
			return false;
	}


	/// <summary>
	/// XORs every char with key, so the same call both encodes and decodes; a key change makes
	/// files written with the old key unreadable.
	/// </summary>
	public string EncryptDecrypt(string textToEncrypt)
	{
		StringBuilder inSb = new StringBuilder(textToEncrypt);
		StringBuilder outSb = new StringBuilder(textToEncrypt.Length);
		char c;
		for (int i = 0; i < textToEncrypt.Length; i++)
		{
			c = inSb[i];
			c = (char)(c ^ key);
			outSb.Append(c);
		}
		return outSb.ToString();
	}
}
