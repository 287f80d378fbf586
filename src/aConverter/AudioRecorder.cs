using System;
using HDX4AudioRecorder2;

namespace aConverter
{
	/// <summary>
	/// Hands converted files to the iTunes library through the HDX4AudioRecorder2 component.
	/// </summary>
	public class AudioRecorder
	{
		private HDX4AudioRecorder2Impl oRecorder = new HDX4AudioRecorder2Impl();

		/// <summary>
		/// The array holds one slot per list row; rows that were not converted are null.
		/// </summary>
		public void AddToItunesLib(String[] files)
		{
			foreach (String file in files)
			{
				if (file != null) oRecorder.AddFile(file);
			}
		}
	}
}
