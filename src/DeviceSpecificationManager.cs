/*
 * Reads device profiles from a comma-separated text resource and chooses one for the running
 * device. The manager's constructor parses every line into a DeviceSpecification.
 * selectDeviceSpecification returns a saved profile if PlayerPrefs holds one. Otherwise it takes
 * an exact model-name match, then the highest-ranked platform base profile whose memory need is
 * met, then the first profile for the platform. A newly chosen profile is copied, given a UI scale
 * by checkScaling, and its ID is saved, so later calls skip the search.
 */
using UnityEngine;
using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

internal class DeviceSpecification
{
	internal enum ShadowLevels
	{
		None = 0,
		Blob = 1,
		Normal = 2
	}

	internal enum Profile
	{
		low = 0,
		lowish,
		medium,
		highish,
		high
	}

	internal int m_deviceSpecificationID;
	internal int m_devicePlatformID;
	internal string m_deviceString;
	internal bool m_isTablet;
	internal int m_horizontalRes;
	internal int m_verticalRes;
	internal float m_minOSVersion;
	internal int m_gen;
	internal int m_minGraphicsMem;
	internal int m_minSystemMem;
	internal ShadowLevels m_shadowLevel;
	internal float m_scale;
	/// <summary>
	/// These initial values do not survive the parsing constructor. TryParse writes 0 to its out
	/// argument when a column fails to parse, so an empty column gives 0, not 1 or 1000.
	/// </summary>
	internal int m_qualitySetting = 1;
	internal int m_atlasSet = 1;
	internal float m_landscapeFar = 1000f;
	internal float m_landscapeLOD = 70f;
	internal bool m_realtimeLighting = true;
	internal bool m_alwaysOcclude;
	internal bool m_lowMemoryBuild;
	internal int m_rank;
	internal bool m_use_deferred;
	/// <summary>
	/// Not set in this class; GetFilePrefix and GetFolderName return an empty string while it is
	/// null.
	/// </summary>
	internal AtlasSet m_atlasSetData;
	private float m_drawDistance = 0.5f;
	private float m_detailDistance = 0.5f;
	internal int m_animationCache = 20;

	internal float DrawDistance
	{
		get
		{
			return m_drawDistance;
		}

		private set
		{
			m_drawDistance = value;
		}
	}

	internal float DetailDistance
	{
		get
		{
			return m_detailDistance;
		}

		private set
		{
			m_detailDistance = value;
		}
	}

	/// <summary>
	/// Expects at least 24 comma-separated columns; fewer throws IndexOutOfRangeException. Columns
	/// 0, 1 and 10 use int.Parse and throw on bad text, while other numeric columns fall back to 0.
	/// Floats use the invariant culture, so "1.5" reads the same in any device locale. Flag columns
	/// are true only for exactly "1".
	/// </summary>
	internal DeviceSpecification(string setupLine)
	{
		string[] line = setupLine.Split(',');
		m_deviceSpecificationID = int.Parse(line[0]);
		m_devicePlatformID = int.Parse(line[1]);
		// May hold several model names joined by '^'; an empty value marks a platform base profile
		// used by the fallback search.
		m_deviceString = line[2];
		m_isTablet = (line[3] == "1" ? true : false);
		int.TryParse(line[4], out m_horizontalRes);
		int.TryParse(line[5], out m_verticalRes);
		float.TryParse(line[6], NumberStyles.Float, CultureInfo.InvariantCulture, out m_minOSVersion);
		int.TryParse(line[7], out m_gen);
		int.TryParse(line[8], out m_minGraphicsMem);
		int.TryParse(line[9], out m_minSystemMem);
		m_shadowLevel = (ShadowLevels)int.Parse(line[10]);
		float.TryParse(line[11], NumberStyles.Float, CultureInfo.InvariantCulture, out m_scale);
		int.TryParse(line[12], out m_qualitySetting);
		int.TryParse(line[13], out m_atlasSet);
		float.TryParse(line[14], NumberStyles.Float, CultureInfo.InvariantCulture, out m_drawDistance);
		float.TryParse(line[15], NumberStyles.Float, CultureInfo.InvariantCulture, out m_detailDistance);
		int.TryParse(line[16], out m_animationCache);
		m_use_deferred = (line[17] == "1" ? true : false);
		float.TryParse(line[18], NumberStyles.Float, CultureInfo.InvariantCulture, out m_landscapeFar);
		float.TryParse(line[19], NumberStyles.Float, CultureInfo.InvariantCulture, out m_landscapeLOD);
		m_realtimeLighting = (line[20] == "1" ? true : false);
		int.TryParse(line[21], out m_rank);
		m_alwaysOcclude = (line[22] == "1" ? true : false);
		m_lowMemoryBuild = (line[23] == "1" ? true : false);
	}

	/// <summary>
	/// Copies every parsed field but not m_atlasSetData, so a copy starts without atlas data.
	/// </summary>
	internal DeviceSpecification(DeviceSpecification original)
	{
		m_deviceSpecificationID = original.m_deviceSpecificationID;
		m_devicePlatformID = original.m_devicePlatformID;
		m_deviceString = original.m_deviceString;
		m_isTablet = original.m_isTablet;
		m_horizontalRes = original.m_horizontalRes;
		m_verticalRes = original.m_verticalRes;
		m_minOSVersion = original.m_minOSVersion;
		m_gen = original.m_gen;
		m_minGraphicsMem = original.m_minGraphicsMem;
		m_minSystemMem = original.m_minSystemMem;
		m_shadowLevel = original.m_shadowLevel;
		m_scale = original.m_scale;
		m_qualitySetting = original.m_qualitySetting;
		m_atlasSet = original.m_atlasSet;
		m_drawDistance = original.m_drawDistance;
		m_detailDistance = original.m_detailDistance;
		m_animationCache = original.m_animationCache;
		m_use_deferred = original.m_use_deferred;
		m_landscapeFar = original.m_landscapeFar;
		m_landscapeLOD = original.m_landscapeLOD;
		m_realtimeLighting = original.m_realtimeLighting;
		m_alwaysOcclude = original.m_alwaysOcclude;
		m_lowMemoryBuild = original.m_lowMemoryBuild;
	}

	internal string GetFilePrefix()
	{
		string filePrefix = string.Empty;
		if (m_atlasSetData != null)
		{
			filePrefix = m_atlasSetData.FilePrefix;
		}

		return filePrefix;
	}

	internal string GetFolderName()
	{
		string folderName = string.Empty;
		if (m_atlasSetData != null)
		{
			folderName = m_atlasSetData.FolderName;
		}

		return folderName;
	}

	/// <summary>
	/// Returns a fixed specification ID for each profile; a value outside the enum gives -1.
	/// </summary>
	internal int GetDeviceSettingId(Profile profile)
	{
		switch (profile)
		{
			case Profile.high:
				return 2;
			case Profile.highish:
				return 19;
			case Profile.medium:
				return 18;
			case Profile.lowish:
				return 10;
			case Profile.low:
				return 8;
		}

		return -1;
	}
}

internal class DeviceSpecificationManager
{
	private List<DeviceSpecification> m_deviceSpecifications = new List<DeviceSpecification>();

	internal DeviceSpecificationManager()
	{
		// Every line read becomes one DeviceSpecification. A blank line splits to a single empty
		// column and fails int.Parse on column 0, so the file must hold no blank lines.
		TextAsset deviceSpecFile = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/device_specifications.txt");
		using (StringReader deviceSpecReader = new StringReader(deviceSpecFile.text))
		{
			while (true)
			{
				string deviceSpecLine = deviceSpecReader.ReadLine();
				if (deviceSpecLine == null)
				{
					break;
				}
		
				DeviceSpecification nextDeviceSpecification = new DeviceSpecification(deviceSpecLine);
				m_deviceSpecifications.Add(nextDeviceSpecification);
			}
		}
	}

	internal DeviceSpecification selectDeviceSpecification()
	{
		DeviceSpecification ret = null;

		int horizontalRes = Screen.width;
		int verticalRes = Screen.height;

		// Swaps so horizontalRes is the longer side whatever the orientation; for example, a
		// 1080x1920 portrait screen becomes 1920 horizontal and 1080 vertical.
		if (verticalRes > horizontalRes)
		{
			horizontalRes = Screen.height;
			verticalRes = Screen.width;
		}

		Debug.Log("horizontal Res = " + horizontalRes);
		Debug.Log("vertical res = " + verticalRes);
		Debug.Log("checking device model =" + SystemInfo.deviceModel);
		Debug.Log("supports shadows =" + SystemInfo.supportsShadows);
		Debug.Log("device platform =" + Application.platform);
		Debug.Log("dpi = " + Screen.dpi);

		// Do we already have a persisted setting? Use it if so
		int persistedDeviceSpecId = -1;
		if (PlayerPrefs.HasKey("SAVED_DEVICE_SPECIFICATION"))
		{
			persistedDeviceSpecId = PlayerPrefs.GetInt("SAVED_DEVICE_SPECIFICATION");
		}

		// A saved ID returns at once, skipping checkScaling and the saving below. If that ID is no
		// longer in the file, Find returns null.
		if (persistedDeviceSpecId != -1)
		{
			Debug.Log("Found persisted specification: " + persistedDeviceSpecId);
			DeviceSpecification persistedDevice = m_deviceSpecifications.Find(x => x.m_deviceSpecificationID == persistedDeviceSpecId);
			return persistedDevice;
		}

		//Continue to figure out device specification
		var q1 = from p in m_deviceSpecifications where p.m_deviceString != string.Empty select p;
		List<DeviceSpecification> l1 = q1.ToList<DeviceSpecification>();

		for (int i = 0; i < l1.Count; i++)
		{
			// Models are compared exactly with SystemInfo.deviceModel. The break leaves only the
			// inner loop, so a later matching line replaces ret and the last match in file order
			// wins.
			string[] checkModels = l1[i].m_deviceString.Split('^');
			for (int j = 0; j < checkModels.Count(); j++)
			{
				if (checkModels.ToArray<string>()[j] == SystemInfo.deviceModel)
				{
					Debug.Log("found device specific exact match");
					ret = new DeviceSpecification(l1[i]);
					checkScaling(ret, verticalRes);
					break;
				}
			}
		}

		if (ret == null)
		{
			Debug.Log("graphicsMemorySize = " + SystemInfo.graphicsMemorySize);
			Debug.Log("systemMemorySize = " + SystemInfo.systemMemorySize);

			// no device specific, now sort out BASE specification for our platform id
			List<DeviceSpecification> l3 = m_deviceSpecifications.FindAll(x => (x.m_devicePlatformID == (int)Application.platform) && (x.m_deviceString == string.Empty));
			//keep the specifications whose system ram requirement is met, highest rank first
			l3 = l3.FindAll(x => x.m_minSystemMem <= SystemInfo.systemMemorySize);
			
			// Only system memory is checked for eligibility. The descending sort puts the highest
			// rank first, so ranks 3, 7, 5 give 7, 5, 3 and 7 is taken. OrderByDescending is
			// stable, so equal ranks keep file order.
			l3 = l3.OrderByDescending(x => x.m_rank).ToList<DeviceSpecification>();

			Debug.Log("Found " + l3.Count().ToString() + " eligible specs");

			if (l3.Count() > 0)
			{
				Debug.Log("Using most eligible spec...");
				DeviceSpecification dd = l3.ToArray()[0];
				ret = new DeviceSpecification(dd);
				checkScaling(ret, verticalRes);
				
				Debug.Log("chosen spec: " + ret.m_deviceSpecificationID);
			}
			else
			{
				Debug.Log("using base match for " + Application.platform);
				// Ignores memory and device strings and takes the first line for this platform in
				// file order. The file must have at least one line for the platform, or indexing
				// [0] throws.
				var q2 = from p in m_deviceSpecifications where p.m_devicePlatformID == (int)Application.platform select p;
				List<DeviceSpecification> l2 = q2.ToList<DeviceSpecification>();

				DeviceSpecification d = l2.ToArray()[0];
				ret = new DeviceSpecification(d);
				checkScaling(ret, verticalRes);
			}
		}

		Debug.Log("chosen spec: " + ret.m_deviceSpecificationID + " with lDraw=" + ret.m_landscapeFar);

		// Persist and we're done
		Debug.Log("Persisting default device spec");
		// Both keys get the same ID; writing SAVED_DEVICE_SPECIFICATION is what makes the next
		// call take the early return above.
		PlayerPrefs.SetInt("SAVED_DEVICE_SPECIFICATION", ret.m_deviceSpecificationID);
		PlayerPrefs.SetInt("DEFAULT_DEVICE_SETTING", ret.m_deviceSpecificationID);
		if (ret.m_lowMemoryBuild)
		{
			PlayerPrefs.SetInt("LOW_MEMORY", 1);
		}
		else
		{
			PlayerPrefs.SetInt("LOW_MEMORY", 0);
		}
		return ret;
	}

	internal void checkScaling(DeviceSpecification ret, int in_screenHeight)
	{
		if (ret.m_scale == 0)
		{
			// Used when column 11 is 0 or failed to parse: floor(height / 160) / 2 of the shorter
			// side. For example, 1080 gives floor(6.75) / 2 = 3.0, and 720 gives 4 / 2 = 2.0.
			ret.m_scale = (float)(Math.Floor(in_screenHeight / 160f) / 2f);
		}
		
		// Writes the global UI scale, so when several model lines match, the last one checked sets
		// it.
		CController.m_uiScaling = ret.m_scale;
	}

	/// <summary>
	/// Estimates the physical diagonal in inches as the pixel diagonal divided by Screen.dpi, and
	/// calls anything above 6.5 a tablet. For example, 2048x1536 at 264 dpi gives 2560 / 264 ≈ 9.7,
	/// a tablet. Unity reports a dpi of 0 when it is unknown, which returns false.
	/// </summary>
	internal bool isTablet(int in_screenHeight, int in_screenWidth)
	{
		//calculate pixel diagonal.
		//divide by dpi
		//if > 6.5 then we are tablet
		if (Screen.dpi != 0)
		{
			double diag = Math.Sqrt(in_screenWidth * in_screenWidth + in_screenHeight * in_screenHeight);
			double disp_size = diag / Screen.dpi;
			return disp_size > 6.5;
		}
		else
		{
			//dpi not found
			return false;
		}
	}
}
