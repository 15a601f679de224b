using UnityEngine;

/// <summary>
/// Picks a quality level from the GPU name and applies frame rate, resolution and shader settings
/// to match.
/// </summary>
public static class QualityManager {

	private static int realHeightInPixels;
	private static int realWidthInPixels;
	private static int heightInPixels;
	private static int widthInPixels;

	private static bool isScreenRealResolutionChecked = false;

	public const int LOW_QUALITY = 0;
	public const int MED_QUALITY = 1;
	public const int HIGH_QUALITY = 2;
	private const int SCREEN_MULTIPLIER = 2;

	private static int selectedQuality = QualityManager.HIGH_QUALITY;


	/// <summary>
	/// On low quality with a width over 1280 the reported size is halved to match the halved
	/// resolution set by SetLowResolution.
	/// </summary>
	public static int GetScreenHeight()
	{
    	if(selectedQuality == QualityManager.LOW_QUALITY && realWidthInPixels > 1280)
    	{
       		return realHeightInPixels / 2;
    	}
    	return realHeightInPixels;
	}

	public static int GetScreenWidth()
	{
    	if(selectedQuality == QualityManager.LOW_QUALITY && realWidthInPixels > 1280)
    	{
        	return realWidthInPixels / 2;
   		}

		return realWidthInPixels;
	}

	/// <summary>
	/// The real screen size is captured only once, before any resolution change, so later calls
	/// still compare against the native size.
	/// </summary>
	public static void CalculateQualitySettings()
	{
		if(!isScreenRealResolutionChecked)
		{
			CheckDataAboutRealScreenSize();
		}
		CalculateQualityLevelAdroid();
		SetQualitySettings(selectedQuality);
	}

	private static void CalculateQualityLevelAdroid()
	{
		// The number is built from every digit in the name, e.g. "adreno (tm) 530" gives 530.
		string graphicsDeviceName = UnityEngine.SystemInfo.graphicsDeviceName.ToLower();
		if (graphicsDeviceName.Contains("adreno"))
		{
			string graphicsLevelString = string.Empty;
			for (int i = 0; i < graphicsDeviceName.Length; i++)
			{
				if (char.IsDigit(graphicsDeviceName[i]))
				{
					graphicsLevelString += graphicsDeviceName[i];
				}
			}
			// Throws if the name holds no digits.
			int graphicsLevel = int.Parse(graphicsLevelString);
			if (graphicsLevel <= 320 || graphicsLevel == 405)
			{
				selectedQuality = QualityManager.LOW_QUALITY;
			}
			else if (graphicsLevel == 330 || (graphicsLevel > 405 && graphicsLevel < 418) || (graphicsLevel >= 505 && graphicsLevel <= 510)) // Adreno 406 hereby excluded
			{
				selectedQuality = QualityManager.MED_QUALITY;
			}
			else // Adreno 418, 420, 430 and upwards
			{
				selectedQuality = QualityManager.HIGH_QUALITY;
			}
		}
		else if (graphicsDeviceName.Contains("mali"))
		{
			string graphicsLevelString = string.Empty;
			bool containsG = false;
			for (int i = 0; i < graphicsDeviceName.Length; i++)
			{
				if (char.IsDigit(graphicsDeviceName[i]))
				{
					graphicsLevelString += graphicsDeviceName[i];
				}
				else if (graphicsDeviceName[i] == 'g')
				{
					containsG = true;
				}
			}
			int graphicsLevel = int.Parse(graphicsLevelString);
			// With a G-series name, "mali-g72" gives 72.
			if (containsG) // Mali has G series and non G series. G series is more powerful.
			{
				if (graphicsLevel > 70)
				{
					selectedQuality = QualityManager.HIGH_QUALITY;
				}
				else if (graphicsLevel > 50) // Mali 51 and 52 are between 450 and 750 in power
				{
					selectedQuality = QualityManager.MED_QUALITY;
				}
				else
				{
					selectedQuality = QualityManager.LOW_QUALITY;
				}
			}
			else // Mali non G series
			{
				if (graphicsLevel == 760 || graphicsLevel >= 830)
				{
					selectedQuality = QualityManager.HIGH_QUALITY;
				}
				else if (graphicsLevel >= 622 && graphicsLevel <= 720) // If for example 760T has a score over 720 in the benchmarks it might be put into the hough quality setting exclusively for that device. A benchmark needs to be done before confirming.
				{
					selectedQuality = QualityManager.MED_QUALITY; // Changed to Medium Quality as it gets better performance boost due to the need to scale up the resolution in high quality
				}
				else
				{
					selectedQuality = QualityManager.LOW_QUALITY;
				}
			}
		}
		else if (graphicsDeviceName.Contains("nvidia"))
		{
			if (graphicsDeviceName.Contains("tegra")) // Tegra devices have a Nvidia GeForce inside.
			{
				selectedQuality = QualityManager.HIGH_QUALITY;
			}
			else
			{   // Currently there is not Nvidia graphics chip installed in a device that would not be Tegra. No checks to last resort value.
				selectedQuality = QualityManager.MED_QUALITY;
			}
		}
		else if (graphicsDeviceName.Contains("povervr"))
		{
			// Digits are parsed but selectedQuality is left unchanged, so it keeps its prior
			// value.
			string graphicsLevelString = string.Empty;
			for (int i = 0; i < graphicsDeviceName.Length; i++)
			{
				if (char.IsDigit(graphicsDeviceName[i]))
				{
					graphicsLevelString += graphicsDeviceName[i];
				}
			}
			int graphicsLevel = int.Parse(graphicsLevelString);
		}
		else // Last resort
		{
			selectedQuality = QualityManager.LOW_QUALITY;
		}
	}//CalculateQualityLevelAdroid

	public static void SetQualitySettings(int qualitySetting)
	{
		switch(qualitySetting)
		{
			case QualityManager.LOW_QUALITY:
				{
					SetLowQuality();
					break;
				}
			case QualityManager.MED_QUALITY:
				{
					SetMidQuality();
					break;
				}
			case QualityManager.HIGH_QUALITY:
				{
					SetHighQuality();
					break;
				}
			// Unknown values fall back to medium.
			default:
				{
					SetMidQuality();
					break;
				}
		}
	}

	public static int GetSelectedQuality()
	{
		return selectedQuality;
	}

	private static void CheckDataAboutRealScreenSize()
	{
		realHeightInPixels = Screen.height;
		realWidthInPixels = Screen.width;
		heightInPixels = Screen.height;
		widthInPixels = Screen.width;
		
		isScreenRealResolutionChecked = true;
	}

	private static void SetLowQuality()
	{
		Application.targetFrameRate = 25;
		TurnOffSpecialEffectsOnPlanet();
		SetLowResolution();
		DisableFancyShaders();
	}

	private static void SetMidQuality()
	{
		Application.targetFrameRate = 30;
		TurnOffSpecialEffectsOnPlanet();
	}

	private static void SetHighQuality()
	{
		Application.targetFrameRate = 30;
	}

	private static void DisableFancyShaders()
	{
		Shader.DisableKeyword("FANCY_ON");
		Shader.EnableKeyword("FANCY_OFF");
	}

	private static void TurnOffSpecialEffectsOnPlanet()
	{
		GameObject PlanetSpecialFXGameObject = GameObject.FindGameObjectWithTag("Planet_FX");
		if (PlanetSpecialFXGameObject != null)
		{
			PlanetSpecialFXGameObject.SetActive(false);
		}
	}


	/// <summary>
	/// Halves the resolution only on screens wider than 1280, and only while it still equals the
	/// native size, so repeated calls don't halve it again; the console flag skips the native-size
	/// check.
	/// </summary>
	public static void SetLowResolution(bool fromConsoleCommand = false)
	{
		heightInPixels = Screen.height;
		widthInPixels  = Screen.width;

		//Prevents low resolution settings applying to low resolution phones
		if (Screen.width > 1280 && ((realWidthInPixels == widthInPixels && realHeightInPixels == heightInPixels) || fromConsoleCommand)) {
			Screen.SetResolution (widthInPixels / 2, heightInPixels / 2, true);
		}
    }
}
