/*
 * Parameter objects handed to ContentManagerBase.Open to show a screen or popup. The base class
 * carries the content type, which picks the registered view, and the sorting order that the
 * manager fills in. Each subclass fixes the content type in its constructor and adds the data one
 * view needs: texts, levels, spell or product types, or button callbacks. ContentManagerBase
 * pushes the params onto a stack together with the view. When the view above closes, these params
 * become ActiveParams again.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.DTOs;
using Assets.Scripts.DTOs.UserDatas;
using Assets.Scripts.Views.Popups;
using PouSmashLibrary.Data.Helpers;
using Enums = PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.Navigation.Models
{
    public class NavParams
    {
        /// <summary>
        /// Leaves ContentType at the enum's default value, so the caller must assign it before
        /// calling Open; otherwise the Definitions lookup uses that default.
        /// </summary>
        public NavParams()
        {
        }

        public NavParams(Enums.ContentType contentType)
        {
            this.ContentType = contentType;
        }

        /// <summary>
        /// Key into ContentManagerBase.Definitions; when no view is registered under it, Open logs
        /// a message and returns null without showing anything.
        /// </summary>
        public Enums.ContentType ContentType { get; set; }

        public Action<bool> CloseCallback { get; set; }

        public Action OpenCallback { get; set; }

        /// <summary>
        /// Overwritten by ContentManagerBase.Open with CurrentOrder (parent canvas order plus 5; a
        /// canvas at 10 gives 15), so any value the caller sets here does not survive opening.
        /// </summary>
        public int SortingOrder { get; set; }
    }

    public class VictoryParams : NavParams
    {
        /// <summary>
        /// Fixes the content type to RewardScreenPopup; title and description are stored as given,
        /// without null checks.
        /// </summary>
        public VictoryParams(string title, string description)
            : base(Enums.ContentType.RewardScreenPopup)
        {
            this.Title = title;
            this.Description = description;
        }

        public string Title { get; set; }

        public string Description { get; set; }
    }

    public class GameOverParams : NavParams
    {
        public GameOverParams(string title, string desciption)
            : base(Enums.ContentType.GameOverScreenPopup)
        {
            this.Title = title;
            this.Description = desciption;
        }

        public string Title { get; set; }

        public string Description { get; set; }
    }

    public class VersionInfoParams : NavParams
    {
        /// <summary>
        /// Both version thresholds are kept as floats exactly as passed; no ordering between
        /// required and optional is checked here.
        /// </summary>
        public VersionInfoParams(float requiredVersion, float optionalVersion)
            : base(Enums.ContentType.GameOverScreenPopup)
        {
            this.RequiredVersion = requiredVersion;
            this.OptionalVersion = optionalVersion;
        }

        public float RequiredVersion { get; set; }

        public float OptionalVersion { get; set; }
    }

    public class SpellUpgreadeParams : NavParams
    {
        /// <summary>
        /// Stores the caller's list reference rather than a copy, so later changes to that list are
        /// seen through UserSpells.
        /// </summary>
        public SpellUpgreadeParams(List<UserSpell> userSpells)
            : base(Enums.ContentType.GameOverScreenPopup)
        {
            this.UserSpells = userSpells;
        }

        public List<UserSpell> UserSpells { get; set; }
    }

    public class GeneralInformationParams : NavParams
    {
        public GeneralInformationParams(string titleText, string generalText)
            : base(Enums.ContentType.GeneralInformationScreenPopup)
        {
            this.TitleText = titleText;
            this.GeneralText = generalText;
        }

        public string TitleText { get; set; }

        public string GeneralText { get; set; }
    }

    public class SpellInfoPopupParams : NavParams
    {
        /// <summary>
        /// Current and maximum levels are stored unvalidated; nothing here enforces current &lt;=
        /// max or non-negative values.
        /// </summary>
        public SpellInfoPopupParams(Enums.PlayerSpellTypes spellType, int spellCurrentLevel, int spellMaxLevel)
            : base(Enums.ContentType.SpellInfoScreenPopup)
        {
            this.SpellType = spellType;
            this.SpellCurrentLevel = spellCurrentLevel;
            this.SpellMaxLevel = spellMaxLevel;
        }

        public Enums.PlayerSpellTypes SpellType { get; set; }

        public int SpellCurrentLevel { get; set; }

        public int SpellMaxLevel { get; set; }
    }

    public class GameUpdatePopupParams : NavParams
    {
        /// <summary>
        /// Either button callback may be passed as null; the constructor assigns them without
        /// checks.
        /// </summary>
        public GameUpdatePopupParams(GameUpdateType gameUpdateType, Action onUpdateButtonPressedCallback, Action onContinueButtonPressedCallback)
            : base(Enums.ContentType.GameUpdatePopup)
        {
            this.GameUpdateType = gameUpdateType;
            this.OnUpdateButtonPressedCallback = onUpdateButtonPressedCallback;
            this.OnContinueButtonPressedCallback = onContinueButtonPressedCallback;
        }

        public GameUpdateType GameUpdateType { get; set; }

        public Action OnUpdateButtonPressedCallback { get; set; }

        public Action OnContinueButtonPressedCallback { get; set; }
    }

    public class CinematicPopupParams : NavParams
    {
        public CinematicPopupParams(Enums.CinematicType cinematicType)
            : base(Enums.ContentType.CinematicPopup)
        {
            this.CinematicType = cinematicType;
        }

        public Enums.CinematicType CinematicType { get; set; }
    }

    public class ConfirmPopupParams : NavParams
    {
        /// <summary>
        /// PopupView.PlayOpeningAudio checks for the ConfirmPopup content type, and when game music
        /// is playing it fades the music back in 3 seconds after the popup's opening clip starts.
        /// </summary>
        public ConfirmPopupParams(string infoText, string buttonText) : base(Enums.ContentType.ConfirmPopup)
        {
            this.InfoText = infoText;
            this.ButtonText = buttonText;
        }

        public string InfoText { get; set; }

        public string ButtonText { get; set; }
    }

    public class UpdateUserNamePopupParams : NavParams
    {
        public UpdateUserNamePopupParams(string currentUserName) : base(Enums.ContentType.UpdateUserNamePopup)
        {
            this.CurrentUserName = currentUserName;
        }

        public string CurrentUserName { get; set; }
    }

    public class FacebookEncouragementPopupParams : NavParams
    {
        public FacebookEncouragementPopupParams(int fbLoginChiEnergyReward)
            : base(Enums.ContentType.FacebookEncouragementPopup)
        {
            this.FbLoginChiEnergyReward = fbLoginChiEnergyReward;
        }

        public int FbLoginChiEnergyReward { get; set; }
    }

    public class RatingPopupParams : NavParams
    {
        /// <summary>
        /// Carries no data beyond its content type.
        /// </summary>
        public RatingPopupParams()
            : base(Enums.ContentType.RatingPopup)
        { }
    }

    public class AchievementNoticeParams : NavParams
    {
        /// <summary>
        /// Unlike the property-based params above, this and the following classes expose public
        /// fields.
        /// </summary>
        public BaseAchievement BaseAchievement;

        public AchievementNoticeParams(BaseAchievement baseAchievement)
            : base(Enums.ContentType.AchievementNotice)
        {
            this.BaseAchievement = baseAchievement;
        }
    }

    public class AchievementPopupParams : NavParams
    {
        public BaseAchievement BaseAchievement;

        public Action ContinueCallback = null;

        /// <summary>
        /// continueCallback defaults to null, so callers that don't need a follow-up action can
        /// omit it.
        /// </summary>
        public AchievementPopupParams(BaseAchievement baseAchievement, Action continueCallback = null)
            : base(Enums.ContentType.AchievementPopup)
        {
            this.BaseAchievement = baseAchievement;
            this.ContinueCallback = continueCallback;
        }
    }

    public class AwardsScreenPopupParams : NavParams
    {
        public FinishLevelDataDTO FinishLevelData;

        public AwardsScreenPopupParams(FinishLevelDataDTO finishLevelData)
            : base(Enums.ContentType.AwardsScreenPopup)
        {
            this.FinishLevelData = finishLevelData;
        }
    }

    public class LoginPopupParams : NavParams
    {
        public Action RegisterGuestButtonContinueCallback = null;

        public Action RegisterFacebookButtonContinueCallback = null;

        /// <summary>
        /// Each button callback defaults to null, so a caller can supply only the one it needs.
        /// </summary>
        public LoginPopupParams(Action registerGuestButtonContinueCallback = null, Action registerFacebookButtonContinueCallback = null)
            : base(Enums.ContentType.LoginPopup)
        {
            this.RegisterGuestButtonContinueCallback = registerGuestButtonContinueCallback;
            this.RegisterFacebookButtonContinueCallback = registerFacebookButtonContinueCallback;
        }
    }

    public class LoadingPopupParams : NavParams
    {
        public LoadingController.LoadingType LoadingType;

        public Action ContinueCallback;

        /// <summary>
        /// PopupView does not play the common popup sound for the LoadingPopup content type.
        /// </summary>
        public LoadingPopupParams(LoadingController.LoadingType loadingType, Action continueCallback = null)
            : base(Enums.ContentType.LoadingPopup)
        {
            this.LoadingType = loadingType;
            this.ContinueCallback = continueCallback;
        }
    }

    public class ErrorPopupParams : NavParams
    {
        /// <summary>
        /// These initializers are replaced by the constructor, so the defaults that matter are the
        /// constructor's. A null errorMessage leaves ErrorMessage null rather than empty, and an
        /// omitted errorCode gives Fail.
        /// </summary>
        public string ErrorMessage = string.Empty;

        public Enums.ErrorCodes ErrorCode = Enums.ErrorCodes.Fail;

        public Action OnOkeyButtonClicked = null;

        public ErrorPopupParams(
            string errorMessage,
            Enums.ErrorCodes errorCode = Enums.ErrorCodes.Fail,
            Action onOkeyButtonClicked = null) : base(Enums.ContentType.ErrorPopup)
        {
            this.ErrorMessage = errorMessage;
            this.ErrorCode = errorCode;
            this.OnOkeyButtonClicked = onOkeyButtonClicked;
        }
    }

    public class BuySpellInfoPopupParams : NavParams
    {
        public Enums.PlayerSpellTypes SpellType;

        public BuySpellInfoPopupParams(Enums.PlayerSpellTypes spellType)
            : base(Enums.ContentType.BuySpellInfoPopup)
        {
            this.SpellType = spellType;
        }
    }

    public class SinglePurchasePopupParams : NavParams
    {
        public Enums.ProductTypes ProductType;

        public SinglePurchasePopupParams(Enums.ProductTypes productType)
            : base(Enums.ContentType.SinglePurchasePopup)
        {
            this.ProductType = productType;
        }
    }

    public class SingleSpellPurchasePopupParams : NavParams
    {
        public Enums.PlayerSpellTypes SpellType;

        public SingleSpellPurchasePopupParams(Enums.PlayerSpellTypes spellType)
            : base(Enums.ContentType.SingleSpellPurchasePopup)
        {
            this.SpellType = spellType;
        }
    }

    public class ShieldInfoPopupParams : NavParams
    {
        public Enums.EpisodeTypes ShieldEpisode;

        public int ShieldId;

        /// <summary>
        /// The episode and the id are stored together as the pair that identifies the shield shown.
        /// </summary>
        public ShieldInfoPopupParams(Enums.EpisodeTypes shieldEpisode, int shieldId)
            : base(Enums.ContentType.ShieldInfoPopup)
        {
            this.ShieldEpisode = shieldEpisode;
            this.ShieldId = shieldId;
        }
    }

    public class LeaderboardScreenParams : NavParams
    {
        public bool ShouldUpdateInstantly;

        /// <summary>
        /// The flag is stored as given; no default is provided, so every caller must choose it.
        /// </summary>
        public LeaderboardScreenParams(bool shouldUpdateInstantly)
            : base(Enums.ContentType.LeaderboardScreenPopup)
        {
            this.ShouldUpdateInstantly = shouldUpdateInstantly;
        }
    }

    public class UserAgreementPopupParams : NavParams
    {
        public Action ContinueCallback = null;

        /// <summary>
        /// continueCallback is optional and stays null when omitted.
        /// </summary>
        public UserAgreementPopupParams(Action continueCallback = null)
            : base(Enums.ContentType.UserAgreementPopup)
        {
            this.ContinueCallback = continueCallback;
        }
    }

    public class ServerUnderConstructionPopupParams : NavParams
    {
        public Action ContinueCallback = null;

        /// <summary>
        /// Same optional-callback shape as UserAgreementPopupParams, tied to its own content type.
        /// </summary>
        public ServerUnderConstructionPopupParams(Action continueCallback = null)
            : base(Enums.ContentType.ServerUnderConstructionPopup)
        {
            this.ContinueCallback = continueCallback;
        }
    }
}
