/*
 * Keeps one persistent object that holds the game's tuning constants, stores player progress in
 * SecurePlayerPrefs, and connects to Google Play Games and Unity IAP. Awake claims the static
 * instance, pushes curve values to shaders, picks a quality level and restores the selected bus.
 * Start then begins store and social setup. GameFinish credits coins, keeps the result for the
 * menu scene, reports achievements, scores and analytics, then switches scenes. Coins move only
 * through GetCoin, ConsumeCoin and AddCoin. Bus unlocks, upgrades and purchase callbacks all
 * change the balance through them.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using SecPlayerPrefs;
using System;
using System.Text;
using System.Xml.Serialization;
using Telolet.UI;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Telolet
{
    /// <summary>
    /// Implements IStoreListener because InitIAP passes this object to UnityPurchasing.Initialize.
    /// OnInitialized, OnInitializeFailed, ProcessPurchase and OnPurchaseFailed are therefore called
    /// back on it.
    /// </summary>
    public class Global : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Build indices passed to SceneLoader.ChangeScene. GameStart loads SceneGame and
        /// GameFinish returns to SceneMenu.
        /// </summary>
        public const int ScenePreloader = 0;
        public const int SceneMenu = 1;
        public const int SceneGame = 2;

        /// <summary>
        /// Tag strings for scene objects. TagCoin and TagTelolet are also reused as analytics event
        /// names in GameFinish.
        /// </summary>
        public const string TagRoad = "Road";
        public const string TagObstacle = "Obstacle";
        public const string TagTelolet = "Telolet";
        public const string TagInvincible = "Invincible";
        public const string TagCoin = "Coin";
        public const string TagVehicle = "Vehicle";

        public const string LayerPlayer = "Player";
        public const string LayerInvincible = "Invincible";
        public const string LayerCullFarAway = "CullFarAway";

        public const string NameGround = "Ground";

        public const float PlayerMass = 1.5f;
        public const float PlayerTurnFactor = 8f;
        public const float PlayerTurnRotateFactor = 0.1f;
        public const float PlayerTurnMaxDegree = 18f;
        public const float PlayerTurnMaxDegreeZAllowed = 30f;
        public const float PlayerTurnAngularVelocityFactor = 9.5f;
        public const float PlayerTurnDuration = 0.5f;

        public const float PlayerAccelerateDuration = 0.5f;
        public const float PlayerAccelerateVelocity = 15f;

        public const float PlayerBrakeDuration = 0.5f;
        public const float PlayerBrakeVelocity = 25f;

        public const float PlayerMinVelocityMagnitude = 15f;

        public const float PlayerPreGameVelocity = 25f;

        public const float PlayerIdleVelocity = 45f;
        public const float PlayerIdleFactor = 0.33f;

        public const float PlayerMaxVelocity = 70f;

        public const float PlayerWheelSpringBase = 35000f;
        public const float PlayerWheelDamperBase = 4500f;

        public const float PlayerMaxDepth = 3000f;

        public const float PlayerRagdollBrakeFactor = 0.03f;
        public const float PlayerRagdollBrakeMinVelocity = 10f;
        public const float PlayerRagdollMaxMagnitude = 30f;

        public const float PlayerSlowMotionMagnitude = 0.06f;
        public const float PlayerSlowMotionFactor = 0.15f;

        public const float PlayerFOVIdle = 60f;
        public const float PlayerFOVIdleFactor = 0.33f;
        public const float PlayerFOVAccelerate = 80f;
        public const float PlayerFOVAccelerateFactor = 3f;
        public const float PlayerFOVBrake = 40f;
        public const float PlayerFOVBrakeFactor = 3f;

        public const float PlayerInvincibleDuration = 5.0f;
        public const float PlayerInvincibleForceX = 360f;
        public const float PlayerInvincibleForceY = 360f;
        public const float PlayerInvincibleForceZ = 180f;

        public const float PlayerFeverTeloletNeeded = 3f;
        public const float PlayerFeverCountdown = 1.833f;
        public const float PlayerFeverInvincibleDuration = 14f;
        public const float PlayerFeverInvincibleExtendDuration = 3f;
        public const float PlayerFeverReverseCountdown = 3f;
        /// <summary>
        /// Evaluates to 1.
        /// </summary>
        public const float PlayerFeverEnterThreshold = 100f / 100f;
        public const float PlayerFeverEnterDuration = 0.156f;

        public const float PlayerRigidBodyDrag = 0.2f;
        public const float PlayerRigidBodyAngularDrag = 0.2f;

        public const float PlayerAirTimeThresholdY = 0.5f;
        public const float PlayerSideWheelieThreshold = -0.85f;
        public const int Player1000ptsBonus = 20;

        public const float PlayerShakeMagnitude = 0.2f;
        public const float PlayerShakeDuration = 0.2f;

        /// <summary>
        /// Upgrade pricing in GetUpgradePrice uses these values. With zero purchased levels the
        /// price is the base of 200. After that it is purchased levels times 500, so level 1 costs
        /// 500 and level 3 costs 1500.
        /// </summary>
        public const float PlayerUpgradeMaxLevel = 20f;
        public const int PlayerUpgradeBasePrice = 200;
        public const int PlayerUpgradeFactor = 500;

        public const int PlayerDifficultyLevelScoreFactor = 1500;

        public const int PlayerMassBase = 1000;
        public const int PlayerMassChasisFactor = 0;

        public const float PlayerEngineVelocityFactor = 4.5f;
        public const float PlayerEngineAccelerateFactor = 0.75f;

        public const float PlayerSteeringFactor = 0.4f;

        public const float PlayerSuspensionSpringFactor = 2500f;
        public const float PlayerSuspensionDamperFactor = 350f;

        public const int PlayerChasisResistanceBase = 0;
        public const int PlayerChasisResistanceFactor = 750;

        public const int NewPlayerReward = 200;
        public const int WatchVideoReward = 200;
        public const int LikeFacebookReward = 200;

        public const float FrontDepthThreshold = 301f;
        public const float BackDepthThreshold = 101f;
        public const float ShortBackDepthThreshold = 5;
        public const float PropsBackDepthThreshold = 20;

        public const float InputSwipeThreshold = 0.25f;

        public const float RoadStraightMinTime = 10f;
        public const float RoadStraightMaxTime = 30f;
        public const int RoadPathMin = -2;
        public const int RoadPathMax = 2;
        public const float RoadPathWidth = 3f;

        public const float RoadTurnMinTime = 3f;
        public const float RoadTurnMaxTime = 6f;
        public const float RoadTurnMinMagnitude = 0.001f;
        public const float RoadTurnMaxMagnitude = 0.002f;
        public const float RoadTurnVelocity = 0.00025f;
        public const float RoadTurnEpsilon = 0.00001f;
        public const float RoadTurnPlayerVelocityFactor = 0.01f;
        public const float RoadSideSlipThreshold = 0.1f;
        public const float RoadTreeMinDistance = 5f;
        public const float RoadTreeMaxDistance = 15f;
        public const float RoadTreeMinX = 12f;
        public const float RoadTreeMaxX = 18f;
        public const float RoadMountainMinDistance = 12f;
        public const float RoadMountainMaxDistance = 20f;
        public const float RoadMountainMinX = 50f;
        public const float RoadMountainMaxX = 70f;
        public const float RoadMountainOffsetY = -0.11f;
        public const float RoadMountainMinScale = 6f;
        public const float RoadMountainMaxScale = 12f;
        public const float RoadBuildingDistance = 20f;
        public const float RoadBuildingPositionX = 30f;
        public const float RoadBuildingPositionY = -0.11f;

        public const float TeloletMinTime = 600f;
        public const float TeloletMaxTime = 900f;
        public const float TeloletVelocityFactor = 1f;
        public const float TeloletShoutMinTime = 1f;
        public const float TeloletShoutMaxTime = 1.5f;
        public const float TeloletMinChallenge = 3f;
        public const float TeloletMaxChallenge = 7f;

        public const float AIDetectionOriginOffsetX = 0.3f;
        public const float AIDetectionOriginOffsetY = 0.3f;
        public const float AIDetectionOriginOffsetZ = 1.5f;
        public const float AIDetectionRangeFactor = 0.5f;
        public const float AITurnFactor = 1.75f;
        public const float AITurnRotateFactor = 0.24f;
        public const float AITurnMaxDegree = 18f;
        public const float AIIterationDelay = 0.25f;
        public const float AIRagdollBrakeFactor = 0.01f;
        public const float AIRagdollMaxMagnitude = 60f;
        public const float AISpawnMinTime = 35f;
        public const float AISpawnMaxTime = 52.5f;
        public const float AISpawnPlayerVelocityFactor = 1f;
        public const float AISpawnDifficultyFactor = 0.9f;
        public const float AISpawnDifficultyLimit = 3f;
        public const float AIMinVelocity = 30f;
        public const float AIMaxVelocity = 60f;
        public const float AIMaxDepth = 300f;
        public const float AICharJumpMinTime = 0.1f;
        public const float AICharJumpMaxTime = 0.75f;
        public const float AIRigidBodyDrag = 0.2f;
        public const float AIRigidBodyAngularDrag = 0.2f;
        public const float AIAlertDistance = 50f;
        public const float AIAlertHideDistance = 1f;
        public const float AIAlertDangerDistance = 30f;
        public const string AIShadowProjId = "proj_vehicle";

        public const float ObstacleSpawnMinTime = 400f;
        public const float ObstacleSpawnMaxTime = 720f;
        public const float ObstacleSpawnPlayerVelocityFactor = 1f;

        public const float ThemeMinTime = 10f;
        public const float ThemeMaxTime = 20f;

        /// <summary>
        /// Awake pushes these two values to every shader as the globals _DepthLimit and
        /// _CurveFactor.
        /// </summary>
        public const float CurvedHorizonDepthLimit = 130f;
        public const float CurvedHorizonCurveFactor = 0.001f;

        public const float CurvedCameraCullDistance = 250f;

        /// <summary>
        /// Shader global property name. Awake sets it to 0 at startup.
        /// </summary>
        public const string ParamTurnFactor = "_TurnFactor";

        public const float ParticleDistance = 100f;

        public const float FeverAmbientDuration = 0.483333f;

        /// <summary>
        /// Declared static readonly rather than const because Color is not a compile-time constant
        /// type. Each Color32 converts implicitly to Color with channels divided by 255.
        /// </summary>
        public static readonly Color NormalFogColor = new Color32(245, 210, 255, 255);
        public static readonly Color FeverFogColor = new Color32(113, 96, 118, 255);
        public static readonly Color NormalAmbient = new Color32(128, 128, 128, 255);
        public static readonly Color FeverAmbient = new Color32(122, 109, 146, 255);
        public static readonly Color FeverSkyColor = new Color32(36, 34, 66, 255);

        public const float CoinAngularVelocity = 360f;
        public const float CoinMinTime = 150f;
        public const float CoinMaxTime = 150f;
        public const float CoinPlayerVelocityFactor = 1f;
        public const float CoinPositionY = 1.25f;
        public const float CoinActionDelay = 0.5f;
        public const float CoinMinLength = 3f;
        public const float CoinMaxLength = 5f;
        public const float CoinDistance = 8f;
        /// <summary>
        /// Evaluates to 8 * 15 / 8 = 15.
        /// </summary>
        public const float CoinFeverDistance = CoinDistance * 15 / 8;

        public const string PopupCoin1 = "popup_coin_1";
        public const string PopupCoin20 = "popup_coin_20";
        public const float PopupCoinBaseY = 0.75f;
        public const float PopupCoinDuration1 = 0.6f;
        public const float PopupCoinDuration20 = 2.0f;
        public const float PopupCoinTargetY = 3.75f;

        public const float BusDisplayIdleTime = 2f;
        public const float BusDisplayIdleVelocity = 1f;

        public const float PanelActionDuration = 2f;

        public const float ScoreCounterIteration = 60f;
        public const float ScoreCounterSoundDelay = 0.05f;

        public const string TextItemsPrefix = "Items: ";

        public const string WindowAlert = "alert";
        public const string WindowNotEnoughCoins = "not_enough_coins";
        public const string WindowUpgradeEngine = "upgrade_engine";
        public const string WindowUpgradeSteering = "upgrade_steering";
        public const string WindowUpgradeSuspension = "upgrade_suspension";
        public const string WindowUpgradeChasis = "upgrade_chasis";
        public const string WindowIAP = "iap";
        public const string WindowRateUs = "rate_us";
        public const string WindowRateUs2 = "rate_us_2";
        public const string WindowFeedback = "feedback";

        public const float AudioHitThreshold = 500f;

        public const string StoreURL = "https://play.google.com/store/apps/details?id=com.norvovex.telolet";
        public const string AdmobAdUnitId = "YOUR_ADMOB_AD_UNIT_ID";
        public const string FacebookURL = "https://www.facebook.com/norvovex";
        public const int RateUsMatchesNeeded = 10;
        /// <summary>
        /// Evaluates to 86400.
        /// </summary>
        public const int RateUsLaterDuration = 60 * 60 * 24;

        public const int InterstitialIteration = 6;

        /// <summary>
        /// Set by the first Global to run Awake. Any later copy destroys itself, so this always
        /// points at the surviving object.
        /// </summary>
        public static Global instance;
        public static GameObject poolContainer;

        /// <summary>
        /// Returned by UnlockBus. An already unlocked bus and a fresh purchase both report
        /// Unlocked.
        /// </summary>
        public enum UnlockStatus
        {
            Unlocked,
            NotEnoughCoin
        }
        /// <summary>
        /// Returned by Upgrade. MaxLevel is checked before the coin balance.
        /// </summary>
        public enum UpgradeStatus
        {
            Success,
            NotEnoughCoin,
            MaxLevel
        }
        /// <summary>
        /// Member names become part of saved keys through GetRecordKey. Renaming a member changes
        /// the key and leaves the old saved value unread.
        /// </summary>
        public enum RecordType
        {
            Score,
            Coin,
            Telolet,
            AirTime,
            SideWheelie,
            CarCrashed
        }
        /// <summary>
        /// As with RecordType, the ToString name is embedded in the saved key built by
        /// GetUpgradeKey.
        /// </summary>
        public enum UpgradeType
        {
            Engine,
            Steering,
            Suspension,
            Chasis
        }

        /// <summary>
        /// Guard so that InitSocial configures and activates Play Games only once.
        /// </summary>
        bool initSocial;
        /// <summary>
        /// Written in GameFinish just before the menu scene loads. Global survives scene changes,
        /// so GetLastGameResult can still return it there.
        /// </summary>
        GameResult lastGameResult;
        /// <summary>
        /// Both stay null until OnInitialized runs. IsIAPInited requires both before any store call
        /// is made.
        /// </summary>
        IStoreController storeController;
        IExtensionProvider storeExtensionProvider;

        /// <summary>
        /// In-memory copy of the "selectedBusId" pref. Awake loads it and SelectBus updates both
        /// copies together.
        /// </summary>
        public string selectedBusId;

        /// <summary>
        /// Lookup source for GetBus and busList in the bus and upgrade methods.
        /// </summary>
        public ShopData shopData;

        public WindowAlert windowAlert;

        /// <summary>
        /// Claims the singleton, sets shader and quality state, and loads the selected bus before
        /// any Start runs.
        /// </summary>
        void Awake()
        {
            // A second Global, for example from reloading the scene that holds it, is destroyed at
            // once. The return stops it from overwriting instance or repeating the setup below.
            if (instance != null)
            {
                DestroyImmediate(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);

            // Sets global shader values that all materials read. ParamTurnFactor starts at zero.
            Shader.SetGlobalFloat("_DepthLimit", CurvedHorizonDepthLimit);
            Shader.SetGlobalFloat("_CurveFactor", CurvedHorizonCurveFactor);
            Shader.SetGlobalFloat(ParamTurnFactor, 0);

            // Reads Android's Build.VERSION.SDK_INT through JNI. The using block releases the Java
            // class reference afterwards.
            using (AndroidJavaClass buildVersion = new AndroidJavaClass("android.os.Build$VERSION"))
            {
                int sdkInt = buildVersion.GetStatic<int>("SDK_INT");
                // Three quality tiers. A width up to 640 gets level 0. A width from 641 to 768, or
                // any width on SDK 15 or lower, gets level 1. Everything else gets level 2. For
                // example, 720 wide gives 1, 1080 wide on SDK 15 gives 1, and 1080 wide on SDK 21
                // gives 2.
                if (Screen.width <= 640)
                {
                    QualitySettings.SetQualityLevel(0, true);
                }
                else if (Screen.width <= 768 || sdkInt <= 15)
                {
                    QualitySettings.SetQualityLevel(1, true);
                }
                else
                {
                    QualitySettings.SetQualityLevel(2, true);
                }
            }

            // On first launch, stores "bus_1" as the default selection so the read below always
            // finds a value.
            if (!SecurePlayerPrefs.HasKey("selectedBusId"))
            {
                SecurePlayerPrefs.SetString("selectedBusId", "bus_1");
            }
            selectedBusId = SecurePlayerPrefs.GetString("selectedBusId");

            // Limits input to a single touch and asks for 60 frames per second.
            Input.multiTouchEnabled = false;
            Application.targetFrameRate = 60;
        }

        /// <summary>
        /// Sets up the store first, then social login. Each init method returns early on repeat
        /// calls.
        /// </summary>
        void Start()
        {
            InitIAP();
            InitSocial();
        }

        /// <summary>
        /// Builds a default Play Games configuration and activates it as the Social platform. It
        /// then signs in with a callback that ignores the result. Later methods check
        /// Social.localUser.authenticated before reporting anything.
        /// </summary>
        void InitSocial()
        {
            if (initSocial)
                return;

            initSocial = true;
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.DebugLogEnabled = true;
            PlayGamesPlatform.Activate();
            Social.localUser.Authenticate((bool success) => { });
        }

        // Global Action
        public void GameStart()
        {
            // Moves from the menu to gameplay through the shared SceneLoader.
            SceneLoader.instance.ChangeScene(SceneGame);
        }

        /// <summary>
        /// Called with the finished run's result. The coin credit and lastGameResult are set before
        /// ChangeScene, so the menu sees the updated balance and result.
        /// </summary>
        public void GameFinish(GameResult result)
        {
            // Counts completed games in the "gameFinished" pref by reading the stored count and
            // writing it back plus one.
            SecurePlayerPrefs.SetInt("gameFinished", SecurePlayerPrefs.GetInt("gameFinished") + 1);

            // Collect coins
            AddCoin(result.coins.Decrypt());

            // Stored before the scene change so that GetLastGameResult returns this run after the
            // menu loads.
            lastGameResult = result;
            SceneLoader.instance.ChangeScene(SceneMenu);

            // Report achievement
            if (Social.localUser != null && Social.localUser.authenticated)
            {
                PlayGamesPlatform.Instance.IncrementAchievement(GPGSIds.achievement_car_destroyer, result.carCrashed.Decrypt(), (bool success) => { });
                PlayGamesPlatform.Instance.IncrementAchievement(GPGSIds.achievement_pro_telolet, result.telolets.Decrypt(), (bool success) => { });
                // Side wheelie and air time are divided by 1000 and rounded before incrementing.
                // For example, 2600 adds 3 steps and 400 adds nothing.
                PlayGamesPlatform.Instance.IncrementAchievement(GPGSIds.achievement_secret_skill, Mathf.RoundToInt(result.sideWheelie.Decrypt() / 1000f), (bool success) => { });
                PlayGamesPlatform.Instance.IncrementAchievement(GPGSIds.achievement_air_traveller, Mathf.RoundToInt(result.airTime.Decrypt() / 1000f), (bool success) => { });
                // Submits the score to the high score leaderboard. A score of 4000 or more also
                // completes the nice drive achievement.
                Social.ReportScore(result.score.Decrypt(), GPGSIds.leaderboard_high_score, (bool success) => { });
                if (result.score.Decrypt() >= 4000f)
                {
                    Social.ReportProgress(GPGSIds.achievement_nice_drive, 100.0f, (bool success) => { });
                }
            }

            // Report analytics
            Analytics.instance.LogEvent("Game");
            // Logs the run's totals as analytics events. Telolet successes and failures share the
            // TagTelolet event name with different labels.
            Analytics.instance.LogEvent(TagCoin, result.coins.Decrypt());
            Analytics.instance.LogEvent(TagTelolet, "success", result.telolets.Decrypt());
            Analytics.instance.LogEvent(TagTelolet, "failed", result.failedTelolets.Decrypt());
            Analytics.instance.LogEvent("Air Time", result.airTime.Decrypt());
            Analytics.instance.LogEvent("Side Wheelie", result.sideWheelie.Decrypt());
            Analytics.instance.LogEvent("Car Destroyed", result.carCrashed.Decrypt());
        }

        /// <summary>
        /// Returns null until the first GameFinish call.
        /// </summary>
        public GameResult GetLastGameResult()
        {
            return lastGameResult;
        }

        public ShopData.Bus GetSelectedBus()
        {
            // Resolves selectedBusId through shopData, which is defaulted in Awake.
            return shopData.GetBus(selectedBusId);
        }

        /// <summary>
        /// Takes a position in shopData.busList, not an id. A locked bus leaves the selection
        /// unchanged. An unlocked one is saved both in memory and in prefs.
        /// </summary>
        public void SelectBus(int index)
        {
            ShopData.Bus bus = shopData.GetBus(shopData.busList[index]);
            if (!IsBusUnlocked(bus.id))
                return;

            selectedBusId = bus.id;
            SecurePlayerPrefs.SetString("selectedBusId", selectedBusId);
        }

        public bool IsBusUnlocked(string id)
        {
            // Unlock state depends only on whether the key "bus_" plus id exists, and the stored
            // value is never read. With the default id this key is "bus_bus_1".
            return SecurePlayerPrefs.HasKey("bus_" + id);
        }

        /// <summary>
        /// Returns Unlocked without charging when the bus is already owned. Otherwise it needs at
        /// least the bus price in coins, charges that price, and then records the unlock.
        /// </summary>
        public UnlockStatus UnlockBus(string id)
        {
            if (IsBusUnlocked(id))
                return UnlockStatus.Unlocked;

            ShopData.Bus bus = instance.shopData.GetBus(id);
            if (GetCoin() < bus.price)
                return UnlockStatus.NotEnoughCoin;

            ConsumeCoin(bus.price);
            SecurePlayerPrefs.SetBool("bus_" + id, true);

            // Any bus other than "bus_1" completes the just gotta have more achievement when the
            // player is signed in.
            if (id != "bus_1" && Social.localUser != null && Social.localUser.authenticated)
            {
                Social.ReportProgress(GPGSIds.achievement_just_gotta_have_more, 100.0f, (bool success) => { });
            }

            Analytics.instance.LogEvent("Unlock Bus", id);

            return UnlockStatus.Unlocked;
        }
        
        // Coin
        public int GetCoin()
        {
            // The coin balance lives only in the "coin" pref and is read fresh on every call.
            return SecurePlayerPrefs.GetInt("coin");
        }

        /// <summary>
        /// Subtracts without a floor, so it returns and stores whatever results. UnlockBus and
        /// Upgrade compare GetCoin with the price before calling it.
        /// </summary>
        public int ConsumeCoin(int value)
        {
            int coin = GetCoin() - value;
            SecurePlayerPrefs.SetInt("coin", coin);
            return coin;
        }

        /// <summary>
        /// Credits coins from finished games in GameFinish and from validated purchases in
        /// ProcessPurchase, and returns the new balance.
        /// </summary>
        public int AddCoin(int value)
        {
            int coin = GetCoin() + value;
            SecurePlayerPrefs.SetInt("coin", coin);
            return coin;
        }

        // Records
        string GetRecordKey(string busId, RecordType type)
        {
            // Builds keys such as "bestScore_bus_2" from the record type name and the bus id.
            return "best" + type.ToString() + "_" + busId;
        }

        public int GetRecord(string busId, RecordType type)
        {
            return SecurePlayerPrefs.GetInt(GetRecordKey(busId, type));
        }

        /// <summary>
        /// Keeps a per-bus best value and returns how much it improved. With 1200 stored,
        /// submitting 1500 saves it and returns 300. Submitting 1200 or 1000 returns 0 and leaves
        /// the stored value as it is.
        /// </summary>
        public int SubmitRecord(string busId, RecordType type, int value)
        {
            string key = GetRecordKey(busId, type);
            int currentRecord = SecurePlayerPrefs.GetInt(key);
            if (currentRecord < value)
            {
                SecurePlayerPrefs.SetInt(key, value);
                return value - currentRecord;
            }
            return 0;
        }

        // Upgrade
        string GetUpgradeKey(string busId, UpgradeType type)
        {
            // Builds keys such as "upgradeEngine_bus_1". The stored number counts purchased levels
            // only.
            return "upgrade" + type.ToString() + "_" + busId;
        }

        public int GetUpgrade(string busId, UpgradeType type)
        {
            // Returns purchased levels, excluding the bus's own base stat from shopData.
            return SecurePlayerPrefs.GetInt(GetUpgradeKey(busId, type));
        }

        /// <summary>
        /// Price depends only on purchased levels, not on the bus's base stat.
        /// </summary>
        public int GetUpgradePrice(string busId, UpgradeType type)
        {
            int price = PlayerUpgradeBasePrice;
            int currentUpgrade = GetUpgrade(busId, type);
            if (currentUpgrade > 0)
            {
                price = currentUpgrade * PlayerUpgradeFactor;
            }
            return price;
        }

        /// <summary>
        /// The effective level is the bus base stat plus purchased levels, capped by the matching
        /// max field. For example, engine 3 with maxEngine 5 and 1 purchased gives 4, which is
        /// below 5. The upgrade is allowed at a price of 1 * 500 = 500. It reaches 5, which
        /// completes the achievement, and the next call returns MaxLevel.
        /// </summary>
        public UpgradeStatus Upgrade(string busId, UpgradeType type)
        {
            ShopData.Bus bus = instance.shopData.GetBus(busId);
            string upgradeKey = GetUpgradeKey(busId, type);
            int currentUpgrade = SecurePlayerPrefs.GetInt(upgradeKey);
            int baseUpgrade = 0;
            int maxUpgrade = 0;

            switch (type)
            {
                case UpgradeType.Engine:
                    baseUpgrade = bus.engine;
                    maxUpgrade = bus.maxEngine;
                    break;
                case UpgradeType.Steering:
                    baseUpgrade = bus.steering;
                    maxUpgrade = bus.maxSteering;
                    break;
                case UpgradeType.Suspension:
                    baseUpgrade = bus.suspension;
                    maxUpgrade = bus.maxSuspension;
                    break;
                case UpgradeType.Chasis:
                    baseUpgrade = bus.chasis;
                    maxUpgrade = bus.maxChasis;
                    break;
            }

            // Checked before the coin balance, so a maxed stat reports MaxLevel even when the
            // player cannot afford anything.
            if (baseUpgrade + currentUpgrade >= maxUpgrade)
            {
                return UpgradeStatus.MaxLevel;
            }

            int price = GetUpgradePrice(busId, type);
            if (GetCoin() < price)
                return UpgradeStatus.NotEnoughCoin;

            // Saves the new purchased level first, then charges the price computed from the
            // previous level.
            SecurePlayerPrefs.SetInt(upgradeKey, currentUpgrade + 1);

            ConsumeCoin(price);

            // Uses the level after this purchase to detect that the stat has just reached its cap.
            if (baseUpgrade + currentUpgrade + 1 >= maxUpgrade && Social.localUser != null && Social.localUser.authenticated)
            {
                Social.ReportProgress(GPGSIds.achievement_its_worth_the_wait, 100.0f, (bool success) => { });
            }
            // Marks that at least one upgrade has ever been bought.
            SecurePlayerPrefs.SetBool("upgradedOnce", true);

            Analytics.instance.LogEvent("Upgrade", bus.id, type.ToString(), price);

            return UpgradeStatus.Success;
        }

        // IAP
        private bool IsIAPInited()
        {
            // The store is usable only after OnInitialized has supplied both objects.
            return storeController != null && storeExtensionProvider != null;
        }

        /// <summary>
        /// Registers five consumable coin products and starts asynchronous store setup. The result
        /// arrives later through OnInitialized or OnInitializeFailed. Until then every store method
        /// below returns early.
        /// </summary>
        private void InitIAP()
        {
            if (IsIAPInited())
                return;

            var module = StandardPurchasingModule.Instance();
            var builder = ConfigurationBuilder.Instance(module);

            builder.Configure<IGooglePlayConfiguration>().SetPublicKey(string.Empty);
            builder.AddProduct("coin.1", ProductType.Consumable, ToIDs("coin.1"));
            builder.AddProduct("coin.2", ProductType.Consumable, ToIDs("coin.2"));
            builder.AddProduct("coin.3", ProductType.Consumable, ToIDs("coin.3"));
            builder.AddProduct("coin.4", ProductType.Consumable, ToIDs("coin.4"));
            builder.AddProduct("coin.5", ProductType.Consumable, ToIDs("coin.5"));

            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// Maps one product id to per-store ids. Google Play uses the bare id, while the Apple App
        /// Store id is the bundle identifier plus "." plus the id.
        /// </summary>
        IDs ToIDs(string id)
        {
            IDs result = new IDs();
            result.Add(id, GooglePlay.Name);
            result.Add(Application.bundleIdentifier + "." + id, AppleAppStore.Name);
            return result;
        }

        /// <summary>
        /// Keeping both references is what makes IsIAPInited true.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            this.storeController = controller;
            this.storeExtensionProvider = extensions;
        }

        /// <summary>
        /// Only logs the failure. The store stays uninitialized, so GetProduct returns null and
        /// Purchase does nothing.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogError("OnInitializeFailed: " + error);
        }

        /// <summary>
        /// Returns null when the store is not ready or the product cannot be bought now. Callers
        /// can use this to hide offers.
        /// </summary>
        public Product GetProduct(string id)
        {
            if (!IsIAPInited())
                return null;

            var product = storeController.products.WithID(id);
            if (product.availableToPurchase)
            {
                return product;
            }
            
            return null;
        }

        /// <summary>
        /// Forwards to the two-argument overload with no callback.
        /// </summary>
        public void Purchase(string id)
        {
            if (!IsIAPInited())
                return;

            Purchase(id, null);
        }

        /// <summary>
        /// Logs an attempt and starts the platform purchase flow. The outcome comes back later
        /// through ProcessPurchase or OnPurchaseFailed.
        /// </summary>
        public void Purchase(string id, Action<bool> callback)
        {
            if (!IsIAPInited())
                return;

            Analytics.instance.LogEvent("In App Purchase", id, "attempt");
            storeController.InitiatePurchase(id);
        }

        /// <summary>
        /// Validates the receipt locally with the bundled tangle data. An IAPSecurityException
        /// marks the purchase invalid, and then no coins are granted.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            bool validPurchase = true;

            CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);

            try
            {
                validator.Validate(e.purchasedProduct.receipt);
                Debug.Log("Receipt is valid");
            }
            catch (IAPSecurityException)
            {
                Debug.Log("Invalid receipt, not unlocking content");
                validPurchase = false;
                Analytics.instance.LogEvent("In App Purchase", e.purchasedProduct.definition.id, "failed");
            }

            // Maps product ids to coin amounts. An id outside the five listed gives 0 coins but
            // still shows the thank-you window.
            if (validPurchase)
            {
                int coin = 0;
                switch (e.purchasedProduct.definition.id)
                {
                    case "coin.1":
                        coin = 5000;
                        break;
                    case "coin.2":
                        coin = 25000;
                        break;
                    case "coin.3":
                        coin = 75000;
                        break;
                    case "coin.4":
                        coin = 300000;
                        break;
                    case "coin.5":
                        coin = 1000000;
                        break;
                }
                AddCoin(coin);
                // Shows the shared alert window through WindowManager and fills in the granted
                // amount.
                WindowAlert windowAlert = (WindowManager.instance.ShowWindow(Global.WindowAlert) as WindowAlert);
                windowAlert.SetContent("Thank You!", "You received " + coin + " coins!");

                Analytics.instance.LogEvent("In App Purchase", e.purchasedProduct.definition.id, "success");
            }

            // Returns Complete for both valid and invalid receipts. Unity IAP then treats the
            // transaction as finished and does not deliver it again.
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Turns known failure reasons into user-facing text. Any other reason, such as a user
        /// cancel, leaves the text empty, so no window opens.
        /// </summary>
        public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
        {
            string error = string.Empty;
            switch (r)
            {
                case PurchaseFailureReason.Unknown:
                    error = "Unknown error occured, please try again later.";
                    break;
                case PurchaseFailureReason.ExistingPurchasePending:
                    error = "You've already purchased this item.";
                    break;
                case PurchaseFailureReason.PaymentDeclined:
                    error = "Payment declined";
                    break;
                case PurchaseFailureReason.ProductUnavailable:
                    error = "This product is not available, please try again later.";
                    break;
                case PurchaseFailureReason.SignatureInvalid:
                    error = "Invalid purchase signature.";
                    break;
            }
            if (!string.IsNullOrEmpty(error))
            {
                WindowAlert windowAlert = (WindowManager.instance.ShowWindow(Global.WindowAlert) as WindowAlert);
                windowAlert.SetContent("Error", error);
            }
        }

        /// <summary>
        /// Sets the skybox material tint back to white and the ambient sky color back to
        /// NormalAmbient when the application quits.
        /// </summary>
        void OnApplicationQuit()
        {
            RenderSettings.skybox.color = Color.white;
            RenderSettings.ambientSkyColor = NormalAmbient;
        }
    }
}
