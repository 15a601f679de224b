using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using CodeStage.AntiCheat.ObscuredTypes;
using SelroVex;
using Application = UnityEngine.Application;

public class GameData : MonoBehaviour {
	[HeaderAttribute("Game Configuration")]
	[SerializeField][Tooltip("How much XP would player gain if it took 0 seconds to finish the level")]
	private int _xpStartingValue;
	[SerializeField]
	private float _xpLostPerSecond;
	[SerializeField]
	private int _itemBoxCost;
	[SerializeField][Range(0.0f, 1.0f)]
	private float _unlockRestModifier;
	[SerializeField]
	private int _allowedPreviousLevels;
	[SerializeField] private List<CoinsValueAtPlayerLevel> coinsValueAtPlayerLevels;
	[SerializeField] private AnimationCurve bossCoinRewardAtLevel;
	[SerializeField] private float UberBossCoinsAmountMultiplier;
	[SerializeField] public TextAsset playerNamesFile;

	[HideInInspector] public float playerXPBoost;
	[HideInInspector] public float playerHPBoost;
	[HideInInspector] public float robotDamageBoost;
	[HideInInspector] public float robotHPBoost;
	[HideInInspector] public int numberOfGhosts;
	[HideInInspector] public float CoinsDropRateBoost;

	[HeaderAttribute("LiveEvents Configuration")]
	public Mission hordeMission;
	public Mission bossFightMission;

	public event Action<string> PlayerNameChanged;
	public event Action PlayerLevelChanged;
	public event Action PlayerXpChanged;

	public event Action TokensAdded;
	public event Action<int> CoinsAmountChanged;
	public event Action<int> GemsAmountChanged;
	public event Action<int> NotEnoughCoins;
	public event Action<int> NotEnoughGems;
	public event Action SkillUpgraded;
	public event Action TutorialCompleted;

	public bool hideInHierarchy = true;

	private SessionData _sessionData = new SessionData();
	private int[] _PlayerExperience
	{
		get
		{
			if (_playerExperience == null)
			{
				updateXpVariable();
			}

			return _playerExperience;
		}
	}

	public Dictionary<TrophyTier, int> FinishedTrophiesAmount { get; private set; }

	private void Awake()
	{
		if (!instance)
		{
			ConsoleCommandManager.RegisterConsoleCommand("skiptut", completeTutorialWithReload, "Completes tutorial");
			ConsoleCommandManager.RegisterConsoleCommand("disableleveluppopup", disableLevelUpPopup, "Disables level up popup");
			ConsoleCommandManager.RegisterConsoleCommand<string>("dumpProfile", dumpProfileToXML, "Save the current profile and the last synchronized profile to the XML format");

			currentWindowStack = new Stack<GameObject>();

			instance = this;
			DontDestroyOnLoad(gameObject);
			if(hideInHierarchy)
			{
				gameObject.hideFlags = HideFlags.HideInHierarchy;
			}

			_sessionData.reset();

			if (!string.IsNullOrEmpty(PlayerPrefs.GetString(profileKey)) && !DEBUG_ResetEverySession)
			{
				loadPlayerData();
			}
			else
			{
				createPlayerData();
				LoadPlayerBloodDefaultVisibility();
				savePlayerData();
			}

			InitTrophiesAmount();

			_namesFetcher = new NamesFetcher(playerNamesFile);

			_difficultyManager = GetComponent<DifficultyManager>();

			Application.logMessageReceived += ApplicationOnLogMessageReceived;

			if (Application.genuineCheckAvailable)
			{
				bool isModified = !Application.genuine;
				if (isModified)
					Debug.LogWarning("Game Binary was modified!");
				SetInfoAboutIsBuildCheater(isModified);
			}

			if (!AndroidSpecificSignatureCheck())
			{
				Debug.LogWarning("Game Binary was modified! (Signature Check fail)");
				SetInfoAboutIsBuildCheater(true);
			}
			else
				Debug.LogWarning("Game binary O.K - signature pass");

			CheckIfAdsBlocked();
			
		}
		else
		{
			Destroy(gameObject);
		}
		
		CrashlyticsHelper.SetKeyValue("Video_Resolution", $"{Screen.width}x{Screen.height}");
		CrashlyticsHelper.SetKeyValue("Video_DPI", Screen.dpi);

		Application.RequestAdvertisingIdentifierAsync((string advertisingId, bool trackingEnabled, string error) => 
		{
			Instance.advertisingID = advertisingId;
		});
	}

	public void InitTrophiesAmount()
	{
		FinishedTrophiesAmount = new Dictionary<TrophyTier, int>();
		
		Dictionary<string, Trophy> trophiesDictionary = getTrophies().TrophiesDictionary;
		List<string> trophiesKeys = trophiesDictionary.Keys.ToList();

		Dictionary<string, SavedTrophyData> myTrophiesDictionary = GetTrophiesData();
		List<string> myTrophiesKeys = myTrophiesDictionary.Keys.ToList();
		
		for (int i = 0; i < trophiesKeys.Count; i++)
		{
			TrophyTier tier = trophiesDictionary[trophiesKeys[i]].Tier;
			if (!FinishedTrophiesAmount.ContainsKey(tier))
				FinishedTrophiesAmount.Add(tier, 0);
		}
		
		for (int i = 0; i < myTrophiesKeys.Count; i++)
		{
			Trophy trophy;
			if (!trophiesDictionary.TryGetValue(myTrophiesKeys[i], out trophy))
				continue;

			if (trophy.IsFinished())
				FinishedTrophiesAmount[trophy.Tier]++;
		}
	}
	
	private bool AndroidSpecificSignatureCheck()
    {
#if !UNITY_EDITOR && UNITY_ANDROID
	    try
	    {
		    AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		    AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		    AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
		    AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
		    AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", context.Call<string>("getPackageName"), 64);
		    AndroidJavaObject[] signatures = packageInfo.Get<AndroidJavaObject[]>("signatures");
		    for (int i = 0; i < signatures.Length; i++)
		    {
			    byte[] signatureBytes = signatures[i].Call<byte[]>("toByteArray");
					AndroidJavaClass messageDigestClass = new AndroidJavaClass("java.security.MessageDigest");
			    AndroidJavaObject messageDigest = messageDigestClass.CallStatic<AndroidJavaObject>("getInstance", "SHA");
			    messageDigest.Call("update", signatureBytes);
			    string encoded = Convert.ToBase64String(messageDigest.Call<byte[]>("digest"));
			    if ("m8fhzCrmZNdoPQpCdYUNCxKlKH4=" == encoded)
			    {
				    return true;
			    }
		    }
	    }
		catch(AndroidJavaException e)
		{
			Debug.LogWarning("Signature check exception");
			Debug.LogException(e);
		}
#endif
		return false;
    }

    private void CheckIfAdsBlocked()
    {
	    bool isAdBlocked = 
		    !Utils.IsAndroidActivityAlive("com.adcolony.sdk.AdColonyInterstitialActivity") ||
		    !Utils.IsAndroidActivityAlive("com.adcolony.sdk.AdColonyAdViewActivity") ||
		    !Utils.IsAndroidActivityAlive("com.tapjoy.mraid.view.ActionHandler") ||
		    !Utils.IsAndroidActivityAlive("com.tapjoy.mraid.view.Browser") ||
		    !Utils.IsAndroidActivityAlive("com.tapjoy.TJContentActivity") ||
		    !Utils.IsAndroidActivityAlive("com.unity3d.ads.adunit.AdUnitActivity") ||
		    !Utils.IsAndroidActivityAlive("com.unity3d.ads.adunit.AdUnitTransparentActivity") ||
		    !Utils.IsAndroidActivityAlive("com.unity3d.ads.adunit.AdUnitTransparentSoftwareActivity") ||
		    !Utils.IsAndroidActivityAlive("com.unity3d.ads.adunit.AdUnitSoftwareActivity");

	    if (isAdBlocked)
	    {
		    Debug.LogWarning("User perform ad-blocking!");
		    SetInfoAboutIsAdsCheater(true);
	    }
    }

    private void ApplicationOnLogMessageReceived(string condition, string stacktrace, LogType type)
    {
	    if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
	    {
		    CrashlyticsHelper.Log($"{condition ?? string.Empty} S.TRACE: {stacktrace ?? string.Empty}");
		    statsErrorCount++;
	    }
	    else if (type == LogType.Warning)
		    statsWarnCount++;
	    else if (type == LogType.Log)
		    statsInfoCount++;
	    
		CrashlyticsHelper.SetKeyValue("Messages_Error_Count", statsErrorCount);
	    CrashlyticsHelper.SetKeyValue("Messages_Warn_Count", statsWarnCount);
	    CrashlyticsHelper.SetKeyValue("Messages_Info_Count", statsInfoCount);
    }

    private void OnEnable()
	{
		SceneManager.activeSceneChanged += updateVariables;
		SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
	}

    private void SceneManagerOnActiveSceneChanged(Scene prev, Scene next)
    {
	    CrashlyticsHelper.Log($"Transition from {prev.name} to {next.name}");
	    CrashlyticsHelper.SetKeyValue("Active_Scene", next.name);
    }

    private void updateVariables(Scene a, Scene b)
	{
		updateXpVariable();
		
		if(SWIMManager.Instance != null && SWIMManager.IsInitialized)
		{
			// update trophies progress when changing scenes
			TrophiesManager.UpdateTrophiesSuccessfulPlayersAmounts();
		}
	}

	private void updateXpVariable()
	{
		_playerExperience = SWRVE.GetResourceAttributeArray("Player", "Experience", new int[] { 3500, 4000, 4900, 6300, 7700, 9100, 10500, 11900, 13300, 14700, 16100, 17500, 18900, 20300, 21700, 23100, 24500, 25900, 27300, 28700, 30100, 31500, 32900, 34300, 35700, 37100, 38500, 39900, 41300, 42700 });
	}

	private void createPlayerData()
	{
		_playerData = new PlayerData();
		_playerData.saveDataVersion = 0;
		_playerData.migrateSaveData();
		_playerData.PostConstruct();
	}

	public Dictionary<string, string> getPlayerDataAsDictionary()
	{
		Dictionary<string, string> data = new Dictionary<string, string>();
		using (MemoryStream memoryStream = new MemoryStream())
		{
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			binaryFormatter.Serialize(memoryStream, _playerData);
			string str = System.Convert.ToBase64String(memoryStream.ToArray());
			data.Add("data", str);
		}
		return data;
	}

	private void mergeLists<T>(List<SavedLevel<T>> localList, List<SavedLevel<T>> cloudList)
	{
		for (int cloudLeaderIt = 0; cloudLeaderIt < cloudList.Count; ++cloudLeaderIt)
		{
			SavedLevel<T> localItem = getPlayerLevelItem<T>(localList, cloudList[cloudLeaderIt].id);
			if (localItem != null)
			{
				localItem.value = Mathf.Max(localItem.value, cloudList[cloudLeaderIt].value);
			}
			else
			{
				addPlayerLevelItem(localList, cloudList[cloudLeaderIt].id, cloudList[cloudLeaderIt].value);
			}
		}
	}

	private void addPlayerLevelItem<T>(List<SavedLevel<T>> list, T id, int value)
	{
		SavedLevel<T> item = new SavedLevel<T>();
		item.id = id;
		item.value = value;
		if (list != null)
		{
			list.Add(item);
		}
	}

	private SavedLevel<T> getPlayerLevelItem<T>(List<SavedLevel<T>> list, T id)
	{
		if (list != null)
		{
			for (int itemId = 0; itemId < list.Count; ++itemId)
			{
				if (list[itemId].id.Equals(id))
				{
					return list[itemId];
				}
			}
			return null;
		}
		return null;
	}

	private int getPlayerLevelItemValue<T>(List<SavedLevel<T>> list, T id)
	{
		if (list != null)
		{
			for (int itemId = 0; itemId < list.Count; ++itemId)
			{
				if (list[itemId].id.Equals(id))
				{
					return list[itemId].value;
				}
			}
			return 0;
		}
		return 0;
	}

	private void increasePlayerLevelItemValue<T>(List<SavedLevel<T>> list, T id, int amount)
	{
		SavedLevel<T> item = getPlayerLevelItem<T>(list, id);
		if (item != null)
		{
			item.value += amount;
		}
		else
		{
			addPlayerLevelItem(list, id, amount);
		}
	}

	public void resetPlayerProgress()
	{
		if (!string.IsNullOrEmpty(PlayerPrefs.GetString(profileKey)))
		{
			PlayerPrefs.SetString(profileKey, null);
			PlayerPrefs.Save();
		}
		createPlayerData();
		Utils.repeatAutoRestore();
	}

	private void decryptData(byte[] data)
	{
		if(data[1] == 120) {
			return;
		}
		for(int i = 0; i < data.Length; i++) {
			data[i] = (byte)((data[i] ^ 0xFF) - profilePrimes[i % profilePrimes.Length]);
		}
	}

	private void encryptData(byte[] data)
	{
		for(int i = 0; i < data.Length; i++) {
			data[i] = (byte)((data[i] + profilePrimes[i % profilePrimes.Length]) ^ 0xFF);
		}
	}

	public void finalSavePlayerData()
	{
		byte[] jsonBytes = _playerData.convertToJsonBytes();

		byte[] compressedBytes;
		int compressedSize = LZPacker.Encode(jsonBytes, jsonBytes.Length, out compressedBytes);

		encryptData(compressedBytes);
		string profileString = Convert.ToBase64String(compressedBytes.Take(compressedSize).ToArray());

		PlayerPrefs.SetString(profileKey, profileString);
		PlayerPrefs.Save();

		CrashlyticsHelper.SetKeyValue("Profile_Size", compressedSize);
		CrashlyticsHelper.SetKeyValue("HC", getGems());
		CrashlyticsHelper.SetKeyValue("SC", getCoins());
		CrashlyticsHelper.SetKeyValue("Crystals", getCrystals());

		// godmode proof
		_playerData.RandomizeCryptoKeys();

		_savePlayerDataOnEndOfFrame = false;
	}

	public void savePlayerData()
	{
		// There is a chance to have more than one SavePlayerData during this frame
		// So we do it on a 'LateUpdate' to be sure that we are saving our data only once during the frame
		_savePlayerDataOnEndOfFrame = true;
	}

	public long getProfileCreationTimestamp()
	{
		return _playerData.profileCreationTimestamp;
	}

	private void loadPlayerData(bool createPlayerDataIfLoadFail = true)
	{
		byte[] profileBytesCompressed = Convert.FromBase64String(PlayerPrefs.GetString(profileKey));
		decryptData(profileBytesCompressed);
		byte[] profileBytes;
		int len = LZPacker.Decode(profileBytesCompressed, profileBytesCompressed.Length, out profileBytes);
		if(len > 1) { // is less if keydata is corrupted

			bool error = false;
			if (profileBytes[0] == 60 && profileBytes[1] == 80) // '<P'
			{
				MemoryStream mem = new MemoryStream();
				mem.Write(profileBytes, 0, len);
				mem.Seek(0, SeekOrigin.Begin);
				DataContractSerializer ser = new DataContractSerializer(typeof (PlayerData));
				try
				{
					_playerData = (PlayerData) ser.ReadObject(mem);
				}
				catch(Exception decodeException)
				{
					error = true;
				}

				mem.Close();
			}
			else
			{
				try
				{
					string modifiedProfileJson = System.Text.Encoding.UTF8.GetString(profileBytes);
					_playerData = JsonUtility.FromJson<PlayerData>(modifiedProfileJson);
					_playerData.migrateFromJson();
				}
				catch (Exception e)
				{
					error = true;
				} 
			}

			if (error)
			{
				if (createPlayerDataIfLoadFail)
					createPlayerData();
			}
			else
			{
				_playerData.migrateSaveData();

				_playerData.sessionCount++;

				savePlayerData();
			}
		}
		else if(createPlayerDataIfLoadFail) {
			createPlayerData();
		}

		CrashlyticsHelper.SetKeyValue("HC", getGems());
		CrashlyticsHelper.SetKeyValue("SC", getCoins());
		CrashlyticsHelper.SetKeyValue("Crystals", getCrystals());
	}

	public string getPlayerDataAsBase64()
	{
		savePlayerData();//save before you export for Cloud
		return PlayerPrefs.GetString(profileKey);
	}

	public void setPlayerDataFromBase64(string profileString)
	{
		PlayerPrefs.SetString(profileKey, profileString);
		PlayerPrefs.Save();
		loadPlayerData(false);
	}

	public int[] getLiveEventGlobalLeaderboardIds()
	{
		return SWRVE.GetResourceAttributeArray("LiveEvents", "GlobalLeaderboardIds", new int[1]);
	}

	public void clearLeaderboardsLayouts()
	{
		Dictionary<int, LeaderboardLayout> oldLayouts = new Dictionary<int, LeaderboardLayout>();
		int[] leaderboardsIds = getLiveEventGlobalLeaderboardIds();

		for (int i = 0; i < leaderboardsIds.Length; ++i)
		{
			LeaderboardLayout oldLayout = loadLeaderboardLayout(leaderboardsIds[i]);
			if (oldLayout.playersPositions.Count > 0)
			{
				oldLayouts[leaderboardsIds[i]] = oldLayout;
			}
		}

		PlayerPrefs.SetString("leaderboards", null);

		foreach (int leaderboardId in oldLayouts.Keys)
		{
			saveLeaderboardLayout(leaderboardId, oldLayouts[leaderboardId]);
		}
		PlayerPrefs.Save();
	}

	public Dictionary<int, LeaderboardLayout> loadLeaderboardsLayouts()
	{
		Dictionary<int, LeaderboardLayout> output = new Dictionary<int, LeaderboardLayout>();
		byte[] profileBytesCompressed = Convert.FromBase64String(PlayerPrefs.GetString("leaderboards"));
		byte[] profileBytes;
		int len = LZPacker.Decode(profileBytesCompressed, profileBytesCompressed.Length, out profileBytes);
		if(len > 0)
		{
			MemoryStream mem = new MemoryStream();
			mem.Write(profileBytes, 0, len);
			mem.Seek(0, SeekOrigin.Begin);
			DataContractSerializer ser = new DataContractSerializer(typeof(Dictionary<int, LeaderboardLayout>));
			try
			{
				output = (Dictionary<int, LeaderboardLayout>)ser.ReadObject(mem);
			}
			catch (Exception e)
			{
			}
			mem.Close();
		}

		return output;
	}

	public LeaderboardLayout loadLeaderboardLayout(int leaderboardId)
	{
		Dictionary<int, LeaderboardLayout> layouts = loadLeaderboardsLayouts();

		if (layouts.ContainsKey(leaderboardId))
		{
			return layouts[leaderboardId];
		}

		return new LeaderboardLayout();
	}

	public void saveLeaderboardLayout(int leaderboardId, LeaderboardLayout leaderboardLayout)
	{
		Dictionary<int, LeaderboardLayout> layouts = loadLeaderboardsLayouts();

		if (layouts.ContainsKey(leaderboardId))
		{
			layouts[leaderboardId] = leaderboardLayout;
		}
		else
		{
			layouts.Add(leaderboardId, leaderboardLayout);
		}
		
		MemoryStream mem = new MemoryStream();
		DataContractSerializer ser = new DataContractSerializer(typeof(Dictionary<int, LeaderboardLayout>));
		ser.WriteObject(mem, layouts); 
		byte[] profileBytesCompressed;
		int compressedSize = LZPacker.Encode(mem.GetBuffer(), (int)mem.Length, out profileBytesCompressed);
		mem.Close();

		PlayerPrefs.SetString("leaderboards", Convert.ToBase64String(profileBytesCompressed.Take(compressedSize).ToArray()));
		PlayerPrefs.Save();
	}

	// difficulty //

	[HeaderAttribute("Difficulty Configuration")]
	[SerializeField][Tooltip("Map size in the first level")]
	private Vector2 _startingMapSize;
	[SerializeField][Tooltip("Map size when difficulty is maxed")]
	private Vector2 _maxMapSize;
	[SerializeField] private Vector2 _bossMapSize;
	[SerializeField][Tooltip("Map size when inside the base")]
	private Vector2 _baseMapSize;

	[SerializeField][Tooltip("At which level should we reach maximum values for all difficulty related values.")]
	private int _difficultyMaxedAtLevel;

	[SerializeField][Tooltip("Currently only used for shadow checks, not actual shadow direction.")]
	private Vector3 _lightDirectionForShadows = new Vector3();
	public Vector3 getLightDirectionForShadows()
	{
		return _lightDirectionForShadows;
	}

	[SerializeField][Tooltip("What is the max interval reduction")][Range(0.0f, 1.0f)]
	private float _maxIntervalReduction;

	[HeaderAttribute("Player Rank Confugration")]
	[SerializeField]
	private PlayerRankConfig[] _ranks;
	public PlayerRankConfig[] GetAllRanks()
	{
		return _ranks;
	}

	[SerializeField][Tooltip("What is the max objective duration increase")][Range(0.0f, 5.0f)]
	private float _maxDurationIncrease;

	[SerializeField][Tooltip("What is the max increase for group size")]
	private int _maxGroupSizeIncrease;

	[SerializeField][Tooltip("How many enemies there can be in the first level. Limit can be exceeded, only prevents spawns.")]
	private int _baseEnemyLimit;
	[SerializeField][Tooltip("How many enemies there can be in a level at most. Limit can be exceeded, only prevents spawns.")]
	private int _maxEnemyLimit;

	[SerializeField][Tooltip("Large and small enemies are limited separately, what percentage of the limit is for large enemies")]
	private float _baseLargeEnemyPercentageOfLimit;
	[SerializeField]
	private float _maxLargeEnemyPercentageOfLimit;

	public int getEnemyCountLimit(int level, bool largeEnemies)
	{
		float percentagePerClass = _baseLargeEnemyPercentageOfLimit + (_maxLargeEnemyPercentageOfLimit - _baseLargeEnemyPercentageOfLimit) * getDifficultyModifier(level);
		if(largeEnemies)
		{
			return (int)((_baseEnemyLimit + getDifficultyModifier(level) * (_maxEnemyLimit - _baseEnemyLimit)) * percentagePerClass);
		}

		return (int)((_baseEnemyLimit + getDifficultyModifier(level) * (_maxEnemyLimit - _baseEnemyLimit)) * (1.0f - percentagePerClass));
	}

	public int getAllowedPreviousLevels()
	{
		return _allowedPreviousLevels;
	}

	[SerializeField][Tooltip("Maximum number of enemies spawned at once")]
	public AnimationCurve enemiesLimitCurve;
	[SerializeField][Tooltip("Number of small enemies spawned in one wave")]
	public AnimationCurve smallEnemiesPerWaveCurve;
	[SerializeField][Tooltip("Number of large enemies spawned in one wave")]
	public AnimationCurve largeEnemiesPerWaveCurve;
	[SerializeField][Tooltip("Number of small enemies spawned close to the large one")]
	public AnimationCurve smallEnemiesPerGroupCurve;
	[SerializeField][Tooltip("Time interval between waves")]
	public AnimationCurve waveIntervalCurve;
	[SerializeField][Tooltip("Specify the pause duration of EnemySpawner. Spawner will be paused each time when player completes the objective.")]
	public AnimationCurve spawnerPauseDurationCurve;

	public bool CompletedCurrentLevelFirstTime;

	public string getPlayerName()
	{
		return _playerData.playerName;
	}

	public void setPlayerName(string newPlayerName)
	{
		if(_playerData.playerName.Equals(newPlayerName))
		{
			return;
		}
		CrashlyticsHelper.SetUserName(newPlayerName);

		_playerData.playerName = newPlayerName;
		if (SWIMManager.Instance != null)
		{
			SWIMManager.Instance.ChangeName(_playerData.playerName);
		}
		if(PlayerNameChanged != null)
		{
			PlayerNameChanged(newPlayerName);
		}
	}

	public int getEnemyKillCount(EnemyIds id)
	{
		return getPlayerLevelItemValue(_playerData.killCounts, id);
	}

	public int getSaveVersion()
	{
		return 10;
	}

	private void OnDestroy()
	{
		if(instance.gameObject == gameObject)
		{
			instance = null;
		}
	}

	public int getItemBoxCost()
	{
		return _itemBoxCost;
	}

	public float getUnlockRestModifier()
	{
		return _unlockRestModifier;
	}

	public LevelEndState getReturningFromLevelState()
	{
		return _sessionData.levelReturnState;
	}

	#region TutorialsLogic

	public bool tutorialFirstGameplayCompleted
	{
		get
		{
			return _playerData.tutorialFirstGameplayCompleted;
		}

		set
		{
			_playerData.tutorialFirstGameplayCompleted = value;
		}
	}

	public bool tutorialSecondGameplayCompleted
	{
		get
		{
			return _playerData.tutorialSecondGameplayCompleted;
		}

		set
		{
			_playerData.tutorialSecondGameplayCompleted = value;
		}
	}

	public bool tutorialMedkitGameplayCompleted
	{
		get
		{
			return _playerData.tutorialMedkitGameplayCompleted;
		}

		set
		{
			_playerData.tutorialMedkitGameplayCompleted = value;
		}
	}

	public bool tutorialAbilityUpgradeCompleted
	{
		get
		{
			return _playerData.tutorialAbilityUpgradeCompleted;
		}

		set
		{
			_playerData.tutorialAbilityUpgradeCompleted = value;
		}
	}

	public bool tutorialTrophyRoomCompleted
	{
		get
		{
			return _playerData.tutorialTrophyRoomCompleted;
		}

		set
		{
			_playerData.tutorialTrophyRoomCompleted = value;
		}
	}

	public bool tutorialGearUpgradeCompleted
	{
		get
		{
			return _playerData.tutorialGearUpgradeCompleted;
		}

		set
		{
			_playerData.tutorialGearUpgradeCompleted = value;
		}
	}

	public bool tutorialDailyRewardsCompleted
	{
		get
		{
			return _playerData.tutorialDailyRewardsCompleted;
		}

		set
		{
			_playerData.tutorialDailyRewardsCompleted = value;
		}
	}

	public bool tutorialXeldarEscapedCompleted
	{
		get
		{
			return _playerData.tutorialXeldarEscapedCompleted;
		}

		set
		{
			_playerData.tutorialXeldarEscapedCompleted = value;
		}
	}

	public bool isTutorialCompleted()
	{
		return tutorialAbilityUpgradeCompleted &&
			tutorialGearUpgradeCompleted &&
			tutorialFirstGameplayCompleted &&
			tutorialMedkitGameplayCompleted &&
			tutorialSecondGameplayCompleted &&
			tutorialDailyRewardsCompleted;
	}

	public void completeTutorialWithReload()
	{
		Instance.allowedNotifications = true;
		
		// Force trophy room tutorial to avoid situation where redis updates before seen and it changes destination and position of tutorial popup
		tutorialTrophyRoomCompleted = true;

		completeTutorialWithoutUltraBossAnimation();
		TransitionManager.Instance.transitionTo("MainMenu");
	}

	public void disableLevelUpPopup()
	{
		DebugDisableLevelUpPopup = true;
	}

	public void completeTutorial()
	{
		AppsFlyerIntegration.TrackEvent("af_tutorial_completion", null);
		completeTutorialWithoutUltraBossAnimation();

		// Notifications
		if(TutorialCompleted != null)
		{
			TutorialCompleted();
		}
	}
	
	private void completeTutorialWithoutUltraBossAnimation()
	{
		tutorialAbilityUpgradeCompleted = true;
		tutorialGearUpgradeCompleted = true;
		tutorialFirstGameplayCompleted = true;
		tutorialSecondGameplayCompleted = true;
		tutorialMedkitGameplayCompleted = true;
		tutorialXeldarEscapedCompleted = true;
		tutorialDailyRewardsCompleted = true;
		
		setActiveSkill(0, SkillIds.PLAYER_SKILL_GRENADE);
		setActiveSkill(1, SkillIds.PLAYER_SKILL_TURRET_BASIC);
		setActiveSkill(2, SkillIds.PLAYER_SKILL_HEALTH_PACK);
		Instance.AddBoughtSkillId(Instance.getSkills().Grenade.Id);
		Instance.AddBoughtSkillId(Instance.getSkills().HealthPack.Id);
		Instance.AddBoughtSkillId(Instance.getSkills().Turret.Id);

		savePlayerData();
		SWRVE.SetPushNotificationsEnabledState();
	}
	#endregion
        #region PlayerWeaponUnlocks
	public bool WEAPON_PLAYER_DEFAULT_Unlocked
	{
		get
		{
			return _playerData.WEAPON_PLAYER_DEFAULT_Unlocked;
		}

		set
		{
			_playerData.WEAPON_PLAYER_DEFAULT_Unlocked = value;
		}
	}

	public bool WEAPON_PLAYER_FLAMER_Unlocked
	{
		get
		{
			return _playerData.WEAPON_PLAYER_FLAMER_Unlocked;
		}

		set
		{
			_playerData.WEAPON_PLAYER_FLAMER_Unlocked = value;
		}
	}

	public bool WEAPON_PLAYER_HAND_CANNON_Unlocked
	{
		get
		{
			return _playerData.WEAPON_PLAYER_HAND_CANNON_Unlocked;
		}

		set
		{
			_playerData.WEAPON_PLAYER_HAND_CANNON_Unlocked = value;
		}
	}

	public bool WEAPON_PLAYER_MACHINE_GUN_Unlocked
	{
		get
		{
			return _playerData.WEAPON_PLAYER_MACHINE_GUN_Unlocked;
		}

		set
		{
			_playerData.WEAPON_PLAYER_MACHINE_GUN_Unlocked = value;
		}
	}

	public bool WEAPON_PLAYER_LASER_GUN_Unlocked
	{
		get
		{
			return _playerData.WEAPON_PLAYER_LASER_GUN_Unlocked;
		}

		set
		{
			_playerData.WEAPON_PLAYER_LASER_GUN_Unlocked = value;
		}
	}

	public bool WEAPON_PLAYER_SHOTGUN_Unlocked
	{
		get
		{
			return _playerData.WEAPON_PLAYER_SHOTGUN_Unlocked;
		}

		set
		{
			_playerData.WEAPON_PLAYER_SHOTGUN_Unlocked = value;
		}
	}

	public bool WEAPON_PLAYER_TESLA_GUN_Unlocked
	{
		get
		{
			return _playerData.WEAPON_PLAYER_TESLA_GUN_Unlocked;
		}

		set
		{
			_playerData.WEAPON_PLAYER_TESLA_GUN_Unlocked = value;
		}
	}

	public bool WEAPON_PLAYER_PLASMA_EMITTER_Unlocked
	{
		get
		{
			return _playerData.WEAPON_PLAYER_PLASMA_EMITTER_Unlocked;
		}

		set
		{
			_playerData.WEAPON_PLAYER_PLASMA_EMITTER_Unlocked = value;
		}
	}

	public bool WEAPON_PLAYER_RAY_GUN_Unlocked
	{
		get
		{
			return _playerData.WEAPON_PLAYER_RAY_GUN_Unlocked;
		}

		set
		{
			_playerData.WEAPON_PLAYER_RAY_GUN_Unlocked = value;
		}
	}

	public bool WEAPON_PLAYER_PULSE_CARBINE_Unlocked
	{
		get
		{
			return _playerData.WEAPON_PLAYER_PULSE_CARBINE_Unlocked;
		}

		set
		{
			_playerData.WEAPON_PLAYER_PULSE_CARBINE_Unlocked = value;
		}
	}

	public bool WEAPON_PLAYER_ENERGY_SHOTGUN_Unlocked
	{
		get
		{
			return _playerData.WEAPON_PLAYER_ENERGY_SHOTGUN_Unlocked;
		}

		set
		{
			_playerData.WEAPON_PLAYER_ENERGY_SHOTGUN_Unlocked = value;
		}
	}

	public bool AllTypeOfWeaponsUnlocked()
	{
		return  WEAPON_PLAYER_PLASMA_EMITTER_Unlocked &&
			WEAPON_PLAYER_RAY_GUN_Unlocked &&
			WEAPON_PLAYER_PULSE_CARBINE_Unlocked &&
			WEAPON_PLAYER_ENERGY_SHOTGUN_Unlocked &&
			WEAPON_PLAYER_TESLA_GUN_Unlocked &&
			WEAPON_PLAYER_SHOTGUN_Unlocked &&
			WEAPON_PLAYER_LASER_GUN_Unlocked &&
			WEAPON_PLAYER_HAND_CANNON_Unlocked &&
			WEAPON_PLAYER_FLAMER_Unlocked &&
			WEAPON_PLAYER_DEFAULT_Unlocked;
	}
        #endregion

	public bool AchievementRookieUnlocked
	{
		get
		{
			return _playerData.AchievementRookie;
		}

		set
		{
			_playerData.AchievementRookie = value;
		}
	}

	public bool AchievementHunterUnlocked
	{
		get
		{
			return _playerData.AchievementHunter;
		}

		set
		{
			_playerData.AchievementHunter = value;
		}
	}

	public bool AchievementRealPioneerUnlocked
	{
		get
		{
			return _playerData.AchievementRealPioneer;
		}

		set
		{
			_playerData.AchievementRealPioneer = value;
		}
	}

	public bool AchievementExplorerUnlocked
	{
		get
		{
			return _playerData.AchievementExplorer;
		}

		set
		{
			_playerData.AchievementExplorer = value;
		}
	}

	public bool AchievementPragmaticUnlocked
	{
		get
		{
			return _playerData.AchievementPragmatic;
		}

		set
		{
			_playerData.AchievementPragmatic = value;
		}
	}

	public int TotalKillsBosses
	{
		get
		{
			return _playerData.totalKillsBosses;
		}

		set
		{
			_playerData.totalKillsBosses = value;
		}
	}

	public bool DesertPlanetFinished
	{
		get
		{
			return _playerData.DesertPlanetFinished;
		}

		set
		{
			_playerData.DesertPlanetFinished = value;
		}
	}

	public bool JunglePlanetFinished
	{
		get
		{
			return _playerData.JunglePlanetFinished;
		}

		set
		{
			_playerData.JunglePlanetFinished = value;
		}
	}

	public bool ArcticPlanetFinished
	{
		get
		{
			return _playerData.ArcticPlanetFinished;
		}

		set
		{
			_playerData.ArcticPlanetFinished = value;
		}
	}

	public bool AllTypeOfPlanetFinished()
	{
		return DesertPlanetFinished && JunglePlanetFinished && ArcticPlanetFinished;
	}

	public bool GetFirstGooglePlayLoginAsked()
	{
		return _playerData.FirstGooglePlayLoginAsked;
	}

	public void SetFirstGooglePlayLoginAsked(bool arg)
	{
		_playerData.FirstGooglePlayLoginAsked = arg;
	}
	
	public bool GetDoNotAutomaticallyAuthGooglePlay()
	{
		return _playerData.DoNotAutomaticallyAuthGooglePlay;
	}
	
	public void SetDoNotAutomaticallyAuthGooglePlay(bool arg)
	{
		_playerData.DoNotAutomaticallyAuthGooglePlay = arg;
	}
	
	public void SetUserCancelledAutoAuthGooglePlay(bool arg)
	{
		_playerData.UserCancelledAutoAuthGooglePlay = arg;
	}
	
	public bool GetUserCancelledAutoAuthGooglePlay()
	{
		return _playerData.UserCancelledAutoAuthGooglePlay;
	}

	// difficulty //

	private float getDifficultyModifier(int level)
	{
		float difficultyModifier = (float)level / (float)_difficultyMaxedAtLevel;
		difficultyModifier = Mathf.Min(1, difficultyModifier);
		return difficultyModifier;
	}

	public int getGroupSizeIncrease(int level)
	{
		return (int)(getDifficultyModifier(level) * _maxGroupSizeIncrease);
	}

	/// player items

	public int getCoins()
	{
		return _playerData.mb_coins;
	}

	public int getGems()
	{
		return _playerData.mb_gems;
	}

	public int getCrystals()
	{
		return _playerData.mb_crystals;
	}
	public BaseBuilderData GetBaseBuilderData()
	{
		if (_playerData.baseBuilderData == null)
		{
			_playerData.baseBuilderData = new BaseBuilderData();
		}

		return _playerData.baseBuilderData;
	}

	public List<FreeChestData> GetFreeChests()
	{
		return _playerData.freeChests;
	}

	public bool IsFreeChestAvailable()
	{
		return GetFreeChests().Any(fc => !fc.isOpened && fc.GetRemainingTime() <= 0);
	}

	public int GetClosestFreeChestInSeconds()
	{
		int minRemainingTime = 0;
		foreach (var fc in GetFreeChests())
		{
			long time = fc.GetRemainingTime();
			if (!fc.isOpened && time > 0)
			{
				if (time < minRemainingTime || minRemainingTime <= 0)
				{
					minRemainingTime = (int)time;
				}
			} 
		}

		return minRemainingTime;
	}

	public int GetTotalFreeChests()
	{
		return _playerData.totalFreeChests;
	}

	public void IncreaseTotalFreeChests()
	{
		_playerData.totalFreeChests++;
	}

	public void ResetTotalFreeChests()
	{
		_playerData.totalFreeChests = 0;
	}

	public SkillIds[] getActiveSkills()
	{
		return _playerData.equippedActiveSkills;
	}

	public void setActiveSkill(int index, SkillIds id)
	{
		_playerData.equippedActiveSkills[index] = id;
	}

	public void setSoundOptions(bool sound, bool music)
	{
		_playerData.soundEnabled = sound;
		_playerData.musicEnabled = music;
		AudioManager.Instance.settingsChanged();
		savePlayerData();
	}

	public bool isSoundEnabled()
	{
		return _playerData.soundEnabled;
	}

	public bool isMusicEnabled()
	{
		return _playerData.musicEnabled;
	}
	// INPUT SETTINGS
	public ControlsType getControlsType()
	{
		return _playerData.controlsType;
	}

	public void setControlsType(ControlsType controlsType)
	{
		_playerData.controlsType = controlsType;
		savePlayerData();
		GameObject btn = GameObject.Find("IngameActionPanel");
		if (btn)
		{
			IngameActionPanel iap = btn.GetComponent<IngameActionPanel>();
			iap.updateLayout();
		}
	}

	public void addTokens(string name, int count = 1)
	{
		increasePlayerLevelItemValue(_playerData.tokens, name, count);
		if(TokensAdded != null)
		{
			TokensAdded();
		}
	}

	public void SendSkillStatusEvent()
	{
		SWRVE.EventBuilder builder = new SWRVE.EventBuilder();

		foreach (KeyValuePair<string, Skill> currentSkill in _pioneerSkills.SkillsDictionary)
		{
			Skill skill = currentSkill.Value;

			string value = "empty";

			if (!skill.IsLocked())
			{
				value = skill.CanSkillBeUpgraded() ? "upgradable" : "non_upgradable";
			}

			builder.AddParam(skill.Id, value); 
		}
		builder.AddParam("topMission", getHighestCompletedLevel() + 1);
		SWRVE.SendEvent("cards.current", builder);
	}

	public int getTokenCount(string name)
	{
		return getPlayerLevelItemValue(_playerData.tokens, name);
	}

	public PriceListSpecs getPriceListForToken(string name)
	{
		return ListConfig<PriceListSpecs, PriceListIds>.getSpecs(PriceListIds.LIST_PRICE_COMMON);
	}

	public int getAllowedItemLevel(string name)
	{
		PriceListSpecs priceList = Instance.getPriceListForToken(name);
		int itemTokens = getTokenCount(name);

		for(int itemLevel = 0; itemLevel < priceList.requiredTokens.Length; ++itemLevel)
		{
			if(itemTokens < priceList.getRequiredTokensAtLevel(itemLevel))
			{
				return itemLevel;
			}
		}

		return priceList.requiredTokens.Length;
	}

	public int getBossCoinsAmountAtCurrentLevel()
	{
		int currentLevel = getSessionLevel() + 1;
		return Mathf.RoundToInt(bossCoinRewardAtLevel.Evaluate(currentLevel));
	}
	
	[NonSerialized] CoinsValueAtPlayerLevel getCoinsValueFrequencies_cachedValue;
	[NonSerialized] int getCoinsValueFrequencies_cachedPlayerLevel;

	public CoinsValueAtPlayerLevel getCoinsValueFrequencies()
	{
		int playerLevel = getPlayerLevel();

		if (playerLevel == getCoinsValueFrequencies_cachedPlayerLevel)
		{
			return getCoinsValueFrequencies_cachedValue;
		}

		CoinsValueAtPlayerLevel currentEntry = new CoinsValueAtPlayerLevel();

		for (int i = 0; i < coinsValueAtPlayerLevels.Count; ++i)
		{
			if (playerLevel >= coinsValueAtPlayerLevels[i].PlayerLevel)
			{
				currentEntry = coinsValueAtPlayerLevels[i];
			}
			else
			{
				break;
			}
		}

		getCoinsValueFrequencies_cachedPlayerLevel = playerLevel;
		getCoinsValueFrequencies_cachedValue = currentEntry;
		
		return currentEntry;
	}

	public void countAttackButtonUse()
	{
		_sessionData.attackButtonUse++;
	}

	public int getAttackButtonUse()
	{
		return _sessionData.attackButtonUse;
	}

	public BossFightConfig getSessionBossFightConfig()
	{
		return _sessionData.bossFightConfig;
	}
	
	public void SetCustomMission(Mission mission)
	{
		_sessionData.mission = mission;
	}
	
	public void setSessionDataForLevel(int levelIndex, Mission mission, BossFightConfig bossFightConfig = null)
	{
		Random.InitState(levelIndex);
		clearSessionData();
		_sessionData.activeLevel = levelIndex;
		_sessionData.isBossLevel = isBossLevel(levelIndex);
		_sessionData.activePlanet = mission.PlanetType;
		_sessionData.levelReturnState = LevelEndState.STATE_FAILED;
		_sessionData.mission = mission;
		_sessionData.bossFightConfig = bossFightConfig;
		if (mission.PlanetType == PlanetIds.PLANET_BASE)
		{
			_sessionData.mapSize = new Vector2(_baseMapSize.x, _baseMapSize.y);
		}
		else if (_sessionData.isBossLevel)
		{
			_sessionData.mapSize = new Vector2(_bossMapSize.x, _bossMapSize.y);
		}
		else
		{
			int mapSizeX = (int)(_startingMapSize.x + (_maxMapSize.x - _startingMapSize.x) * getDifficultyModifier(levelIndex * 6));
			int mapSizeY = (int)(_startingMapSize.y + (_maxMapSize.y - _startingMapSize.y) * getDifficultyModifier(levelIndex * 6));
			if (_sessionData.mission.mapSize.x > 0 && _sessionData.mission.mapSize.y > 0)
			{
				mapSizeX = (int)_sessionData.mission.mapSize.x;
				mapSizeY = (int)_sessionData.mission.mapSize.y;
			}
			_sessionData.mapSize = new Vector2(mapSizeX, mapSizeY);
		}
	}

	private void setLiveEventSession(LiveEvent liveEvent, Mission mission, PlanetIds planetId,
		Vector2 mapSize, List<CustomLevelPiece> levelPieces, int levelSeed, float decoPercentage)
	{
		Random.InitState(1);
		clearSessionData();
		_sessionData.levelReturnState = LevelEndState.STATE_FAILED;
		_sessionData.activeLevel = 1;
		_sessionData.isBossLevel = false;
		_sessionData.isHordeSession = false;
		_sessionData.hordeLevelConfig = null;
		_sessionData.liveEvent = liveEvent;
		_sessionData.mission = mission;
		_sessionData.activePlanet = planetId;
		_sessionData.mapSize = mapSize;
		_sessionData.levelSeed = levelSeed;
		_sessionData.levelDecoPercentage = decoPercentage;
		_sessionData.mission.levelPieces = levelPieces;
	}

	public void setHordeSession(LiveEvent hordeEvent)
	{
		HordeLevelConfig hordeLevelConfig = Resources.Load<HordeLevelConfig>(hordeEvent.mapConfig);
		
		setLiveEventSession(hordeEvent, hordeMission, hordeLevelConfig.planetTypeId, hordeLevelConfig.mapSize,
			hordeLevelConfig.levelPieces, hordeLevelConfig.levelSeed, hordeLevelConfig.decoPercentage);
		_sessionData.isHordeSession = true;
		_sessionData.hordeLevelConfig = hordeLevelConfig;
	}

	public void setBossFightEventSession(LiveEvent bossFightEvent)
	{
		LiveEventLevelConfig bossFightLevelConfig = Resources.Load<LiveEventLevelConfig>(bossFightEvent.mapConfig);
		
		setLiveEventSession(bossFightEvent, bossFightMission, bossFightLevelConfig.planetTypeId, bossFightLevelConfig.mapSize,
			bossFightLevelConfig.levelPieces, bossFightLevelConfig.levelSeed, bossFightLevelConfig.decoPercentage);

		_sessionData.liveEvent.levelConfig = bossFightLevelConfig; // for rules condition
	}

	public void setLiveEventEndTimestamp(long timestamp)
	{
		_playerData.liveEventEndTimestamp = timestamp;
	}

	public void clearLiveEventsProgress()
	{
		_playerData.liveEventProgress.Clear();
	}

	public void setLiveEventProgress(int eventLevel, int rewardsWon)
	{
		for (int i = _playerData.liveEventProgress.Count; i <= eventLevel; ++i)
		{
			_playerData.liveEventProgress.Add(0);
		}
		_playerData.liveEventProgress[eventLevel] = rewardsWon;
	}

	public void setLiveEventFinished(int eventLevel)
	{
		for (int i = _playerData.liveEventProgress.Count; i <= eventLevel; ++i)
		{
			_playerData.liveEventProgress.Add(0);
		}
		_playerData.liveEventProgress[eventLevel] |= (int)LiveEventStateMask.STATE_FINISHED;
	}

	public void increaseLiveEventPlayedCount()
	{
		_playerData.liveEventPlayedCount++;
	}

	public void resetLiveEventPlayedCount()
	{
		_playerData.liveEventPlayedCount = 0;
	}

	public void increaseTournament1stPlaceCount()
	{
		_playerData.tournament1stPlaceCount++;
	}

	public int getTournament1stPlaceCount()
	{
		return _playerData.tournament1stPlaceCount;
	}

	public int getLiveEventProgress(int eventLevel)
	{
		if (eventLevel < 0 || eventLevel >= _playerData.liveEventProgress.Count)
		{
			return 0;
		}
		return (_playerData.liveEventProgress[eventLevel] & (int)LiveEventStateMask.STATE_REWARD_MASK);
	}

	public long getLiveEventEndTimestamp()
	{
		return _playerData.liveEventEndTimestamp;
	}

	public int getLiveEventPlayedCount()
	{
		return _playerData.liveEventPlayedCount;
	}

	public long getLiveEventNotificationTimestamp()
	{
		return _playerData.liveEventNotificationTimestamp;
	}

	public void setLiveEventNotificationTimestamp(long notificationTimestamp)
	{
		_playerData.liveEventNotificationTimestamp = notificationTimestamp;
	}

	public void setLiveEventBestTime(float time, int eventLevel)
	{
		for (int i = _playerData.liveEventBestTimes.Count; i <= eventLevel; ++i)
		{
			_playerData.liveEventBestTimes.Add(-1.0f);
		}
		_playerData.liveEventBestTimes[eventLevel] = time;
	}

	public void clearLastLiveEventTournamentsResults()
	{
		_playerData.lastLiveEventTournamentsResults.Clear();
	}

	public void setLastLiveEventTournamentResult(int tournamentId, int eventLevel, int playerPosition,
		int playerScore)
	{
		for (int i = _playerData.lastLiveEventTournamentsResults.Count; i <= eventLevel; ++i)
		{
			_playerData.lastLiveEventTournamentsResults.Add(new PlayerData.LastTournamentResult());
		}

		PlayerData.LastTournamentResult result =
			new PlayerData.LastTournamentResult(tournamentId, eventLevel, playerPosition, playerScore);
		_playerData.lastLiveEventTournamentsResults[eventLevel] = result;
	}

	public PlayerData.LastTournamentResult getLastLiveEventTournamentResult(int eventLevel)
	{
		if (eventLevel < 0 || eventLevel >= _playerData.lastLiveEventTournamentsResults.Count)
		{
			return new PlayerData.LastTournamentResult();
		}

		return _playerData.lastLiveEventTournamentsResults[eventLevel];
	}

	public List<PlayerData.LastTournamentResult> getLastLiveEventTournamentsResults()
	{
		return _playerData.lastLiveEventTournamentsResults;
	}

	public void clearLiveEventBestTimes()
	{
		_playerData.liveEventBestTimes.Clear();
	}

	public float getLiveEventBestTime(int eventLevel)
	{
		return (eventLevel >= _playerData.liveEventBestTimes.Count()
			? (-1.0f)
			: _playerData.liveEventBestTimes[eventLevel]);
	}

	public long getLastTournamentEndTimestamp()
	{
		return _playerData.lastTournamentEndTimestamp;
	}

	public void setLastTournamentEndTimestamp(long tournamentEndTime)
	{
		_playerData.lastTournamentEndTimestamp = tournamentEndTime;
	}

	public bool isHordeSession()
	{
		return _sessionData.isHordeSession;
	}

	public bool isLiveEventFinished(int eventLevel)
	{
		if (eventLevel < 0 || eventLevel >= _playerData.liveEventProgress.Count)
		{
			return false;
		}
		return ((_playerData.liveEventProgress[eventLevel] & (int)LiveEventStateMask.STATE_FINISHED) > 0);
	}

	public bool isCurrentlyPlayedLiveEventFinished()
	{
		return isLiveEventFinished(getSessionLiveEvent().eventLevel);
	}

	public bool isLiveEventSession()
	{
		return _sessionData.liveEvent != null;
	}

	public LiveEvent getSessionLiveEvent()
	{
		return _sessionData.liveEvent;
	}

	public HordeLevelConfig getHordeSessionLevelConfig()
	{
		return _sessionData.hordeLevelConfig;
	}
	
	public void startFirstLevel()
	{
		setSessionDataForLevel(0, getCampaign().GetFirstMission(), null);

		setActiveSkill(0, SkillIds.PLAYER_SKILL_GRENADE);
		setActiveSkill(1, SkillIds.PLAYER_SKILL_TURRET_BASIC);
		Instance.AddBoughtSkillId(getSkills().AssaultRifle.Id);
		Instance.AddBoughtSkillId(getSkills().Grenade.Id);
		Instance.AddBoughtSkillId(getSkills().HealthPack.Id);
		Instance.AddBoughtSkillId(getSkills().Turret.Id);

		TransitionManager.Instance.transitionTo("Game");

		savePlayerData();
	}

	public bool isBossLevel(int levelIndex)
	{
		return _galaxyCampaign.IsBossFight(levelIndex + 1);
	}

	public bool isBossLevel()
	{
		return _sessionData.isBossLevel;
	}

	public Vector2 getSessionMapSize()
	{
		return _sessionData.mapSize;
	}

	public void recordItemUsed(int skillIndex)
	{
		_playerData.usedItems++;
		switch(skillIndex)
		{
			case 0: _sessionData.skillIndex0ButtomUse++; break;
			case 1: _sessionData.skillIndex1ButtomUse++; break;
			case 2: _sessionData.skillIndex2ButtomUse++; break;
		}
	}

	public int getItemUsed(int skillIndex)
	{
		switch(skillIndex)
		{
			case 0: return _sessionData.skillIndex0ButtomUse;
			case 1: return _sessionData.skillIndex1ButtomUse;
			case 2: return _sessionData.skillIndex2ButtomUse;
			default: return 0;
		}
	}

	public void recordRobotDeath()
	{
		if(_sessionData.withoutRobotDeath)
		{
			_sessionData.withoutRobotDeath = false;
		}
	}

	public bool isWithoutRobotDeath()
	{
		return _sessionData.withoutRobotDeath;
	}

	public void recordOverheat()
	{
		if(_sessionData.withoutOverheat)
		{
			_sessionData.withoutOverheat = false;
		}
	}

	public bool isWithoutOverheat()
	{
		return _sessionData.withoutOverheat;
	}

	public void recordRevive()
	{
		_sessionData.revives++;
	}

	public int getRevives()
	{
		return _sessionData.revives;
	}

	public void recordShootFromGun()
	{
		if(_sessionData.withoutShootingFromGun)
		{
			_sessionData.withoutShootingFromGun = false;
		}
	}

	public bool isWithoutShootingFromGun()
	{
		return _sessionData.withoutShootingFromGun;
	}

	public void recordDeath()
	{
		_playerData.totalDeaths++;
	}

	public int getTotalDeaths()
	{
		return _playerData.totalDeaths;
	}

	public float getRemainingIntervalModifier(int level)
	{
		return 1.0f - (getDifficultyModifier(level) * _maxIntervalReduction);
	}

	public float getObjectiveDurationModifier(int level)
	{
		return 1.0f + (getDifficultyModifier(level) * _maxDurationIncrease);
	}
	
	public int GetFailureCountInCurrentMission()
	{
		return _sessionData.failureCountInCurrentMission;
	}
	
	public void IncrementFailureCountInCurrentMission()
	{
		_sessionData.failureCountInCurrentMission++;
	}
	
	public void ResetFailureCountInCurrentMission()
	{
		_sessionData.failureCountInCurrentMission = 0;
	}
	
	public void addGems(int amount, string sourceWhere, bool sendCurrencyGivenEvent = true)
	{
		if (amount > 0 && _playerData.mb_gems + amount < _playerData.mb_gems)
		{
			return;
		}
		
		_playerData.mb_gems += amount;
		
		if (amount > 0)
		{
			_playerData.mb_totalGems += amount;

			if (sendCurrencyGivenEvent)
			{
				TrophiesManager.AddListTrophyProgress(
					getTrophies().CollectSomethingTrophies,
					amount,
					new Dictionary<string, string> {{"ITEM", "GEMS"}});

				SWRVE.SendCurrencyGiven("HC", amount, sourceWhere, getHighestCompletedLevel() + 1);
			}
		}

		_sessionData.collectedGemCount += amount;

		if (GemsAmountChanged != null)
		{
			GemsAmountChanged(amount);
		}
	}
	
	public void SetPlayerBloodVisible(bool state)
	{
		_playerData.PlayerBloodVisible = state;
	}

	public bool GetPlayerBloodVisible()
	{
		return _playerData.PlayerBloodVisible;
	}

	public void SetMsxVolume(float amount)
	{
		_playerData.MsxVolume = Mathf.Clamp01(amount);
	}

	public float GetMsxVolume()
	{
		return _playerData.MsxVolume;
	}

	public void SetSfxVolume(float amount)
	{
		_playerData.SfxVolume = Mathf.Clamp01(amount);
	}

	public float GetSfxVolume()
	{
		return _playerData.SfxVolume;
	}

	public void addCoins(int amount, string sourceWhere, bool sendCurrencyGivenEvent = true)
	{
		if (amount > 0 && _playerData.mb_coins + amount < _playerData.mb_coins)
		{
			return;
		}
		
		_playerData.mb_coins += amount;
		
		if (amount > 0)
		{
			_playerData.mb_totalCoins += amount;

			if (sendCurrencyGivenEvent)
			{
				TrophiesManager.AddListTrophyProgress(
					getTrophies().CollectSomethingTrophies,
					amount,
					new Dictionary<string, string> {{"ITEM", "COINS"}});

				SWRVE.SendCurrencyGiven("SC", amount, sourceWhere, getHighestCompletedLevel() + 1);
			}
		}

		_sessionData.collectedCoinCount += amount;

		if (CoinsAmountChanged != null)
		{
			CoinsAmountChanged(amount);
		}
	}

	public void spendGems(int amount)
	{
		_playerData.mb_gems -= amount;
		
		if(amount > 0)
		{
			TrophiesManager.AddListTrophyProgress(
				getTrophies().SpendSomethingTrophies,
				amount,
				new Dictionary<string, string> {{"ITEM", "GEMS"}});
		}
		
		if(GemsAmountChanged != null)
		{
			GemsAmountChanged(-amount);
		}
	}

	public void spendCoins(int amount)
	{
		_playerData.mb_coins -= amount;
		
		if(amount > 0)
		{
			TrophiesManager.AddListTrophyProgress(
				getTrophies().SpendSomethingTrophies,
				amount,
				new Dictionary<string, string> {{"ITEM", "COINS"}});
		}
		
		if(CoinsAmountChanged != null)
		{
			CoinsAmountChanged(-amount);
		}
	}

	public void notEnoughCoinsForPurchase(int lackOfCoins)
	{
		if(NotEnoughCoins != null)
		{
			NotEnoughCoins(lackOfCoins);
		}
	}

	public void notEnoughGemsForPurchase(int lackOfGems)
	{
		if(NotEnoughGems != null)
		{
			Debug.Log("dev--钻石不足");
			NotEnoughGems(lackOfGems);
		}
	}

	public int getSpendGems()
	{
		return _playerData.mb_totalGems - _playerData.mb_gems;
	}

	public int getSpendCoins()
	{
		return _playerData.mb_totalCoins - _playerData.mb_coins;
	}

	public void spendCrystals(int crystalsToSpend)
	{
		_playerData.mb_crystals -= crystalsToSpend;
	}

	public int getSpendCrystals()
	{
		return _playerData.mb_totalCrystals - _playerData.mb_crystals;
	}

	public void resetCrystals()
	{
		_playerData.mb_crystals = 0;
		_playerData.mb_totalCrystals = 0;

		_sessionData.collectedCrystalCount = 0;
	}

	public void addCrystals(int crystals, string sourceWhere)
	{
		if (crystals > 0 && _playerData.mb_crystals + crystals < _playerData.mb_crystals)
		{
			return;
		}
		
		_playerData.mb_crystals += crystals;
		
		if(crystals > 0)
		{
			_playerData.mb_totalCrystals += crystals;
			
			if(crystals > 0)
			{
				TrophiesManager.AddListTrophyProgress(
					getTrophies().CollectSomethingTrophies,
					crystals,
					new Dictionary<string, string> {{"ITEM", "CRYSTALS"}});
			}
		}

		_sessionData.collectedCrystalCount += crystals;

		SWRVE.EventBuilder builder = new SWRVE.EventBuilder();
		builder.AddParam("currency", "Crystals");
		builder.AddParam("amount", crystals);
		builder.AddParam("source", sourceWhere);
		builder.AddParam("topMission", getHighestCompletedLevel() + 1);
		SWRVE.SendEvent("economy.currencyGiven", builder);
	}

	public void increaseEarnedStars()
	{
		_sessionData.earnedStars++;
	}

	public int getEarnedStars()
	{
		return _sessionData.earnedStars;
	}

	public void addXp(int xp)
	{
		int startLevel = getPlayerLevel();
		int toLevelUp = GetExperienceToLevel(startLevel + 1);
		int restXp = _playerData.mb_xpRest + xp;
		while(restXp >= toLevelUp)
		{
			_playerData.mb_level++;
			restXp -= toLevelUp;
			toLevelUp = GetExperienceToLevel(_playerData.mb_level + 1);
		}
		_playerData.mb_xpRest = restXp;
		if(startLevel != _playerData.mb_level)
		{
			if(PlayerLevelChanged != null)
			{
				PlayerLevelChanged();
			}
			Dictionary<string, string> eventValues = new Dictionary<string, string>();
			eventValues.Add("af_level", _playerData.mb_level.ToString());
			AppsFlyerIntegration.TrackEvent("af_level_achieved", eventValues);
			if ( _playerData.mb_level == 5 || _playerData.mb_level == 10 || _playerData.mb_level == 15 || _playerData.mb_level == 20 )
				AppsFlyerIntegration.TrackEvent("af_level_" + _playerData.mb_level, null);
		}

		if (PlayerXpChanged != null)
		{
			PlayerXpChanged();
		}
	}

	public int GetExperienceToLevel(int level, bool oneLevelUp = true, int fromLevel = -1)
	{
		const int firstLevelExperience = 2;

		if(level < firstLevelExperience)
		{
			return 0;
		}

		int startLevel = getPlayerLevel() - firstLevelExperience;
		int targetLevel = level - firstLevelExperience;
		
		int expResult = 0;

		if (oneLevelUp)
		{
			startLevel = targetLevel - 1;
		}

		if (!oneLevelUp && fromLevel > 0 && fromLevel < level)
		{
			startLevel = fromLevel - firstLevelExperience;
		}

		for (int i = 1; i <= targetLevel - startLevel; ++i)
		{
			if (startLevel + i < _PlayerExperience.Length)
			{
				expResult += _PlayerExperience[startLevel + i];
			}
			else
			{
				expResult += _PlayerExperience[_PlayerExperience.Length - 1];
			}
		}

		return expResult;
	}

	private void initPlayerRankRewards()
	{
		if(_playerRankPointsThresholds == null)
		{
			initPlayerRankPointsThresholds();
		}
		_playerRankRewards = new List<CustomReward>();
		for(int i = 1; i <= _playerRankPointsThresholds.Length; ++i)
		{
			string rewardId = (i < 10 ? "RankReward_0" : "RankReward_");
			rewardId += i;
			string rewardName = SWRVE.GetResourceAttribute("Ranks", rewardId, string.Empty);
			if(rewardName == string.Empty)
			{
				break;
			}

			_playerRankRewards.Add(new CustomReward(rewardName));
		}
	}

	public CustomReward getPlayerRankReward(int rankLevel, bool checkPlayerRankLevel = true)
	{
		if(_playerRankRewards == null)
		{
			initPlayerRankRewards();
		}
		if(rankLevel <= 0 || rankLevel > _playerRankRewards.Count)
		{
			return new CustomReward();
		}

		CustomReward result = _playerRankRewards[rankLevel - 1];
		if(result.rewardType == RewardType.REWARD_SKILL)
		{
			if(!checkPlayerRankLevel || rankLevel > getPlayerRankLevel())
			{
				SkillSpecs skill = ListConfig<SkillSpecs, SkillIds>.getSpecs(ListConfig<SkillSpecs, SkillIds>.getIdByName(result.rewardName));
				if(!skill.skill.IsLocked())
				{
					int skillTransformedIntoGems = (int)(skill.skill.BuyCost * 0.125f);
					result = new CustomReward(skillTransformedIntoGems + " GEMS");
				}
			}
		}

		return result;
	}

	private void initPlayerRankPointsThresholds()
	{
		_playerRankPointsThresholds = Utils.getArrayOfIntsFromString(
			SWRVE.GetResourceAttribute("Ranks", "RankPointsThresholds", "50, 500, 2500, 7500, 15000, 30000, 45000"));
	}

	public int getRankPointsToLevel(int rankLevel)
	{ 
		if(_playerRankPointsThresholds == null)
		{
			initPlayerRankPointsThresholds();
		}
		if(rankLevel > _playerRankPointsThresholds.Length)
		{
			return int.MaxValue;
		}
		if(rankLevel <= 0)
		{
			return 0;
		}
		return _playerRankPointsThresholds[rankLevel - 1];
	}

	public void addPlayerRankPoints(int rankPoints)
	{
		if(_playerData.rankLevel >= getPlayerMaxRankLevel())
		{
			return;
		}

		_playerData.rankPoints += rankPoints;
		_playerData.totalRankPoints += rankPoints;

		int startRankLevel = _playerData.rankLevel;
		int rankPointsToRankUp = getRankPointsToLevel(_playerData.rankLevel + 1);
		while(_playerData.rankPoints >= rankPointsToRankUp)
		{
			_playerData.rankLevel++;
			_playerData.rankPoints -= rankPointsToRankUp;
			rankPointsToRankUp = getRankPointsToLevel(_playerData.rankLevel + 1);
		}
		if(_playerData.rankLevel >= getPlayerMaxRankLevel())
		{
			_playerData.totalRankPoints -= _playerData.rankPoints;
			_playerData.rankPoints = 0;
		}

		if(startRankLevel != _playerData.rankLevel)
		{
			TrophiesManager.SetListTrophyProgress(instance.getTrophies().AdvanceInEventsTrophies, _playerData.rankLevel);
			sendChangedRankEvent(startRankLevel);
		}
	}

	private void sendChangedRankEvent(int prevRank)
	{
		SWRVE.EventBuilder builder = new SWRVE.EventBuilder();
		builder.AddParam("action", "rankUp");
		builder.AddParam("newRanking", _playerData.rankLevel);
		builder.AddParam("playerLevel", Instance.getPlayerLevel());
		builder.AddParam("previousRanking", prevRank);
		builder.AddParam("topMission", Instance.getHighestCompletedLevel() + 1);
		SWRVE.SendEvent("player.changedRank", builder);
		Dictionary<string, string> eventValues = new Dictionary<string, string>();
		eventValues.Add("af_level", (_playerData.rankLevel + 1).ToString());
		AppsFlyerIntegration.TrackEvent("online_rank", eventValues);
	}

	public int getPlayerRankPoints()
	{
		return _playerData.rankPoints;
	}

	public int getPlayerTotalRankPoints()
	{
		return _playerData.totalRankPoints;
	}

	public int getPlayerRankLevel()
	{
		return _playerData.rankLevel;
	}

	public int getPlayerMaxRankLevel()
	{
		return _ranks.Length - 1;
	}

	public bool shouldShowRankUpPopup()
	{
		return _playerData.rankRewardGiven < _playerData.rankLevel;
	}

	public void setRobotTier(int tierLevel)
	{
		if(tierLevel == 2)
		{
			getBaseController().AddBuildingAtLevel(BaseBuildingType.BUILDING_STANDARD_E, 4, false);
		}
		else if(tierLevel == 3)
		{
			getBaseController().AddBuildingAtLevel(BaseBuildingType.BUILDING_STANDARD_E, 5, false);
		}
	}

	public void setPlayerArmourTier(int tierLevel)
	{
		if(tierLevel == 2)
		{
			getBaseController().AddBuildingAtLevel(BaseBuildingType.BUILDING_STANDARD_A, 4, false);
		}
		else if(tierLevel == 3)
		{
			getBaseController().AddBuildingAtLevel(BaseBuildingType.BUILDING_STANDARD_A, 5, false);
		}
	}

	public string getPlayerRankName(int rankLevel)
	{
		rankLevel = Mathf.Min(rankLevel, _ranks.Length - 1);
		return _ranks[rankLevel].rankName;
	}

	public string getPlayerRankIconPath(int rankLevel)
	{
		rankLevel = Mathf.Min(rankLevel, _ranks.Length - 1);
		return _ranks[rankLevel].rankIconPath;
	}

	public string getPlayerRankSmallIconPath(int rankLevel)
	{
		return getPlayerRankIconPath(rankLevel) + "_s";
	}
	
	public long ShopTokenTimestamp
	{
		get
		{ 
			return _playerData.shopTokenTimestamp;
		}

		set
		{
			_playerData.shopTokenTimestamp = value;
		}
	}

	public List<string> ShopAvailableTokens
	{
		get
		{
			return _playerData.shopAvailableTokens;
		}

		set
		{
			_playerData.shopAvailableTokens = value;
		}
	}

	public long ShopFreeCoinsClaimTimestamp
	{
		get
		{
			return _playerData.shopFreeCoinsClaimTimestamp;
		}

		set
		{
			_playerData.shopFreeCoinsClaimTimestamp = value;
		}
	}
	
	public long ShopFreeGemsClaimTimestamp
	{
		get
		{
			return _playerData.shopFreeGemsClaimTimestamp;
		}

		set
		{
			_playerData.shopFreeGemsClaimTimestamp = value;
		}
	}

	public long ShopRewardedVideoCoinsTimestamp
	{
		get
		{
			return _playerData.shopRewardedVideoCoinsTimestamp;
		}

		set
		{
			_playerData.shopRewardedVideoCoinsTimestamp = value;
		}
	}
	
	public long ShopRewardedVideoGemsTimestamp
	{
		get
		{
			return _playerData.shopRewardedVideoGemsTimestamp;
		}

		set
		{
			_playerData.shopRewardedVideoGemsTimestamp = value;
		}
	}

	public int ShopFreeCoinsClaimedCount
	{
		get
		{
			return _playerData.shopFreeCoinsClaimedCount;
		}
		
		set
		{
			_playerData.shopFreeCoinsClaimedCount = value;
		}
	}
	
	public int ShopFreeGemsClaimedCount
	{
		get
		{
			return _playerData.shopFreeGemsClaimedCount;
		}
		
		set
		{
			_playerData.shopFreeGemsClaimedCount = value;
		}
	}

	public void unlockAllActiveSkills()
	{
		_unlockAllActiveSkills = true;
	}

	public int getSkillLevel(string skillId)
	{
		return getPlayerLevelItemValue(_playerData.skills, skillId);
	}

	public int getTotalCollectedCoins()
	{
		return _playerData.mb_totalCoins;
	}

	public int getRemainingXpToLevelUp()
	{
		return GetExperienceToLevel(getPlayerLevel() + 1) - _playerData.mb_xpRest;
	}

	public float getPlayerLevelProgress()
	{
		int level = getPlayerLevel();
		return (float)_playerData.mb_xpRest / (float)GetExperienceToLevel(level + 1);
	}

	public float getPlayerLevelProgressAfterAdd(int xp, int startLevel, int startRestXp)
	{
		int endLevel = getPlayerLevelAfterAdd(xp, startLevel, startRestXp);
		return (float)getPlayerRestXPAfterAdd(xp, startLevel, startRestXp) / (float)GetExperienceToLevel(endLevel + 1);
	}

	public int getPlayerXp()
	{
		return _playerData.mb_xpRest;
	}

	public int getPlayerLevel()
	{
		return _playerData.mb_level;
	}

	public int getPlayerLevelAfterAdd(int xp, int startLevel, int prevXPRest)
	{
		int endLevel = startLevel;

		int toLevelUp = GetExperienceToLevel(startLevel + 1);
		int restXp = prevXPRest + xp;
		while(restXp >= toLevelUp)
		{
			endLevel++;
			restXp -= toLevelUp;
			toLevelUp = GetExperienceToLevel(endLevel + 1);
		}
		return endLevel;
	}

	public int getPlayerRestXPAfterAdd(int xp, int startLevel, int prevXPRest)
	{
		int endLevel = startLevel;

		int toLevelUp = GetExperienceToLevel(startLevel + 1);
		int restXp = prevXPRest + xp;
		while(restXp >= toLevelUp)
		{
			endLevel++;
			restXp -= toLevelUp;
			toLevelUp = GetExperienceToLevel(endLevel + 1);
		}

		return restXp;
	}

	public void setPlayerLevelRewardGiven(int value)
	{
		_playerData.levelRewardGiven = value;
	}

	public int getPlayerLevelRewardGiven()
	{
		return _playerData.levelRewardGiven;
	}

	public void setPlayerRankRewardGiven(int value)
	{
		_playerData.rankRewardGiven = value;
	}

	public int getPlayerRankRewardGiven()
	{
		return _playerData.rankRewardGiven;
	}

	public void increaseSkillLevel(string skillId, int addedLevelsAmount = 1)
	{
		increasePlayerLevelItemValue(_playerData.skills, skillId, addedLevelsAmount);
		TrophiesManager.SetListTrophyProgress(
			Instance.getTrophies().LevelUpItemsTrophies,
			getPlayerLevelItemValue(_playerData.skills, skillId) + 1,
			new Dictionary<string, string> {{"ID", skillId}});
		
		if(SkillUpgraded != null)
		{
			SkillUpgraded();
		}
	}

	public PioneerSkills getSkills()
	{
		return _pioneerSkills;
	}

	public GalaxyCampaign getCampaign()
	{
		return _galaxyCampaign;
	}

	public float getSkillValue(string skillId, int levelOffset = 0, SkillUpgradeType upgradeType = null)
	{
		Skill skill = _pioneerSkills.SkillsDictionary[skillId];
		if(upgradeType == null)
		{
			upgradeType = skill.SkillUpgrades.First().Key;
		}
		return skill.GetSkillValue(upgradeType, getSkillLevel(skillId) + levelOffset);
	}

	public PioneerTrophies getTrophies()
	{
		return _pioneerTrophies;
	}

	public Skill GetRewardUnlockedByTrophies(TrophyTier tier)
	{
		int currentValue = FinishedTrophiesAmount[tier];
		return _pioneerTrophies.rewardsForCollection.ToList().Find(x => x.tier.Equals(tier) && x.amount <= currentValue && x.skill.IsLocked()).skill;
	}

	public int GetAmountOfTrophiesToUnlockedSkill(Skill skill)
	{
		return _pioneerTrophies.rewardsForCollection.ToList().Find(x => x.skill.Equals(skill)).amount;
	}
	
	public int getHighestCompletedLevel()
	{
		return _playerData.highestCompletedLevelIndex;
	}

	public int getUsedItemsCount()
	{
		return _playerData.usedItems;
	}

	public int getTotalKillCount()
	{
		return _playerData.totalKills;
	}

	public int getTotalMissionNo()
	{
		return _playerData.totalMissionNo;
	}

	public void setTotalMissionNo()
	{
		_playerData.totalMissionNo++;
	}

	// session //

	public int getSessionLevel()
	{
		return _sessionData.activeLevel;
	}

	public int getSessionLevelSeed()
	{
		return (_sessionData.levelSeed < 0 ? getSessionLevel() : _sessionData.levelSeed);
	}

	public float getSessionLevelDecoPercentage()
	{
		return _sessionData.levelDecoPercentage;
	}

	public PlanetIds getSessionPlanet()
	{
		return _sessionData.activePlanet;
	}

	public float getSessionLength()
	{
		return Time.time - _sessionData.startTimestamp;
	}

	public int getSessionKillCount()
	{
		return _sessionData.enemyKillCount;
	}

	public void resetSessionKillCount()
	{
		_sessionData.enemyKillCount = 0;
	}

	public void IncreaseEnemySpawnCount()
	{
		_sessionData.enemySpawnCount++;
	}

	public void DecreaseEnemySpawnCount()
	{
		_sessionData.enemySpawnCount--;
	}
	
	public int GetSessionEnemySpawnCount()
	{
		return _sessionData.enemySpawnCount;
	}

	public int getSessionCoinCount()
	{
		return _sessionData.collectedCoinCount;
	}

	public int getSessionCrystalCount()
	{
		return _sessionData.collectedCrystalCount;
	}

	public int getSessionGemCount()
	{
		return _sessionData.collectedGemCount;
	}

	public int getSessionGhostCount()
	{
		return _sessionData.playerGhosts.Count;
	}

	public List<SessionPlayerGhostData> getSessionsGhostData()
	{
		return _sessionData.playerGhosts;
	}

	public void addSessionGhost(string name, int level)
	{
		_sessionData.playerGhosts.Add(new SessionPlayerGhostData(name, level));
	}

	public int getXpForTime(float time)
	{
		if(time < 10)
		{
			return 0;
		}
		int resultXp = (int)(_xpStartingValue - time * _xpLostPerSecond);
		if(resultXp < 0)
		{
			return 0;
		}
		return resultXp;
	}

	public bool getSessionArtifactCollected()
	{
		return _sessionData.artifactCollected;
	}

	public void setSessionArtifactCollected()
	{
		_sessionData.artifactCollected = true;
	}

	public int getSessionEnemyXp()
	{
		return _sessionData.enemyXpAmount;
	}

	public int getSessionEnemyCoins()
	{
		return _sessionData.enemyCoinsAmount;
	}

	public int getSessionMandatoryObjectivesXp()
	{
		return _sessionData.mandatoryObjectivesXpAmount;
	}
	
	public string getSessionGoblinStatus()
	{
		return _sessionData.goblinStatus;
	}

	public int getSessionMandatoryObjectivesCoins()
	{
		return _sessionData.mandatoryObjectivesCoinsAmount;
	}

	public int getSessionOptionalObjectivesXp()
	{
		return _sessionData.optionalObjectivesXpAmount;
	}

	public int getSessionOptionalObjectivesCoins()
	{
		return _sessionData.optionalObjectivesCoinsAmount;
	}

	public float getDamageDifficultyMultiplier()
	{
		return 1.0f + getDifficultyCurveMultiplier() * _difficultyManager.GetDamageCurveMultiplier();
	}

	public float getHealthDifficultyMultiplier()
	{
		return 1.0f + getDifficultyCurveMultiplier() * _difficultyManager.GetHealthCurveMultiplier();
	}

	public float getDifficultyCurveMultiplier()
	{
		int currentLevel = getSessionLevel() + 1;
		return _difficultyManager.getDifficultyCurveValue(currentLevel) + Instance.GetDifficultyData().GetPerformanceDifficultyModifier(currentLevel);
	}

	public void setLowestHealthPercentage(float currentHealth)
	{
		_sessionData.lowestPlayerHealthPercentage = currentHealth;
	}

	public float getLowestHealthPercentage()
	{
		return _sessionData.lowestPlayerHealthPercentage;
	}

	public float finalPlayerHealthPercentage { get; set; }
	public void SetPlayerHealthAtTheEndOfMission(float fianlHeakth)
	{
		finalPlayerHealthPercentage = fianlHeakth;
	}

	public float GetPlayerHealthPercentage()
	{
		return finalPlayerHealthPercentage;
	}
	
	public WeaponSpecs getActiveWeapon()
	{
		return ListConfig<WeaponSpecs, WeaponIds>.getSpecs(_playerData.activeWeapon);
	}

	public void setActiveWeapon(WeaponIds curActiveWeapon)
	{
		_playerData.activeWeapon = curActiveWeapon;
	}

	/// recorders ///

	public void recordKill(EnemyIds id, GameObject enemyObject)
	{
		if(id != EnemyIds.ENEMY_NONE && id != EnemyIds.ENEMY_GOBLIN)
		{
			EliteEnemyHandler eliteHandler = enemyObject.GetComponent<EliteEnemyHandler>();
			BossEnemyHandler bossHandler = enemyObject.GetComponent<BossEnemyHandler>();
			if(!eliteHandler && !bossHandler)
			{
				_sessionData.enemyXpAmount += ListConfig<EnemySpecs, EnemyIds>.getSpecs(id).xp + Mathf.RoundToInt(ListConfig<EnemySpecs, EnemyIds>.getSpecs(id).expCurve.Evaluate(Instance.getPlayerLevel()));
			}

			_sessionData.enemyKillCount++;
			_playerData.totalKills++;

			increasePlayerLevelItemValue(_playerData.killCounts, id, 1);

			var trophyTotalKills = instance.getTrophies().SoManyKills;

			if (_sessionData.enemyKillCount == 200)
				TrophiesManager.SetTrophyProgressToCompleted(trophyTotalKills);
		}
	}

	public void recordGoblinKill(int exp = 0)
	{
		_sessionData.enemyXpAmount += exp;
	}

	public void setGoblinStatus(string status = "empty")
	{
		_sessionData.goblinStatus = status;
	}

	// return true if a first time was sent //
	public bool recordObjectiveComplete(int exp, int optionalObjectiveIndex = -1)
	{
		if(optionalObjectiveIndex < 0 && !isLevelCompleted(_sessionData.activeLevel))
		{
			_sessionData.mandatoryObjectivesXpAmount += exp;
			return true;
		}

		if(optionalObjectiveIndex >= 0 && !isOptionalObjectiveOnMissionCompleted(_sessionData.activeLevel, optionalObjectiveIndex))
		{
			_sessionData.optionalObjectivesXpAmount += exp;
			return true;
		}

		return false;
	}

	public void recordCollectible(GameCurrency currency, int amount, CoinsSources coinSource)
	{
		if(currency == GameCurrency.COINS)
		{
			switch(coinSource)
			{
			case CoinsSources.SOURCE_OBJECTIVE:
				_sessionData.mandatoryObjectivesCoinsAmount += amount;
				break;
			case CoinsSources.SOURCE_BONUS_OBJECTIVE:
				_sessionData.optionalObjectivesCoinsAmount += amount;
				break;
			case CoinsSources.SOURCE_ENEMY:
				_sessionData.enemyCoinsAmount += amount;
				break;
			}
		}
		else if(currency == GameCurrency.GEMS)
		{
			_sessionData.collectedGemCount += amount;
		}
	}

	public void sessionStarted()
	{
		_sessionData.startTimestamp = Time.time;
		_sessionData.clearCounts();
		string[] skillsString = new string[4];
		for (int i = 0; i < 4; i++)
		{
			skillsString[i] = SkillIds.PLAYER_SKILL_NONE.ToString();
		}
		for(int i = 0; i < _playerData.equippedActiveSkills.Length; i++)
		{
			skillsString[i] = _playerData.equippedActiveSkills[i].ToString();
		}
	}

	public Mission GetCurrentMission()
	{
		return _sessionData.mission;
	}

	public int GetLastCinematicSector()
	{
		return Mathf.Max(_playerData.lastCinematicSector, 1);
	}

	public void SetLastCinematicSector(int sectorIndex)
	{
		_playerData.lastCinematicSector = sectorIndex;
	}
	
	public void levelCompleted()
	{
		_sessionData.levelReturnState = LevelEndState.STATE_SUCCESS;
		savePlayerData();
	}

	public void setCompletedLevels(int count)
	{
		for(int i = 0; i < count; i++)
		{
			setLevelAsCompleted(i);
		}
		savePlayerData();
	}

	public void clearSessionData()
	{
		CompletedCurrentLevelFirstTime = false;
		_sessionData.reset();
		ListConfig<EnemySpecs, EnemyIds>.clearPools();
		ListConfig<WeaponSpecs, WeaponIds>.clearPools();
		ListConfig<PoolSpecs, PoolIds>.clearPools();
		ListConfig<SkillSpecs, SkillIds>.clearPools();
	}

	public int isSkillActive(SkillIds id)
	{
		for(int i = 0; i < _playerData.equippedActiveSkills.Length; i++)
		{
			if(_playerData.equippedActiveSkills[i] == id)
			{
				return i;
			}
		}
		return -1;
	}

	public bool isLevelCompleted(int levelIndex)
	{
		return (_playerData.highestCompletedLevelIndex >= levelIndex);
	}

	public bool isLevelAvailable(int levelIndex)
	{
		//allow unlock only for the current highest mission
		int currentMissionId = _galaxyCampaign.GetPlayerCurrentMissionNumber();
		int highestUnlockedMission = currentMissionId - 1; //GetPlayerCurrentMissionNumber return playerMissionProgressNumber+1
		return (levelIndex <= highestUnlockedMission);
	}

	public void setLevelAsCompleted(int levelIndex)
	{
		CompletedCurrentLevelFirstTime = false;

		if(levelIndex > getHighestCompletedLevel())
		{
			_playerData.highestCompletedLevelIndex = levelIndex;
			CompletedCurrentLevelFirstTime = true;
		}
		while(levelIndex >= _playerData.completedObjectives.Count)
		{
			_playerData.completedObjectives.Add(0);
		}
		if (CompletedCurrentLevelFirstTime)
		{
			TrophiesManager.SetListTrophyProgress(
				Instance.getTrophies().ReachPlanetTrophies,
				levelIndex + 2);
		}
	}

	public bool isOptionalObjectiveOnMissionCompleted(int missionIndex, int objectiveIndex)
	{
		if(_playerData.completedObjectives.Count <= missionIndex)
		{
			return false;
		}
		return ((int)_playerData.completedObjectives[missionIndex] & (1 << objectiveIndex)) == (1 << objectiveIndex);
	}

	public void setOptionalObjectiveOnMissionAsCompleted(int missionIndex, int objectiveIndex)
	{
		while(missionIndex >= _playerData.completedObjectives.Count)
		{
			_playerData.completedObjectives.Add(0);
		}
		_playerData.completedObjectives[missionIndex] |= (byte)(1 << objectiveIndex);
	}

	public void setCrystalsCollected(int levelIndex, int crystalsId)
	{
		_playerData.completedObjectives[levelIndex] |= (byte)(1 << 7 - crystalsId);
	}

	public bool isCrystalsCollected(int levelIndex, int crystalsId)
	{
		if(levelIndex >= _playerData.completedObjectives.Count)
		{
			return false;
		}
		return(_playerData.completedObjectives[levelIndex] & (byte)(1 << 7 - crystalsId)) > 0;
	}
	
	public void setAndroidBackButtonAction(Action action)
	{
		_androidBackButtonAction = action;
	}

	public void disableAndroidBackButton()
	{
		setAndroidBackButtonAction(delegate() {});
	}

	public Action getAndroidBackButton()
	{
		return _androidBackButtonAction;
	}

	public bool executeAndroidBackButtonAction()
	{
		if(_androidBackButtonAction != null)
		{
			_androidBackButtonAction();
			return true;
		}
		return false;
	}

	public void exitToMenu()
	{
		_sessionData.levelReturnState = LevelEndState.STATE_CANCELLED;
		TransitionManager.Instance.transitionTo("MainMenu");
	}

	public string getStartingSceneName()
	{
		if(Instance.getHighestCompletedLevel() == -1 && !Instance.isTutorialCompleted())
		{
			return "Intro";
		}
		else
		{
			return "MainMenu";
		}
	}

	private void OnValidate()
	{
		int[] checks = new int[] { 1, 2, 3, 5, 7, 10, 15, 20 };
		_examples = new DifficultyExample[checks.Length];
		for(int i = 0; i < checks.Length; i++)
		{
			DifficultyExample example = new DifficultyExample();
			//Tick doesn't exist, it is subtracted only to show the level ticks.
			int levelTick = checks[i] - 1;
			example.level = "LEVEL" + checks[i];
			example.enemiesLimit = (enemiesLimitCurve == null ? 0 : (int)enemiesLimitCurve.Evaluate(levelTick));
			example.smallEnemiesPerWave = (smallEnemiesPerWaveCurve == null ? 0 :(int)smallEnemiesPerWaveCurve.Evaluate(levelTick));
			example.largeEnemiesPerWave = (largeEnemiesPerWaveCurve == null ? 0 :(int)largeEnemiesPerWaveCurve.Evaluate(levelTick));
			example.smallEnemiesPerGroup = (smallEnemiesPerGroupCurve == null ? 0 :(int)smallEnemiesPerGroupCurve.Evaluate(levelTick));
			example.waveInterval = (waveIntervalCurve == null ? 0.0f : waveIntervalCurve.Evaluate(levelTick));
			example.spawnerPauseDuration = (spawnerPauseDurationCurve == null ? 0.0f : spawnerPauseDurationCurve.Evaluate(levelTick));
			_examples[i] = example;
		}
	}

	public List<string> getPlayerNames()
	{
		return _namesFetcher.getList();
	}

	public void setRootWindowOnStack(GameObject go)
	{
		while(currentWindowStack.Count > 0)
		{
			currentWindowStack.Pop();
		}
		currentWindowStack.Push(go);
	}

	public void pushWindowOnStack(GameObject go)
	{
		currentWindowStack.Push(go);
	}

	public void popLastWindowFromStack()
	{
		currentWindowStack.Pop();
	}

	public string getCurrentScreenName()
	{
		return currentWindowStack.Peek().ToString();
	}

	public void setTopBarUpgradedXp(int upgradedXpValue)
	{
		if (_topBar == null) {
			GameObject tb = GameObject.Find("TopBar");
			if (tb != null)
				_topBar = tb.GetComponent<TopBarHandler>();
		}
		if(_topBar)
		{
			_topBar.setUpgradedXpValue(upgradedXpValue);
		}
	}

	public void setTopBarAfterClosedUpgrade()
	{
		if (_topBar == null) {
			GameObject tb = GameObject.Find("TopBar");
			if (tb != null)
				_topBar = tb.GetComponent<TopBarHandler>();
		}
		if(_topBar)
		{
			_topBar.RevertToPreviousAfterUpgradeClose();
		}
	}

	public bool allowedNotifications
	{
		get { return _playerData.allowedNotifications; }
		set { _playerData.allowedNotifications = value; }
	}
	
	public DifficultyData GetDifficultyData()
	{
		return _playerData.difficultyData;
	}

	public DifficultyManager GetDifficultyManager()
	{
		return _difficultyManager;
	}

	public int getSessionCount()
	{
		return _playerData.sessionCount;
	}

	public void AddVerifiedPurchase(string purchaseId, float purchaseDollarsPrice)
	{
		if (!_playerData.verifiedPurchasesIds.Contains(purchaseId))
		{
			_playerData.verifiedPurchasesIds.Add(purchaseId);
			_playerData.verifiedPurchasesDollarPrices.Add(purchaseDollarsPrice);
		}
		savePlayerData();
	}

	public List<string> GetVerifiedPurchasesIds()
	{
		return _playerData.verifiedPurchasesIds;
	}

	public void AddRestoredPurchase(string restoredId)
	{
		if (_playerData.restoredPurchasesIds == null)
		{
			_playerData.restoredPurchasesIds = new List<string>();
		}
		_playerData.restoredPurchasesIds.Add(restoredId);
		savePlayerData();
	}

	public void TurnOffNewOfferForRestore()
	{
		_playerData.shouldResotreGenerateNewOffer = false;
		savePlayerData();
	}

	public bool ShouldMakeNewOfferForRestore()
	{
		return _playerData.shouldResotreGenerateNewOffer;
	}

	public void TurnOnNewOfferForRestore()
	{
		_playerData.shouldResotreGenerateNewOffer = true;
		savePlayerData();
	}

	public List<string> GetRestoredPurchasesIds()
	{
		if (_playerData.restoredPurchasesIds == null)
		{
			_playerData.restoredPurchasesIds = new List<string>();
		}

		return _playerData.restoredPurchasesIds;
	}

	public bool IsPayingUser()
	{
		return _playerData.verifiedPurchasesIds.Count > 0;
	}

	public List<float> GetVerifiedPurchasesDollarsPrices()
	{
		return _playerData.verifiedPurchasesDollarPrices;
	}
	
	public List<string> GetSeenOfferPopups()
	{
		return _playerData.seenOfferPopups;
	}

	public void AddSeenOfferPopup(string offerPopupIdSuffix)
	{
		if (!_playerData.seenOfferPopups.Contains(offerPopupIdSuffix))
		{
			_playerData.seenOfferPopups.Add(offerPopupIdSuffix);
		}
	}

	public List<string> GetSeenSpecialOfferIds()
	{
		return _playerData.seenSpecialOfferIds;
	}

	public void AddSeenSpecialOfferId(string specialOfferIdSuffix)
	{
		if (!_playerData.seenSpecialOfferIds.Contains(specialOfferIdSuffix))
		{
			_playerData.seenSpecialOfferIds.Add(specialOfferIdSuffix);
		}
	}

	public int DisplayedSpecialOffer_AveragePurchaseCostCents
	{
		get { return _playerData.DisplayedSpecialOffer_AveragePurchaseCostCents; }
	}

	public int DisplayedSpecialOffer_RandomOffer
	{
		get { return _playerData.DisplaySpecialOffer_RandomOffer; }
	}

	public void SaveDisplayedSpecialOffer(int averagePurchaseCostCents, int randomOffer)
	{
		_playerData.DisplayedSpecialOffer_AveragePurchaseCostCents = averagePurchaseCostCents;
		_playerData.DisplaySpecialOffer_RandomOffer = randomOffer;
		savePlayerData();
	}

	public bool SawWelcomeOfferPopup1
	{
		get { return _playerData.SawWelcomeOfferPopup1; }
		set { _playerData.SawWelcomeOfferPopup1 = value; }
	}

	public bool SawWelcomeOfferPopup3
	{
		get { return _playerData.SawWelcomeOfferPopup3; }
		set { _playerData.SawWelcomeOfferPopup3 = value; }
	}

	public bool BaseBuildingUpgradeOffer1IsAvailable
	{
		get { return _playerData.BaseBuildingUpgradeOffer1IsAvailable; }
		set { _playerData.BaseBuildingUpgradeOffer1IsAvailable = value; }
	}

	public bool SawBaseBuildingUpgradeOffer1
	{
		get { return _playerData.SawBaseBuildingUpgradeOffer1; }
		set { _playerData.SawBaseBuildingUpgradeOffer1 = value; }
	}

	public bool SawRateUsPopup
	{
		get { return _playerData.SawRateUsPopup; }
		set { _playerData.SawRateUsPopup = value; }
	}

	public long SpecialOfferTimestamp
	{
		get { return _playerData.specialOfferTimestamp; }
		set { _playerData.specialOfferTimestamp = value; }
	}

	public long SpecialOfferNotificationTimestamp
	{
		get { return _playerData.specialOfferNotificationTimestamp; }
		set { _playerData.specialOfferNotificationTimestamp = value; }
	}

	public long CustomOfferTimestamp
	{
		get { return _playerData.customOfferTimestamp; }
		set { _playerData.customOfferTimestamp = value; }
	}

	public int DisplayedCustomOfferIndex
	{
		get { return _playerData.displayedCustomOfferIndex; }
		set { _playerData.displayedCustomOfferIndex = value; }
	}

	public List<string> CurrentOfferItems
	{
		get { return _playerData.currentOfferItems; }
		set { _playerData.currentOfferItems = value; }
	}

	public string CurrentOfferName
	{
		get { return _playerData.currentOfferName; }
		set { _playerData.currentOfferName = value; }
	}

	public string SpecialOfferName
	{
		get { return _playerData.lastSpecialOfferName; }
		set { _playerData.lastSpecialOfferName = value; }
	}

	public string SpecialOfferIdSuffix
	{
		get { return _playerData.lastSpecialOfferIdSuffix; }
		set { _playerData.lastSpecialOfferIdSuffix = value; }
	}

	public List<string> SpecialOfferItems
	{
		get { return _playerData.lastSpecialOfferItems; }
		set { _playerData.lastSpecialOfferItems = value; }
	}

	static int statsErrorCount = 0;
	static int statsWarnCount = 0;
	static int statsInfoCount = 0;

	public ObscuredBool GetInfoAboutIsCheatingPlayer()
	{
		return _playerData.isPlayerCheat;
	}

	public void SetInfoAboutIsCheatingPlayer(bool isCheater)
	{
		_playerData.isPlayerCheat = isCheater;
	}

	public List<string> GetBoughtSkillsIds()
	{
		return _playerData.boughtSkillsIds;
	}

	public void AddBoughtSkillId(string skillId)
	{
		if (!_playerData.boughtSkillsIds.Contains(skillId))
		{
			_playerData.boughtSkillsIds.Add(skillId);
		}
	}

	public string GetPlayerFaceBookID()
	{
		return _playerData.playerFaceBookID;
	}

	public void SetPlayerFaceBookID(string newFaceBookID)
	{
		_playerData.playerFaceBookID = newFaceBookID;
		savePlayerData();
	}

	public BaseController getBaseController()
	{
		if(_baseController == null)
		{
			GameObject go = GameObject.Find("BaseController");
			if(go)
			{
				_baseController = go.GetComponent<BaseController>();
			}
		}
		return _baseController;
	}

	public bool getBaseUnlockedNotificationSeen()
	{
		return _playerData.baseUnlockedNotificationSeen;
	}

	public void setBaseUnlockedNotificationSeen(bool seen)
	{
		_playerData.baseUnlockedNotificationSeen = seen;
	}

	public void SetOptionsPanelVisited()
	{
		_sessionData.optionsPanelVisited = true;
	}

	public bool IsOptionsPanelVisited()
	{
		return _sessionData.optionsPanelVisited;
	}

	public int getTotalNumberOfPurchasedIAPS()
	{
		return _playerData.totalNumberOfPurchasedIAPS;
	}

	public void increaseTotalNumberOfPurchasedIAPS()
	{
		_playerData.totalNumberOfPurchasedIAPS++;
	}

	public long getLastIAPTimestamp()
	{
		return _playerData.lastIAPTimestamp;
	}

	public void setLastIAPTimestamp(long timestamp)
	{
		_playerData.lastIAPTimestamp = timestamp;
	}
	
	public float getTotalUSDSpent()
	{
		return _playerData.totalUSDSpent;
	}

	public void setTotalUSDSpent(float totalUSDSpent)
	{
		_playerData.totalUSDSpent = totalUSDSpent;
	}

    // missions and cutscenes

    public void setMissionStar(int missionIndex, int starIndex)
    {
		GalaxyCampaign campaign = getCampaign();
		bool isBossFightMission = campaign.IsBossFight(missionIndex + 1);
        int campaignIndex = missionIndex >> 1;

        if (campaignIndex >= _playerData.collectedStars.Count)
        {
            for (int addIndex = _playerData.collectedStars.Count; addIndex <= campaignIndex; addIndex++)
            {
                _playerData.collectedStars.Add(0);
            }
        }

		byte stars = _playerData.collectedStars[campaignIndex];
        int bitIndex = starIndex + ((missionIndex & 1) * 3);
        _playerData.collectedStars[campaignIndex] |= (byte)(1 << bitIndex);

        if (_playerData.collectedStars[campaignIndex] != stars)
        {
            _playerData.starsCount += 1;
            
            TrophiesManager.AddListTrophyProgress(
                getTrophies().IsBossFightTropies,
                1,
                new Dictionary<string, string> { {"ITEM", "STARS"}, {"ISBOSSFIGHT", isBossFightMission.ToString().ToUpper()}});
            
            TrophiesManager.AddListTrophyProgress(
                getTrophies().CollectSomethingTrophies,
                1,
                new Dictionary<string, string> { { "ITEM", "STARS" } });
        }

		UpdateGetAllStarsInChaptersTrophies();
	}

	public bool isMissionStarObtained(int missionIndex, int starIndex)
	{
		int campaignIndex = missionIndex >> 1;

        if (campaignIndex >= _playerData.collectedStars.Count)
        {
            return false;
        }

		int bitIndex = starIndex + ((missionIndex & 1) * 3);
        return (_playerData.collectedStars[campaignIndex] & (1 << bitIndex)) > 0;
	}
	
	public void UpdateGetAllStarsInTrophies()
	{
	}

	public void UpdateGetAllStarsInChaptersTrophies()
	{
		int completedChapterNumber = instance.getHighestNumberOfChapterWithAllMisionsHavingThreeStars();
		if (completedChapterNumber > 0)
		{
			TrophiesManager.SetListTrophyProgress(
				Instance.getTrophies().AllStarsInChapterTrophies,
				completedChapterNumber);
		}
	}
	
	public int getNumberOfStarsFromBossFights()
	{
		var completedLevelIndex = Instance.getHighestCompletedLevel();
		var number = 0;

		for (var i = 0; i <= completedLevelIndex; ++i)
		{
			bool isBossFight = isBossLevel(i);
			for (var j = 0; j < 3; ++j)
			{
				if (isBossFight && isMissionStarObtained(i, j))
				{
					++number;
				}
			}
		}

		return number;
	}

	public int getNumberOfMissionsWithThreeStars()
	{
		var completedLevelIndex = Instance.getHighestCompletedLevel();
		var number = 0;

		for (var i = 0; i <= completedLevelIndex; ++i)
		{
			if (isMissionStarObtained(i, 0) && isMissionStarObtained(i, 1) && isMissionStarObtained(i, 2))
			{
				++number;
			}
		}

		return number;
	}
	
	public int getNumberOfBossMissionsWithThreeStars()
	{
		var completedLevelIndex = Instance.getHighestCompletedLevel();
		var number = 0;

		for (var i = 0; i <= completedLevelIndex; ++i)
		{
			if (isMissionStarObtained(i, 0) && isMissionStarObtained(i, 1) && isMissionStarObtained(i, 2) && isBossLevel(i))
			{
				++number;
			}
		}

		return number;
	}

	public int getHighestNumberOfChapterWithAllMisionsHavingThreeStars()
	{
		GalaxyCampaign campaign = getCampaign();
		int completedChapterNumber = 0;
		int completedLevelIndex = Instance.getHighestCompletedLevel();
		for (int i = 0; i <= completedLevelIndex; ++i)
		{
			int supposedChapterNumber = campaign.GetMissionChapterNumber(i + 1);
			int supposedChapterLastMissionNumber = campaign.GetChapterFirstPlanetNumber(supposedChapterNumber + 1) - 1;
			if (isMissionStarObtained(i, 0) && isMissionStarObtained(i, 1) && isMissionStarObtained(i, 2))
			{
				if (supposedChapterNumber !=
					completedChapterNumber &&
					supposedChapterLastMissionNumber ==
					i + 1)
				{
					//	found new highestCompletedChapterNumber
					// no need to check if possibleChapterNumber is bigger, because completedMissions are ordered by chapter and mission number
					completedChapterNumber = supposedChapterNumber;
				}
			}
			else
			{
				// completed missions parsing finished
				return completedChapterNumber;
			}
		}

		return completedChapterNumber;
	}

	public int getCurrentChapterNumber()
	{
		return _galaxyCampaign.GetMissionChapterNumber(getSessionLevel() + 1);
	}

	public int getStarsCount()
	{
		return _playerData.starsCount;
	}

	public int GetLastValidSWIMAccountID()
	{
		return _playerData.lastSWIMValidAccountId;
	}

	public void SetLastSWIMAccountID(int accountId)
	{
		if (accountId > 0)
		{
			_playerData.lastSWIMValidAccountId = accountId;
			CrashlyticsHelper.SetKeyValue("SWIM_Account_ID", accountId);
		}
	}

	public bool ShouldSkipAfterAnimation()
	{
		return _sessionData.shouldSkipAfterAnimation;
	}

	public void SetShouldSkipAfterAnimation(bool should)
	{
		_sessionData.shouldSkipAfterAnimation = should;
	}

	public bool shouldShowCutscene()
	{
		return _shouldShowCutscenes;
	}

	public void enableCutscenes(bool enabled)
	{
		_shouldShowCutscenes = enabled;
	}

	public void setIsPlayingPreviousCompletedLevel(bool state)
	{
		_sessionData.isPlayingPreviousCompletedLevel = state;
	}

	public bool isPlayingPreviousCompletedLevel()
	{
		return _sessionData.isPlayingPreviousCompletedLevel;
	}
	
	private List<int> _multiplayerMissions;

	public bool isMultiplayerMission(int level)
	{
		if (_multiplayerMissions == null)
		{
			_multiplayerMissions = new List<int>();
			string multiplayerMissionsParam = SWRVE.GetResourceAttribute("Gameplay", "MultiplayerMissions", String.Empty);
			string[] multiplayerMissionsStr = multiplayerMissionsParam.Split(',');
			int multiMissionId = 0;
			for (int i = 0; i < multiplayerMissionsStr.Length; ++i)
			{
				if (Int32.TryParse(multiplayerMissionsStr[i].Trim(), out multiMissionId))
				{
					_multiplayerMissions.Add(multiMissionId - 1);
				}

			}
		}

		if (_multiplayerMissions.FindIndex(t => t == level) >= 0)
		{
			return true;
		}

		return false;
	}

	public bool isMultiplayerSession()
	{
		return getSessionGhostCount() > 0;
	}

	public bool shouldGameAskForUpdate()
	{
		long clientVersion = Utils.VersionStringToLong(Application.version);
		long serverVersion = Utils.VersionStringToLong(SWRVE.GetResourceAttribute("Lifecycle", "CurrentGameVersionAndroid", "0.0.0"));
		if (serverVersion > clientVersion)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public void SetPlayerLanguage(string language)
	{
		_playerData.language = language;
		savePlayerData();
	}

	public string GetPlayerLanguage()
	{
		return _playerData.language;
	}

	public int GetGuarantedCompletedSectorHint()
	{
		return _playerData.guarantedCompletedSectorHint;
	}

	public void SetGuarantedCompletedSectorHint(int sector)
	{
		_playerData.guarantedCompletedSectorHint = sector;
	}
	
	private void dumpProfileToXML(string args)
	{
		// Current profile
		FileStream file = File.Create(Application.persistentDataPath + "/current_profile.xml");
		DataContractSerializer ser = new DataContractSerializer(typeof(PlayerData));
		ser.WriteObject(file, _playerData);
		file.Close();
		
		if (_profileStringCache != null && _profileStringCache != string.Empty)
		{
			byte[] profileBytesCompressed = System.Convert.FromBase64String(_profileStringCache);
			decryptData(profileBytesCompressed);
			byte[] profileBytes;
			int len = LZPacker.Decode(profileBytesCompressed, profileBytesCompressed.Length, out profileBytes);
			
			// Cached profile
			MemoryStream mem = new MemoryStream();
			mem.Write(profileBytes, 0, len);
			ser = new DataContractSerializer(typeof (PlayerData));
			mem.Seek(0, SeekOrigin.Begin);
			PlayerData decodedData = (PlayerData) ser.ReadObject(mem);

			file = File.Create(Application.persistentDataPath + "/cached_profile.xml");
			ser = new DataContractSerializer(typeof (PlayerData));
			ser.WriteObject(file, decodedData);
			file.Close();
		}
	}

	private void LoadPlayerBloodDefaultVisibility()
	{
		_playerData.PlayerBloodVisible = SWRVE.GetResourceAttribute("Player", "PlayerBloodDefaultVisibility", false);
	}

	public bool swrvePopupsDisabled
	{
		get { return _playerData.swrvePopupsDisabled; }
		set { _playerData.swrvePopupsDisabled = value; }
	}

	public static string GetStoreGameURL()
	{
		return StoreGameURL;
	}

	public bool GetInfoAboutIsMemoryCheater()
	{
		return MemoryBox.IsCheater;
	}

	public bool GetInfoAboutIsAdsCheater()
	{
		return _playerData.IsAdsCheater;
	}

	public void SetInfoAboutIsAdsCheater(bool isCheater)
	{
		_playerData.IsAdsCheater = isCheater;
	}

	public bool GetInfoAboutIsBuildCheater()
	{
		return _playerData.IsBuildCheater;
	}

	public void SetInfoAboutIsBuildCheater(bool isCheater)
	{
		_playerData.IsBuildCheater = isCheater;
	}

	public void AddTournamentEndMessage(SWIMManager.TournamentEndMessage teMessage)
	{
		_playerData.TournamentEndMessages.Add(teMessage);
	}

	public List<SWIMManager.TournamentEndMessage> GetTournamentEndMessages()
	{
		return _playerData.TournamentEndMessages.ToList();
	}

	public void RemoveTournamentMessages(int tournamentId)
	{
		_playerData.TournamentEndMessages.RemoveAll(x => x.tid == tournamentId);
	}

	public void RemoveTournaentAllMessages()
	{
		_playerData.TournamentEndMessages = new List<SWIMManager.TournamentEndMessage>();
	}

	private void LateUpdate()
	{
		if (_savePlayerDataOnEndOfFrame)
		{
			finalSavePlayerData();
		}
	}

	public void SetTrophyProgress(Trophy trophy, int valueProgressAmount)
	{
		if (!_playerData.TrophiesData.ContainsKey(trophy.Id))
		{
			_playerData.TrophiesData.Add(trophy.Id, new SavedTrophyData());
		}
		_playerData.TrophiesData[trophy.Id].Progress = valueProgressAmount;
	}

	public int GetTrophyProgress(Trophy trophy)
	{
		if (_playerData.TrophiesData.ContainsKey(trophy.Id))
		{
			return _playerData.TrophiesData[trophy.Id].Progress;
		}
		return 0;
	}

	public Dictionary<string, SavedTrophyData> GetTrophiesData()
	{
		return _playerData.TrophiesData;
	}

	public long GetLastTrophiesRedisRequestTimestamp()
	{
		return _playerData.LastTrophiesRedisRequestTimestamp;
	}

	public void SetLastTrophiesRedisRequestTimestamp(long value)
	{
		_playerData.LastTrophiesRedisRequestTimestamp = value;
	}

	public List<string> GetTrophiesNotificationsQueue()
	{
		return _playerData.TrophiesNotificationsQueue;
	}

	public int GetBoughtCardsCount()
	{
		return _playerData.BoughtCardsCount;
	}

	public void SetBoughtCardsCount(int boughtCardsCount)
	{
		_playerData.BoughtCardsCount = boughtCardsCount;
	}

	public void AddBoughtCardsCount(int boughtCardsCount)
	{
		_playerData.BoughtCardsCount += boughtCardsCount;
	}

	public void SetTrophyOfferShownAmount(int value)
	{
		_playerData.TrophyOfferShownAmount = value;
	}

	public int GetTrophyOfferShownAmount()
	{
		return _playerData.TrophyOfferShownAmount;
	}

	public void SetTrophy2OfferShownAmount(int value)
	{
		_playerData.TrophyOffer2ShownAmount = value;
	}

	public int GetTrophy2OfferShownAmount()
	{
		return _playerData.TrophyOffer2ShownAmount;
	}

	public int GetLiveEventsOfferCounter()
	{
		return _playerData.LiveEventsOfferCounter;
	}

	public void SetLiveEventsOfferCounter(int amount)
	{
		_playerData.LiveEventsOfferCounter = amount;
	}

	public int GetMenuEntrancesCounterOffer1()
	{
		return _playerData.MenuEntrancesCounterOffer1;
	}

	public void SetMenuEntrancesCounterOffer1(int amount)
	{
		_playerData.MenuEntrancesCounterOffer1 = amount;
	}

	public int GetMenuEntrancesCounterOffer2()
	{
		return _playerData.MenuEntrancesCounterOffer2;
	}

	public void SetMenuEntrancesCounterOffer2(int amount)
	{
		_playerData.MenuEntrancesCounterOffer2 = amount;
	}

	public string GetAdvertisingIdentifier()
	{
		return advertisingID;
	}

	public void SetClaimedCampaignChestsAmount(int amount)
	{
		_playerData.ClaimedCampaignChestsAmount = amount;
	}

	public int GetClaimedCampaignChestsAmount()
	{
		return _playerData.ClaimedCampaignChestsAmount;
	}

	public bool getShouldShowGalaxyResetPopup()
	{
		return _playerData.shouldShowGalaxyResetPopup;
	}

	public void setShouldShowGalaxyResetPopup(bool value)
	{
		_playerData.shouldShowGalaxyResetPopup = value;
	}

	public void FadeOutGlobalVolume()
	{
		if (AudioVolumeCoroutine != null)
		{
			StopCoroutine(AudioVolumeCoroutine);
		}
		if (!GlobalFadeOutVolumeDisabled)
		{
			AudioVolumeCoroutine = StartCoroutine(GlobalVolumeOff());
		}
	}

	public void FadeInGlobalVolume()
	{
		if (AudioVolumeCoroutine != null)
		{
			StopCoroutine(AudioVolumeCoroutine);
		}
		AudioVolumeCoroutine = StartCoroutine(GlobalVolumeOn());
		GlobalFadeOutVolumeDisabled = false;
	}

	private IEnumerator GlobalVolumeOn()
	{
		float volume;
		AudioMixerRef.GetFloat("GlobalVolume", out volume);
		WaitForSecondsRealtime wait = new WaitForSecondsRealtime(0.1f);
		while (volume < Instance.DefaultAudioMixerGlobalVolume)
		{
			volume += 20f;
			AudioMixerRef.SetFloat("GlobalVolume", Mathf.Min(volume, Instance.DefaultAudioMixerGlobalVolume));
			yield return wait;
		}
	}

	private IEnumerator GlobalVolumeOff()
	{
		float volume;
		AudioMixerRef.GetFloat("GlobalVolume", out volume);
		WaitForSecondsRealtime wait = new WaitForSecondsRealtime(0.05f);
		while (volume > -60f)
		{
			volume -= 5f;
			AudioMixerRef.SetFloat("GlobalVolume", volume);
			yield return wait;
		}
	}

	// placeholder: set the profile obfuscation key here
	private static readonly int[] profilePrimes = new int[] { 0, 0, 0, 0, 0, 0, 0 };

	private static GameData instance = null;

	public static GameData Instance
	{
		get { return instance; }
	}

	private PlayerData _playerData;

	private const string profileKey = "profile";

	private const string StoreGameURL = "https://play.google.com/store/apps/details?id=com.fennoren.outerpioneer";
	private const string SamsungStoreURL = "samsungapps://ProductDetail/com.fennoren.outerpioneer";

	[HeaderAttribute("Debug")]
	public bool DEBUG_ResetEverySession;

	private NamesFetcher _namesFetcher;

	private string _profileStringCache;

	public const int SAVE_VERSION = 10;

	[SerializeField]
	private GalaxyCampaign _galaxyCampaign;
	[SerializeField]
	private PioneerSkills _pioneerSkills;
	[SerializeField]
	private PioneerTrophies _pioneerTrophies;

	private DifficultyManager _difficultyManager;

	public bool DebugDisableLevelUpPopup;
	public bool DebugDisableRankUpPopup;

	private bool _unlockAllActiveSkills;
	private Stack<GameObject> currentWindowStack;
	private TopBarHandler _topBar;
	private BaseController _baseController;
	private bool _shouldShowCutscenes;
	private bool _savePlayerDataOnEndOfFrame;

	private float DefaultAudioMixerGlobalVolume;
	public AudioMixer AudioMixerRef;
	private Coroutine AudioVolumeCoroutine;
	[HideInInspector]
	public bool GlobalFadeOutVolumeDisabled;

	private int[] _playerExperience;
	private int[] _playerRankPointsThresholds;
	private List<CustomReward> _playerRankRewards;
	private string advertisingID;
	private Action _androidBackButtonAction;

	[HideInInspector]
	public int playerArmourTier = 1;
	[HideInInspector]
	public int robotTier = 1;

	public int LastMissionNumberPlayedThisSession = -1;
	public float multiplayerEnemyHealthScale = 1f;
	public float multiplayerEnemyDamageScale = 1f;
	public Dictionary<string, int> SkillUpgradeDroppedPrice = new Dictionary<string, int>();

	[Serializable]
	public struct PlayerRankConfig
	{
		public string rankName;
		public string rankIconPath;
	}

	[HeaderAttribute("Generated examples (read-only)")]
	[SerializeField]
	DifficultyExample[] _examples;

	[Serializable]
	[DataContract]
	public class LeaderboardLayout
	{
		[DataMember]
		public Dictionary<uint, int> playersPositions; // [playerLBId, playerPosition] // for getting profiles with known leaderboard ids //
		[DataMember]
		public Dictionary<uint, LeaderboardStatus> playersStatus; // [playerLBId, leaderboardStatus] // to know which user was online, and which user was banned, etc //

		public LeaderboardLayout()
		{
			playersPositions = new Dictionary<uint, int>();
			playersStatus = new Dictionary<uint, LeaderboardStatus>();
		}
	}
}
