namespace PouSmashLibrary.Data.Helpers.Enums
{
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
    
    public enum AdSource : byte
    {
        None,
        Victory,
        Failed,
        Survival,
        Store,
        Shield,
    }
    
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
        IsRaisingShield
    }
    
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
        ShortBossTextures
    }
    
    public enum BorderTypes : byte
    {
        Left,
        Right,
        Bottom,
        Top,
        AttackBorder,
        ShieldBorder
    }
    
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
        Episode4AfterBonus
    }
    
    public enum ClientEnvironment
    {
        Development,
        Release,
        Local
    }
    
    public enum CollidableObjectTypes : byte
    {
        Enemy,
        Border,
        EnemyWeapon,
        PlayerWeapon,
        Boss
    }
    
    public enum ColliderTypes : byte
    {
        CircleCollider2D = 1,
        BoxCollider2D
    }
    
    public enum ComboSubTypes : byte
    {
        None,
        Streak,
        Total
    }
    
    public enum ConsecutiveTypes : byte
    {
        Combo = 1,
        LevelInRow
    }
    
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
        UnderConstructionPopup
    }

    public enum DirectionTypes : byte
    {
        Forward,
        Left,
        Right,
        Backward,
        Stationary,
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
        BaykokRunner = 10,
        BaykokArcher,
        FlyingHead,
        WhinTosser,
        #endregion
		
        #region Level2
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
        Banshee = 40,
        VampireGirl,
        Aldor,
        BlackWizard,
        Civilian4,
        Celion = 45,
        LadyMia = 49,
        #endregion
		
        #region MiniBosses
        StoneBoss = 39,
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
        CelionMiniBoss = 445
        #endregion
    }

    public enum EnemyWeaponTypes : byte
    {
        Stone,
        Arrow,
        All = 20
    }
    
    public enum EpisodeTypes : byte
    {
        None,
        FirstChakra,
        SecondChakra,
        ThirdChakra,
        FourthChakra,
        FifthChakra,
        SixthChakra,
        SeventhChakra
    }
    
    public enum ErrorCodes
    {
        NotImplemented = -10,
        DynamoDBQueryError = -9,
        MongoDBQueryError = -8,
        MySqlDBQueryError = -7,
        RedisDBQueryError = -6,
        InternalServerError = -1,
        OK = 0,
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
        SendingMailError
    }
    
    public enum FacebookActionTypes
    {
        Reach,
        Unlock,
        Play,
        Win,
        Spend
    }
    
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

    public enum FacebookShareTypes : byte
    {
        ShareOnWall,
        ShareAction
    }
    
    public enum GameTypes : byte
    {
        None,
        Story,
        Survival
    }
    
    public enum HitTypes : byte
    {
        Smash,
        DangerArea,
        Skill,
        Spell,
        Shield,
    }
    
    public enum InteractionTypes : byte
    {
        Post = 1,
        Share,
        Retweet
    }
    
    public enum KillTypes : byte
    {
        Enemy = 1,
        Weapon,
        Civilian
    }
    
    public enum LevelFinishTypes : byte
    {
        None,
        NoSkillSpell,
        
        JustSkillSpell
    }
   
    public enum LevelResultSubTypes : byte
    {
        Regular = 1,
        Streak,
    }
    
    public enum LevelResults : byte
    {
        None,
        Failed,
        Succeeded
    }
    
    public enum LevelSuccessSubTypes : byte
    {
        None,
        NoDamage
    }

    public enum PlatformTypes : byte
    {
        Unknown,
        Ios,
        Android,
        Html5,
        Pc,
    }

    public enum PlayerSkillTypes : byte
    {
        None,
        Sand,
        Suicide,
        Animals,
        SoundOfDeath,
    }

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
        Consecration
    }
    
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
        RemoveAds = 61
        #endregion
    }
    
    public enum ResourceTypes : byte
    {
        ChiEnergy = 1,
        Spell,
        Shield,
        Skill
    }
    
    public enum RewardTypes : byte
    {
        ChiEnergy = 1,
        Spell
    }

    public enum SocialPlatformTypes : byte
    {
        Facebook = 1,
        Twitter,
        Instagram
    }
    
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

        Completed = 100
    }
    
    public enum UpgradeObjectTypes : byte
    {
        None,
        Spell,
        Skill,
        Aura,
        Shiled,
    }
}
