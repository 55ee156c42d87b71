namespace beltavia.Common.IO
{
	using System;
	using System.IO;

	// --------------------------------------------------------------------------

	public class MarkerFile
	{
		/// <summary>
		/// Directory that holds the marker files; checked to exist at construction.
		/// </summary>
		private string m_sDirectory;

		public MarkerFile()
		{
			// Throws IOException if TEMP is unset or points to a missing directory.
			string tempPath = Environment.GetEnvironmentVariable("TEMP");
			InitializeInternal(tempPath);
		}

		public MarkerFile(string v_sDirectory)
		{
			InitializeInternal(v_sDirectory);
		}

		public bool Check(string v_sMarker)
		{
			try
			{
				// Marker files are named "<marker>.qmarker"; any error counts as not set.
				string strMarkerPath = Path.Combine(m_sDirectory, v_sMarker + ".qmarker");

				return (File.Exists(strMarkerPath));
			}

			catch
			{
				return false;
			}
		}

		/// <summary>
		/// With v_bOneOf true returns true if any marker is set; otherwise true only if all are
		/// set. An empty list gives !v_bOneOf.
		/// </summary>
		public bool Check(bool v_bOneOf, params string[] v_asMarkers)
		{
			foreach (string s in v_asMarkers)
			{
				if (!Check(s))
				{
					if (!v_bOneOf)
						return false;
				}
				else
					if (v_bOneOf)
					{
						return true;
					}

			}

			return !v_bOneOf;
		}

		// --

		private void InitializeInternal(string v_sDirectory)
		{
			if (!Directory.Exists(v_sDirectory))
			{
				throw new IOException(string.Format("Directory '{0}' not exist", v_sDirectory));
			}

			m_sDirectory = v_sDirectory;
		}

		public bool Set(string v_sMarker)
		{
			try
			{
				string strMarkerPath = Path.Combine(m_sDirectory, v_sMarker + ".qmarker");

				// Close releases the handle that Create opens so the attribute change and later
				// deletes can reach the file. A set marker is hidden, and Create is denied on a
				// hidden file, so it is created only when missing.
				if (!File.Exists(strMarkerPath))
					File.Create(strMarkerPath).Close();

				File.SetAttributes(
				  strMarkerPath,
				  System.IO.FileAttributes.Hidden | System.IO.FileAttributes.Normal
				  );

				return true;
			}

			catch
			{
				return false;
			}
		}

		public bool Reset(string v_sMarker)
		{
			try
			{
				string file = Path.Combine(m_sDirectory, v_sMarker + ".qmarker");

				// Deleting a missing file does not fail, so Reset returns true for an absent
				// marker.
				File.Delete(file);

				return true;
			}

			catch
			{
				return false;
			}
		}

	}

	// --------------------------------------------------------------------------
}
