/*
 * Snapshots, saves, restores and silences the current user's sound scheme entries in the Windows
 * registry. GetSystemSound reads every event subkey under the default app scheme into a two-column
 * DataSet table holding the event name and the sound file path. SaveSystemSound and
 * LoadSystemSound round-trip that DataSet through XML. SetSystemSound writes the table back to the
 * registry, while MuteSystemSound blanks each listed entry. Set and Mute read Tables[0], so a
 * table must be built or loaded before either is called.
 */
using System;
using Microsoft.Win32;
using System.Data;


namespace RegistrySounds
{
	public class RegistryWrapper
	{
		private DataSet sounds;
		private string hivePrefix = "AppEvents\\Schemes\\Apps\\.Default\\";
		private string hiveSuffix = "\\.current";

		public RegistryWrapper()
		{
			sounds = new DataSet();
		}

		/// <summary>
		/// For a soundType X this gives the AppEvents\Schemes\Apps\.Default\X\.current key, whose
		/// default value holds the sound file path.
		/// </summary>
		private string getRegKeyPath(string soundType)
		{
			return hivePrefix + soundType + hiveSuffix;
		}

		public void GetSystemSound()
		{
			string[] keyList;
			using (RegistryKey events = Registry.CurrentUser.OpenSubKey(hivePrefix))
				keyList = events.GetSubKeyNames();

			// Clearing first keeps a repeated call from adding a second table, which Set and Mute
			// would ignore because they only read Tables[0].
			sounds.Tables.Clear();

			DataTable newTable = new DataTable("soundtable");
			newTable.Columns.Add(new DataColumn("soundregpath"));
			newTable.Columns.Add(new DataColumn("soundfilepath"));

			sounds.Tables.Add(newTable);

			// An event key without a .current subkey makes OpenSubKey return null, and the
			// resulting exception is swallowed, so that event gets no row.
			foreach (string soundType in keyList)
			{
				try
				{
					using (RegistryKey current = Registry.CurrentUser.OpenSubKey(getRegKeyPath(soundType)))
						newTable.Rows.Add(new object[2] { soundType, (string)current.GetValue("") });
				}
				catch
				{
				}
			}
		}

		public void SaveSystemSound(string savePath)
		{
			sounds.WriteXml(savePath);
		}

		public void LoadSystemSound(string savePath)
		{
			sounds.ReadXml(savePath);
		}

		public void SetSystemSound()
		{
			int rowCount = sounds.Tables[0].Rows.Count;
			for (int i = 0; i < rowCount; i++)
			{
				try
				{
					DataRow currentRow = sounds.Tables[0].Rows[i];
					string currentRegPath = currentRow[0].ToString();
					string currentFilePath = currentRow[1].ToString();

					using (RegistryKey keyToMod = Registry.CurrentUser.OpenSubKey(getRegKeyPath(currentRegPath), true))
						keyToMod.SetValue("", currentFilePath, RegistryValueKind.String);
				}
				catch
				{
				}
			}
		}

		public void MuteSystemSound()
		{
			int rowCount = sounds.Tables[0].Rows.Count;
			for (int i = 0; i < rowCount; i++)
			{
				try
				{
					DataRow currentRow = sounds.Tables[0].Rows[i];
					string currentRegPath = currentRow[0].ToString();
					string currentFilePath = currentRow[1].ToString();

					// Writes an empty default value so the event plays no file, and leaves the
					// table untouched so SetSystemSound can later put the saved paths back.
					using (RegistryKey keyToMod = Registry.CurrentUser.OpenSubKey(getRegKeyPath(currentRegPath), true))
						keyToMod.SetValue("", "", RegistryValueKind.String);
				}
				catch
				{
				}
			}
		}

		public void RestoreSystemSound(string savePath)
		{
			LoadSystemSound(savePath);
			SetSystemSound();
		}
	}
}
