/*
 * Stores car configuration rows in a Unity asset. CarsConfData is one row, whose private fields
 * are filled both by Unity serialization and by Newtonsoft.Json under the listed JSON names.
 * CarsConf keeps the rows in order and exposes them read-only.
 */
using ExcelForUnity;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Girl
{
	[System.Serializable]
	public class CarsConfData
	{
		[SerializeField]
		[JsonProperty("Id")]
		private int id;
		[SerializeField]
		[JsonProperty("Name")]
		private string name;
		[SerializeField]
		[JsonProperty("IconCheck")]
		private string iconCheck;
		[SerializeField]
		[JsonProperty("IconUnCheck")]
		private string iconUnCheck;
		[SerializeField]
		[JsonProperty("Level")]
		private int level;
		[SerializeField]
		[JsonProperty("Reward")]
		private int reward;
		[SerializeField]
		[JsonProperty("Description")]
		private string description;

		/// <summary>
		/// The getters are JsonIgnore, so each value is written to JSON once, under the name on its
		/// field.
		/// </summary>
		[JsonIgnore]
		public int Id => id;
		[JsonIgnore]
		public string Name => name;
		[JsonIgnore]
		public string IconCheck => iconCheck;
		[JsonIgnore]
		public string IconUnCheck => iconUnCheck;
		[JsonIgnore]
		public int Level => level;
		[JsonIgnore]
		public int Reward => reward;
		[JsonIgnore]
		public string Description => description;

		/// <summary>
		/// A shallow copy makes rows independent, since every field is an int or a string.
		/// </summary>
		public CarsConfData Clone()
		{
			return (CarsConfData)MemberwiseClone();
		}
	}


	[System.Serializable]
	public class CarsConf : ScriptableObject, IEnumerable<CarsConfData>
	{
		/// <summary>
		/// Hidden from the Inspector, yet still serialized and readable through SheetName and
		/// WorksheetName.
		/// </summary>
		[HideInInspector]
		[SerializeField]
		private string sheetName;
		[HideInInspector]
		[SerializeField]
		private string worksheetName;

		[SerializeField]
		List<CarsConfData> list = new List<CarsConfData>();
		public IReadOnlyList<CarsConfData> List => list;

		public string SheetName => sheetName;
		public string WorksheetName => worksheetName;

		IEnumerator<CarsConfData> IEnumerable<CarsConfData>.GetEnumerator()
		{
			foreach (var i in list)
			{
				yield return i;
			}
		}
		/// <summary>
		/// foreach over a CarsConf binds to this public method, so it yields object items; iterate
		/// List or cast to IEnumerable&lt;CarsConfData&gt; for typed rows.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			foreach (var i in list)
			{
				yield return i;
			}
		}
	}
}
