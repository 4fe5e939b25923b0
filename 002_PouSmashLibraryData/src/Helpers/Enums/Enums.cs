/*
 * Declares the game's shared named constants as enums: screens, enemies, spells, episodes,
 * products, tutorial steps, error codes and more. Most are byte-backed and numbered from zero in
 * declaration order; a member after an explicit value counts up from that value. Many enums give
 * one value several names by setting an alias equal to an earlier member, and aliases add no
 * value, so they compare equal and one switch cannot list two of them as separate cases. Inserting
 * or reordering members shifts every implicit value after them, and C# allows an enum to hold
 * duplicate values without any error.
 */
namespace PouSmashLibrary.Data.Helpers.Enums
{
    /// <summary>
    /// Numbered 0 to 8 with None first, so default(AchievementTypes) is None.
    /// </summary>
    public enum AchievementTypes : byte
    {
        None,
        Kill,
        Progress,
        SpendResource,
        Survival,
        Upgrade,
        Unlock,
        Consecutive,
        Social,
    }
    
    /// <summary>
    /// The first six members run 0 to 5, and the group after the blank line continues from 6 up to
    /// Unity at 12; inserting a member anywhere shifts all later values.
    /// </summary>
    public enum AdSource : byte
    {
        None,
        Victory,
        Failed,
        Survival,
        Store,
        Shield,

        ChartboostStory,
        ChartboostSurvival,
        FreeShopPanel,
        Player,
        Rogue,
        StartGame,
        Unity
    }
    
    /// <summary>
    /// Int-backed with no aliases, so each of the 26 members has its own value, from Login at 0 to
    /// the last at 25, and ToString returns that member's own name.
    /// </summary>
    public enum AnalyticsEvents
    {
        Login,
        ConvertAccountToFacebook,
        TutorialStepChange,
        LevelStart,
        LevelComplete,
        LevelFail,
        SurvivalStart,
        SurvivalComplete,
        SpellUse,
        SpellPurchaseStart,
        SpellPurchaseComplete,
        SpellUpgradeStart,
        SpellUpgradeComplete,
        SkillUse,
        SkillUpgradeStart,
        SkillUpgradeComplete,
        ChiEnergyIncrease,
        ChiEnergyDecrease,
        RewardedVideoWatch,
        ChartboostAdError,
        UnityAdError,
        PaymentStart,
        PaymentSuccessful,
        PaymentFail,
        FirstPayment,
        OneSignalNotificationStateChanged
    }

    /// <summary>
    /// No member sets or shares a value, so values run upward from AngerLevel at 0 and ToString
    /// always gives the member's own name.
    /// </summary>
    public enum AnimationParameters
    {
        AngerLevel,
        IsAttacking,
        IsEnraging,
        IsInterrupted,
        IsShortInterrupted,
        IsVictorious,
        IsDefeated,
        IsShortDefeated,

        /// <summary>
        /// Blank lines only group members; Direction continues the count at 8 after IsShortDefeated
        /// at 7.
        /// </summary>
        Direction,
        IsDead,
        IsSkillDead,
        UsingWeapon,
        WeaponAnimation,

        IsDigging,
        IsInvisible,
        IsReturning,
        IsBurrowing,
        IsPlayingDead,
        IsDraining,
        IsShieldWalking,
        IsBracing,
        IsRaisingShield,

        AttackLaunch,
        AttackLevel,
        AttackType,
        Enrage,
        Interrupt,
        ShortInterrupt,
        Defeat,
        ShortDefeat,
        Victory,
        IsTeleportingOut,
        IsBurrowingToEarth,
        IsComingUpFromEarth,
        IsSuckingLife,
        IsShielded,
        IsWalkingShield
    }
    
    /// <summary>
    /// None is 0 and ShortBossTextures is 9; the three names at the end reuse 1, 2 and 3 instead of
    /// adding values.
    /// </summary>
    public enum AssetBundleTypes : byte
    {
        None,
        EnemyPrefabsAndTextures,
        BackgroundTextures,
        BonusLevelBackgroundTextures,
        Videos,
        Audio,
        Essentials,
        BossTextures,
        ShortEnemyPrefabsAndTextures,
        ShortBossTextures,

        /// <summary>
        /// Either name parses to the same value, but ToString on 1 may return either
        /// EnemyPrefabsAndTextures or EnemyTextures, because which name is returned for a shared
        /// value is not defined.
        /// </summary>
        EnemyTextures = EnemyPrefabsAndTextures,
        Backgrounds = BackgroundTextures,
        BonusLevelBackgrounds = BonusLevelBackgroundTextures
    }
    
    /// <summary>
    /// Left is 0, so default(BorderTypes) is Left, not None; None aliases Null at 6, and the corner
    /// values and Middle follow at 7 to 10.
    /// </summary>
    public enum BorderTypes : byte
    {
        Left,
        Right,
        Bottom,
        Top,
        AttackBorder,
        ShieldBorder,
        Null,
        TopLeft,
        TopRight,
        BottomLeft,
        Middle,

        /// <summary>
        /// AuraHealth and Shield both equal ShieldBorder (5) and Hero equals AttackBorder (4), so a
        /// test for ShieldBorder also matches those names.
        /// </summary>
        AuraHealth = ShieldBorder,
        Shield = ShieldBorder,
        Hero = AttackBorder,
        None = Null,
    }
    
    /// <summary>
    /// SmashButton is 0, so an unset ButtonType field reads as SmashButton.
    /// </summary>
    public enum ButtonType : byte
    {
        SmashButton,
        PlayButton
    }

    public enum CinematicInteractionType : byte
    {
        None,
        CloudTransition,
        PhoneCall,
        Message
    }

    /// <summary>
    /// Each episode takes four consecutive values in the order PrepareForBoss, AfterBoss,
    /// BeforeBonus, AfterBonus, starting at 3. Episode n's PrepareForBoss is therefore 4n - 1:
    /// Episode3PrepareForBoss is 11 and Episode3AfterBonus is 14.
    /// </summary>
    public enum CinematicType : byte
    {
        None,
        Opening,
        Ending,

        Episode1PrepareForBoss,
        Episode1AfterBoss,
        Episode1BeforeBonus,
        Episode1AfterBonus,

        Episode2PrepareForBoss,
        Episode2AfterBoss,
        Episode2BeforeBonus,
        Episode2AfterBonus,

        Episode3PrepareForBoss,
        Episode3AfterBoss,
        Episode3BeforeBonus,
        Episode3AfterBonus,

        Episode4PrepareForBoss,
        Episode4AfterBoss,
        Episode4BeforeBonus,
        Episode4AfterBonus,

        /// <summary>
        /// Intro and LevelEnd are aliases of Opening (1) and Ending (2), not new cinematics.
        /// </summary>
        Intro = Opening,
        LevelEnd = Ending
    }
    
    /// <summary>
    /// Only three values are distinct: Development 0, Release 1 and Local 2. Every other name is an
    /// alias, so parsing Prd or Live yields Release.
    /// </summary>
    public enum ClientEnvironment
    {
        Development,
        Release,
        Local,

        Test = Development,
        Pou = Release,
        Live = Release,
        Production = Release,
        Prd = Release
    }
    
    /// <summary>
    /// Five distinct values, Enemy 0 to Boss 4; the three names at the end reuse PlayerWeapon (3)
    /// and EnemyWeapon (2), so at run time they cannot be told apart from those.
    /// </summary>
    public enum CollidableObjectTypes : byte
    {
        Enemy,
        Border,
        EnemyWeapon,
        PlayerWeapon,
        Boss,

        Player = PlayerWeapon,
        Throwable = EnemyWeapon,
        PlayerThrowable = EnemyWeapon
    }
    
    /// <summary>
    /// Starts at 1, so 0, the value of an unset field, names no member; Circle and Square alias the
    /// same 1 and 2.
    /// </summary>
    public enum ColliderTypes : byte
    {
        CircleCollider2D = 1,
        BoxCollider2D,

        Circle = CircleCollider2D,
        Square = BoxCollider2D
    }
    
    /// <summary>
    /// None 0, Streak 1, Total 2.
    /// </summary>
    public enum ComboSubTypes : byte
    {
        None,
        Streak,
        Total
    }
    
    /// <summary>
    /// DoubleKill is 0 and there is no None member, so an unset field already reads as DoubleKill.
    /// </summary>
    public enum ComboTypes : byte
    {
        DoubleKill,
        TripleKill
    }

    /// <summary>
    /// Combo is 1 and LevelInRow is 2; 0 has no name.
    /// </summary>
    public enum ConsecutiveTypes : byte
    {
        Combo = 1,
        LevelInRow
    }
    
    /// <summary>
    /// Byte-backed with 59 distinct screens, from Unknown 0 to CoinOffer 58, well under the byte
    /// limit of 255; the names after CoinOffer add no values.
    /// </summary>
    public enum ContentType : byte
    {
        Unknown,
        MainMenu,
        Game,
        Victory,
        GameOver,
        GeneralInformation,
        Map,
        Upgrade,
        SpellUpgrade,
        BaseUpgrade,
        DailyReward,
        PurchaseItem,
        SpellSelection,
        AddSpell,
        Loading,
        EnemiesInfo,
        Pause,
        NotEnoughChi,
        Shield,
        GameUpdate,
        SpellInfo,
        ShieldPopup,
        ShieldInfo,
        Cinematic,
        NoInternet,
        Confirm,
        SkillUpgrade,
        AchievementPopup,
        GameTypeSelectionPopup,
        AchievementNotice,
        Award,
        UpdateUserNamePopup,
        SurivalEndingPopup,
        FacebookEncouragementPopup,
        RatingPopup,
        AchievementScreen,
        LeaderboardScreen,
        LoginPopup,
        AssetBundleLoadingPopup,
        ErrorPopup,
        FacebookOverridePopup,
        BuySpellInfoPopup,
        InformationPopup,
        SinglePurchasePopup,
        SingleSpellPurchasePopup,
        GameFinishPopup,
        SendMailPopup,
        DownloadFailedPopup,
        NotificationPopup,
        AgreementPopup,
        UnderConstructionPopup,
        ChiEnergy,
        SettingsPopup,
        PreferredWeaponShop,
        RandomShop,
        GetFreeChi,
        SpecialOffer,
        NeonOffer,
        CoinOffer,

        // Names the scripts open or await a screen under, pointed at the screen's value above
        Empty = Unknown,
        /// <summary>
        /// GamePanel and LevelSelectionPopup both equal Game (2), so a switch over ContentType can
        /// list only one of them as a case.
        /// </summary>
        GamePanel = Game,
        LevelSelectionPopup = Game,
        RewardScreenPopup = Victory,
        VictoryPopup = Victory,
        IntroAnimView = Victory,
        GameOverScreenPopup = GameOver,
        GameOverPopup = GameOver,
        GeneralInformationScreenPopup = GeneralInformation,
        MapPanelView = Map,
        MapPanel = Map,
        Menu = Map,
        MenuPanel = Map,
        WorldMap = Map,
        UpgradePopup = Upgrade,
        UpgradeScreen = Upgrade,
        SpellsPopup = SpellUpgrade,
        SpellScreen = SpellUpgrade,
        SpellShop = SpellUpgrade,
        AuraSkinsPopup = BaseUpgrade,
        /// <summary>
        /// Six names resolve to PurchaseItem (11), so a check for PurchaseItem covers each of them.
        /// </summary>
        Store = PurchaseItem,
        StorePopup = PurchaseItem,
        StoreChi = PurchaseItem,
        ChiStore = PurchaseItem,
        Shop = PurchaseItem,
        InAppStore = PurchaseItem,
        LoseParams = SpellSelection,
        MainMenuPopup = SpellSelection,
        UpgradeSelect = SpellSelection,
        IslandMapFirstTimePopup = SpellSelection,
        BuySpellCrystals = AddSpell,
        LoadingPopup = Loading,
        EnemyMenu = EnemiesInfo,
        InGameMenu = Pause,
        PausePopupView = Pause,
        NotEnoughChiPopup = NotEnoughChi,
        InsufficientFundsPopup = NotEnoughChi,
        NotEnoughMoneyPopupView = NotEnoughChi,
        ChiDeficitPopup = NotEnoughChi,
        ShieldsPopup = Shield,
        GameUpdatePopup = GameUpdate,
        SpellInfoScreenPopup = SpellInfo,
        PowerUps = ShieldPopup,
        NoMoneyPopup = ShieldPopup,
        ShieldInfoPopup = ShieldInfo,
        CinematicPopup = Cinematic,
        CinematicView = Cinematic,
        NoInternetConnection = DownloadFailedPopup,
        ConfirmPopup = Confirm,
        ConfirmPopupView = Confirm,
        AdPopup_NotEnoughGoldForUpgrade = Confirm,
        SkillsPopup = SkillUpgrade,
        UpgradeSkills = SkillUpgrade,
        SkillTree = SkillUpgrade,
        GameTypeSelection = GameTypeSelectionPopup,
        AwardsScreenPopup = Award,
        SurvivalGameOverParams = SurivalEndingPopup,
        SurvivalEndingPopup = SurivalEndingPopup,
        PopupRatePopup = RatingPopup,
        LeaderboardScreenPopup = LeaderboardScreen,
        LeaderboardPopup = LeaderboardScreen,
        Leaderboard = LeaderboardScreen,
        AssetBundleLoadingPopupView = AssetBundleLoadingPopup,
        Error = ErrorPopup,
        FacebookPopup = FacebookOverridePopup,
        IslandMapInformationPopup = InformationPopup,
        LevelStartSinglePurchasePopup = SinglePurchasePopup,
        SingleSpellPurchasePopupView = SingleSpellPurchasePopup,
        NotificationPopupView = NotificationPopup,
        NotificationRequestPopup = NotificationPopup,
        UserAgreementPopup = AgreementPopup,
        UserAgreementPopupView = AgreementPopup,
        ServerUnderConstructionPopup = UnderConstructionPopup
    }

    /// <summary>
    /// Forward 0 to Stationary 4; Down, Up and None alias Forward, Backward and Stationary, so an
    /// unset field reads as both Forward and Down.
    /// </summary>
    public enum DirectionTypes : byte
    {
        Forward,
        Left,
        Right,
        Backward,
        Stationary,

        Down = Forward,
        Up = Backward,
        None = Stationary,
        // The player's fireballs fly up (WhirlWind leaves Up throwables alone; BaseThrowableBehaviour moves them).
        Fireball = Backward,
    }
    
    public enum DroppableTypes : byte
    {
        None,
        Heal,
        Bomb,
        Chi,
        IceFreeze,
        Boomerang
    }
    
    /// <summary>
    /// Int-backed because values reach 445, beyond a byte. Members start at 1, so 0 names no enemy,
    /// and the regions leave gaps such as 8 and 9 or 27 and 28.
    /// </summary>
    public enum EnemyType
    {
        #region Level1
		
        Obsadex = 1,
        StoneThrowerObsadex,
        ArrowThrowerObsadex,
        Civilian1,
        Ani,
        WendigoRunner,
        WendigoShooter,
        /// <summary>
        /// Restarts the count at 10, so BaykokArcher is 11, FlyingHead 12 and WhinTosser 13;
        /// WendigoShooter before it is 7.
        /// </summary>
        BaykokRunner = 10,
        BaykokArcher,
        FlyingHead,
        WhinTosser,
        #endregion
		
        #region Level2
        /// <summary>
        /// Supay 20 through Miner 26 count up one at a time, then Jackuu jumps to 29.
        /// </summary>
        Supay = 20,
        Cadejo,
        HuayChivo,
        MapinguariSpawn,
        Civilian2,
        Mapinguari,
        Miner,
        Jackuu = 29,
        #endregion
		
        #region Level3
        /// <summary>
        /// YaramaYaWho 30 through MokoiSpawn 38; Enemy_030 at the end of the enum is an alias of
        /// this 30.
        /// </summary>
        YaramaYaWho = 30,
        Balor,
        Croco,
        Mokoi,
        Civilian3,
        Yowie,
        Kangaroo,
        KangarooSpawn,
        MokoiSpawn,
        #endregion
		
        #region Level4
        /// <summary>
        /// Banshee 40 through Civilian4 44; Celion is set to 45, which the count would reach
        /// anyway, and LadyMia to 49.
        /// </summary>
        Banshee = 40,
        VampireGirl,
        Aldor,
        BlackWizard,
        Civilian4,
        Celion = 45,
        LadyMia = 49,
        #endregion
		
        #region MiniBosses
        /// <summary>
        /// 39 falls between MokoiSpawn (38) and Banshee (40), so it collides with neither region.
        /// </summary>
        StoneBoss = 39,
        /// <summary>
        /// WendigoRunnerMiniBoss 106 is 100 above WendigoRunner (6), SupayMiniBoss 220 is 200 above
        /// Supay (20), and BansheeMiniBoss 440 is 400 above Banshee (40).
        /// </summary>
        WendigoRunnerMiniBoss = 106,
        WendigoShooterMiniBoss,
        BaykokRunnerMiniBoss = 110,
        BaykokArcherMiniBoss,
        FlyingHeadMiniBoss,
        WhintosserMiniBoss,


        SupayMiniBoss = 220,
        CadejoMiniBoss,
        HuayChivoMiniBoss,

        MapinguariMiniBoss = 225,

        /// <summary>
        /// Takes 226, one after MapinguariMiniBoss at 225.
        /// </summary>
        MinerMiniBoss,

        YaramaYaWhoMiniBoss = 330,
        BalorMiniBoss,
        CrocoMiniBoss,
        MokoiMiniBoss,
        YowieMiniBoss = 335,
        KangarooMiniBoss = 337,

        BansheeMiniBoss = 440,
        VampireGirlMiniBoss,
        AldorMiniBoss,
        BlackWizardMiniBoss,
        CelionMiniBoss = 445,
        #endregion

        Enemy_030 = YaramaYaWho,
        /// <summary>
        /// 114 follows WhintosserMiniBoss (113), and no other member uses it.
        /// </summary>
        FirstCouatlMiniBoss = 114
    }

    /// <summary>
    /// Stone 0 and Arrow 1; All is set apart at 20 instead of following at 2.
    /// </summary>
    public enum EnemyWeaponTypes : byte
    {
        Stone,
        Arrow,
        All = 20
    }
    
    /// <summary>
    /// Nine distinct values: None 0, FirstChakra 1 to SeventhChakra 7, Survival 8. The rest are
    /// aliases, including pairs such as Episode1 and episode1 that differ only in case; a
    /// case-sensitive Enum.Parse accepts each under its own spelling.
    /// </summary>
    public enum EpisodeTypes : byte
    {
        None,
        FirstChakra,
        SecondChakra,
        ThirdChakra,
        FourthChakra,
        FifthChakra,
        SixthChakra,
        SeventhChakra,
        Survival,

        /// <summary>
        /// Every alias points at one of the nine values, so Episode2, Easy and TropicalBoss all
        /// equal 2 and compare equal.
        /// </summary>
        Empty = None,
        none = None,
        Episode_01 = FirstChakra,
        Episode1 = FirstChakra,
        episode1 = FirstChakra,
        Chakra1 = FirstChakra,
        Terra = FirstChakra,
        Genesis = FirstChakra,
        WindBoss = FirstChakra,
        VeryEasy = FirstChakra,
        Episode_02 = SecondChakra,
        Episode2 = SecondChakra,
        episode2 = SecondChakra,
        Chakra2 = SecondChakra,
        Suicide = SecondChakra,
        TropicalBoss = SecondChakra,
        Easy = SecondChakra,
        Episode_03 = ThirdChakra,
        Episode3 = ThirdChakra,
        episode3 = ThirdChakra,
        Chakra3 = ThirdChakra,
        Animals = ThirdChakra,
        StoneBoss = ThirdChakra,
        Medium = ThirdChakra,
        // the last episode the game has
        Earth = ThirdChakra,
        Episode_04 = FourthChakra,
        Episode4 = FourthChakra,
        Episode_05 = FifthChakra,
        Episode_06 = SixthChakra,
        Episode_07 = SeventhChakra,
    }
    
    /// <summary>
    /// Int-backed so that values below zero fit: NotImplemented -10 up to InternalServerError -1,
    /// then OK 0, then positive codes.
    /// </summary>
    public enum ErrorCodes
    {
        NotImplemented = -10,
        DynamoDBQueryError = -9,
        MongoDBQueryError = -8,
        MySqlDBQueryError = -7,
        RedisDBQueryError = -6,
        InternalServerError = -1,
        OK = 0,
        /// <summary>
        /// MissingUserData 1 counts up to MissingPlatformUserId 10. MissingClientVersion then jumps
        /// to 14, leaving 11 to 13 unused, and the count runs on to HourlyBonusAlreadyClaimed at
        /// 22.
        /// </summary>
        MissingUserData = 1,
        InvalidUserSession,
        MissingUserId,
        MissingDeviceType,
        MissingDeviceUniqueId,
        InvalidDeviceUniqueId,
        MissingDeviceToken,
        MissingUserName,
        MissingUserEmail,
        MissingPlatformUserId,
        MissingClientVersion = 14,
        MissingParameter,
        CheatingIsBad,
        NotEnoughBudget,
        NotEnoughEnergy,
        NotEnoughMiniGameRight,
        InvalidPassword,
        DailyRewardAlreadyClaimed,
        HourlyBonusAlreadyClaimed,

        /// <summary>
        /// This run goes from 31 to PaymentIneligibleProduct at 63, below the next block at 71;
        /// adding more than seven members here would run into 71.
        /// </summary>
        MissingReceiptData = 31,
        InvalidReceiptData,
        MissingReceiptSignature,
        MissingProductType,
        MissingPaymentAmount,
        MissingCurrencyCode,
        MissingPaymentID,
        MissingPaymentQuantity,
        MissingProductList,
        InvalidProductList,
        InvalidStoreProduct,
        VerifyIOSPaymentFailed,
        VerifyAndroidPaymentFailed,
        VerifyFacebookPaymentFailed,
        VerifyProductsFailed,
        MissingTransactionID,
        AppleMissingIAPReceipt,
        AppleMissingProductID,
        AppleInvalidProductID,
        AppleInvalidReceipt,
        GoogleInvalidReceipt,
        GoogleMissingIABReceipt,
        GoogleMissingSignature,
        GoogleMissingProductID,
        GoogleInvalidProductID,
        PaymentDataUnavailable,
        MissingPaymentSecret,
        InvalidPaymentSecret,
        PaymentMissingUserID,
        PaymentMissingGameID,
        PaymentInvalidGameID,
        PaymentValidationFailed,
        PaymentIneligibleProduct,

        AlreadyConnectedWithFacebook = 71,
        ConvertAccountToFacebookFailed,
        ConvertFacebookToAccountFailed,

        /// <summary>
        /// MissingSkillId 150 through ShieldAlreadyOwned 161.
        /// </summary>
        MissingSkillId = 150,
        InvalidSkillId,
        SkillInAlreadyUse,
        SkillAlreadyMaxed,
        MissingSpellId,
        InvalidSpellId,
        SpellAlreadyMaxed,
        NotEnoughSpellAmount,
        HomeBaseAlreadyMaxed,
        MissingShieldType,
        InvalidShieldType,
        ShieldAlreadyOwned,

        /// <summary>
        /// MissingLevelId 200 to InvalidEpisodeId 203, then 205 and 206. The run from 210 ends with
        /// MissingAchievementProgress at 219, right below MissingConfigData at 220, so one more
        /// member there would silently share 220.
        /// </summary>
        MissingLevelId = 200,
        InvalidLevelId,
        MissingEpisodeId,
        InvalidEpisodeId,
        UsernameAlreadyOwned = 205,
        MissingTutorialStep,
        MissingLevelResult = 210,
        MissingRemainingHomeBaseHealth,
        MissingSpellList,
        InvalidSpellList,
        MissingSurvivalPoint,
        MissingSurvivalWave,
        InvalidSurvivalProgress,
        MissingAchievementId,
        InvalidAchievementId,
        MissingAchievementProgress,

        /// <summary>
        /// Counts on from 220 to MissingEnemiesData 227 and InvalidEnemiesData 228.
        /// </summary>
        MissingConfigData = 220,
        InvalidConfigData,
        MissingPouSmashSecret,
        InvalidPouSmashSecret,

        MissingEpisodeData,
        InvalidEpisodeData,
        MissingEpisodeLevels,

        MissingEnemiesData,
        InvalidEnemiesData,

        EmptyUsersTable = 240,
        MissingMailSubject = 250,
        MissingMailBody,
        SendingMailError,

        /// <summary>
        /// None equals OK (0), CouldntSendMail equals SendingMailError (252), and
        /// UserAlreadyHasShield equals ShieldAlreadyOwned (161).
        /// </summary>
        None = OK,
        CouldntSendMail = SendingMailError,
        UserAlreadyHasShield = ShieldAlreadyOwned,

        // client side only
        LoginFailed = 300,
        /// <summary>
        /// Follows LoginFailed at 300: Fail is 301, GeneralProblem 302, PurchaseFailed 303 and
        /// VideoPlayFail 304.
        /// </summary>
        Fail,
        GeneralProblem,
        PurchaseFailed,
        VideoPlayFail
    }
    
    public enum FacebookActionTypes
    {
        Reach,
        Unlock,
        Play,
        Win,
        Spend
    }
    
    /// <summary>
    /// The names are lower case, so ToString yields exactly level, slot_machine, mini_game or coin.
    /// </summary>
    public enum FacebookAssociatedObjects
    {
        level,
        slot_machine,
        mini_game,
        coin
    }   

    public enum FacebookRequestTypes
    {
        SendACoin,
        SendInvitation
    }

    /// <summary>
    /// ShareOnWall 0 and ShareAction 1; OnWall and Share both alias ShareOnWall.
    /// </summary>
    public enum FacebookShareTypes : byte
    {
        ShareOnWall,
        ShareAction,

        OnWall = ShareOnWall,
        Share = ShareOnWall
    }
    
    /// <summary>
    /// Only None 0, Story 1 and Survival 2 are distinct. Each other name aliases Story or Survival,
    /// so Dungeon equals Campaign and Boss equals Endless.
    /// </summary>
    public enum GameTypes : byte
    {
        None,
        Story,
        Survival,

        Normal = Story,
        Level = Story,
        Campaign = Story,
        Episode = Story,
        StandardGame = Story,
        ChakraMode = Story,
        Dungeon = Story,
        Endless = Survival,
        SurvivalMode = Survival,
        DailySurvival = Survival,
        StoryLevelInfinite = Survival,
        Portal = Survival,
        Boss = Survival
    }
    
    /// <summary>
    /// Smash 0 to Player 12. The aliases reuse Smash, Skill (2) and Spell (3), so IceFreeze,
    /// Boomerang and Magic are all 3, and Normal (0) is not NormalHit (9).
    /// </summary>
    public enum HitTypes : byte
    {
        Smash,
        DangerArea,
        Skill,
        Spell,
        Shield,
        Target,
        Critical,
        PlayerBaseHit,
        AuraHit,
        NormalHit,
        SkillOrSuperPowerHit,
        Miss,
        Player,

        Normal = Smash, // a smash kill (Cadejo leaves its smoke)
        GreenDeath = Skill,
        IceFreeze = Spell,
        Boomerang = Spell,
        Magic = Spell,
    }
    
    /// <summary>
    /// Post 1 to Retweet 3; 0 has no name.
    /// </summary>
    public enum InteractionTypes : byte
    {
        Post = 1,
        Share,
        Retweet
    }
    
    /// <summary>
    /// Enemy 1 to Civilian 3; an unset field holds 0, which has no name.
    /// </summary>
    public enum KillTypes : byte
    {
        Enemy = 1,
        Weapon,
        Civilian
    }
    
    /// <summary>
    /// None 0, NoSkillSpell 1, JustSkillSpell 2; the blank line leaves no gap.
    /// </summary>
    public enum LevelFinishTypes : byte
    {
        None,
        NoSkillSpell,
        
        JustSkillSpell
    }
   
    /// <summary>
    /// Starts at 1, so 0 has no name.
    /// </summary>
    public enum LevelResultSubTypes : byte
    {
        Regular = 1,
        Streak,
    }
    
    /// <summary>
    /// Five values, None 0 to Quit 4. The aliases map to None, Failed (1) or Succeeded (2), so Win
    /// and Succesful both equal 2.
    /// </summary>
    public enum LevelResults : byte
    {
        None,
        Failed,
        Succeeded,
        CivilianKilled,
        Quit,

        Empty = None,
        Win = Succeeded,
        Success = Succeeded,
        Succesful = Succeeded,
        Fail = Failed,
        Failure = Failed,
        Lose = Failed,
        Lost = Failed,
        Defeat = Failed,
    }
    
    public enum LevelSuccessSubTypes : byte
    {
        None,
        NoDamage
    }

    /// <summary>
    /// Numbered 1 to 4 in declaration order, so comparing two states by value compares their places
    /// in this list; 0 has no name.
    /// </summary>
    public enum LoginStates : byte
    {
        GetServerStatusInfo = 1,
        RequestConfigData,
        DeserializeData,
        RequestUserData
    }

    /// <summary>
    /// Unknown 0 to Pc 4; Undefined aliases Unknown and PlayStore aliases Android (2).
    /// </summary>
    public enum PlatformTypes : byte
    {
        Unknown,
        Ios,
        Android,
        Html5,
        Pc,

        Undefined = Unknown,
        PlayStore = Android
    }

    /// <summary>
    /// None 0, Sand 1, Suicide 2, Animals 3, SoundOfDeath 4. Each alias reuses one of these, so
    /// GreenDeath and mangekyou are both 2.
    /// </summary>
    public enum PlayerSkillTypes : byte
    {
        None,
        Sand,
        Suicide,
        Animals,
        SoundOfDeath,

        GreenDeath = Suicide,
        sandEarth = Sand,
        mangekyou = Suicide,
        inu = Animals
    }

    /// <summary>
    /// None 0 through PouPou 11. WhirlWind and Whirlwind differ only in case and both equal 3, as
    /// does Stun.
    /// </summary>
    public enum PlayerSpellTypes : byte
    {
        None,
        HealPlayer,
        Bomb,
        WhirlWind,
        IceFreeze,
        BouncingDeath,
        SlowTime,
        Fireball,
        CallKnights,
        Consecration,
        Stampede,
        PouPou,

        Empty = None,
        Heal = HealPlayer,
        Death = Bomb,
        Whirlwind = WhirlWind,
        Stun = WhirlWind,
        FreezeEnemy = IceFreeze,
        Boomerang = BouncingDeath,
        Slow = SlowTime,
        SlowGame = SlowTime,
        Hadouken = Fireball,
    }
    
    /// <summary>
    /// None 0 to RemoveAds 6. This RemoveAds is not ProductTypes.RemoveAds (61), so converting one
    /// enum to the other by number does not keep the name.
    /// </summary>
    public enum ProductMainType : byte
    {
        None,
        ChiPackage,
        SpellPurchase,
        SpellUpgrade,
        SpecialOffers,
        StarterPack,
        RemoveAds
    }

    /// <summary>
    /// Each region starts at a set value and counts up: Pack1 to Pack10 are 1 to 10, spell packs 21
    /// to 25, SpellUpgradePack1 31, special offers 41 to 45, starter offers 51 to 53, and RemoveAds
    /// 61.
    /// </summary>
    public enum ProductTypes : byte
    {
        #region Coin Purchases
        Pack1 = 1,
        Pack2,
        Pack3,
        Pack4,
        Pack5,
        Pack6,
        Pack7,
        Pack8,
        Pack9,
        Pack10,
        #endregion
		
        #region Spell Purchases
        SpellPurchasePack1 = 21,
        SpellPurchasePack2,
        SpellPurchasePack3,
        SpellPurchasePack4,
        SpellPurchasePack5,
        #endregion
        
        #region Spell Upgrade
        SpellUpgradePack1 = 31,
        #endregion
		
        #region Special Purchase Pack
        SpecialOffer1 = 41,
        SpecialOffer2,
        SpecialOffer3,
        SpecialOffer4,
        SpecialOffer5,
        #endregion
		
        #region StartOffer
        StarterOffer1 = 51,
        StarterOffer2,
        StarterOffer3,
        #endregion
		
        #region Single Purchase
        RemoveAds = 61,
        #endregion

        /// <summary>
        /// These names alias existing packs, so ChiEnergy50 equals Pack2 (2) and SummonerAmy equals
        /// SpecialOffer3 (43).
        /// </summary>
        ChiEnergy20 = Pack1,
        ChiEnergy50 = Pack2,
        ChiEnergy100 = Pack3,
        WitchBlurin = SpecialOffer1,
        WizardGirls = SpecialOffer2,
        SummonerAmy = SpecialOffer3
    }
    
    public enum PurchaseItemWidth : byte
    {
        // in width units; a row holds two
        One = 1,
        Two
    }

    /// <summary>
    /// ChiEnergy 1 to Skill 4; 0 has no name.
    /// </summary>
    public enum ResourceTypes : byte
    {
        ChiEnergy = 1,
        Spell,
        Shield,
        Skill
    }
    
    /// <summary>
    /// ChiEnergy 1 and Spell 2; Chi_Energy and DefaultCashType both alias ChiEnergy.
    /// </summary>
    public enum RewardTypes : byte
    {
        ChiEnergy = 1,
        Spell,

        Chi_Energy = ChiEnergy,
        DefaultCashType = ChiEnergy
    }

    /// <summary>
    /// Luxury at 3 is the only member, so the values 0 to 2 have no names.
    /// </summary>
    public enum ShieldTypes : byte
    {
        // the golden shield, the best of the three an episode sells
        Luxury = 3
    }

    /// <summary>
    /// Starts at 1 and counts to 3, leaving 0 without a name.
    /// </summary>
    public enum SocialPlatformTypes : byte
    {
        Facebook = 1,
        Twitter,
        Instagram
    }
    
    /// <summary>
    /// FirstInformation 0 to UpgradeHomeBase 10, then Completed 100, then a second run from
    /// LevelStart 20 to AbandonSpinTheWheelTutorial 42. Every step is below 100, so any step
    /// compares less than Completed.
    /// </summary>
    public enum TutorialSteps : byte
    {
        FirstInformation,
        FirstFight,
        LearnSpell,
        UpgradeSpell,
        UnlockSpell,
        BewareTheHumans,
        PurchaseShield,
        UnlockSkill,
        BossFight,
        UnlockSurvival,
        UpgradeHomeBase,

        Completed = 100,

        /// <summary>
        /// These aliases reuse step values: HitColors and FirstThrowCompleted are both FirstFight
        /// (1), and Finished is Completed (100).
        /// </summary>
        WelcomeTutorialFinished = FirstInformation,
        HitColors = FirstFight,
        FirstThrowCompleted = FirstFight,
        TutorialStep2 = LearnSpell,
        UpgradeButtonAnimation = UpgradeSpell,
        SpellUpgrade = UpgradeSpell,
        TutorialStep6 = PurchaseShield,
        BuyGoldenChakra = PurchaseShield,
        TutorialCompleted = Completed,
        Finished = Completed,
        AllStepsCompleted = Completed,

        // steps no tutorial of this game reaches
        LevelStart = 20,
        Level5Extra,
        PouPouStart,
        MapSelectionAfterFirstPointLevel,
        SurvivalTutorialWalkAround,
        FirstTapFinished,
        ThirdTapFinished,
        FourthTapFinished,
        FifthTapFinished,
        SixthTapFinished,
        SkillSelected,
        SpellSelected,
        SkillTested,
        SpellTested,
        GameWelcome,
        KillACreature,
        SelectASpell,
        CastASpell,
        SpellChargeUp,
        LevelCompleted,
        SpinTheWheel,
        AcceptSpinTheWheelReward,
        AbandonSpinTheWheelTutorial
    }
    
    public enum UpgradeObjectTypes : byte
    {
        None,
        Spell,
        Skill,
        Aura,
        Shiled,
    }

    /// <summary>
    /// Spell is 0 and Skill is 1 here, one below Spell 1 and Skill 2 in UpgradeObjectTypes, so
    /// casting one enum to the other by number gives a different member.
    /// </summary>
    public enum UpgradeType : byte
    {
        Spell,
        Skill
    }
}
