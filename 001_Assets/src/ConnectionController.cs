/*
 * Builds full endpoint URLs by appending fixed paths to the server URL of
 * ClientEnvironmentController.Instance. Every property is recomputed on each read, so a change of
 * environment or a SetReleaseServerUrl call takes effect at once. Reading any property before that
 * controller's Awake has set Instance throws. When ServerUrl is empty, each property yields only
 * its path. The paths fall under account, common, logic, payment, ranking, social, service and
 * debug prefixes.
 */
using Assets.Scripts.Common;

public class ConnectionController : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Forwards to the environment controller on every read; nothing is cached here.
    /// </summary>
    public static string ServerUrl
    {
        get { return ClientEnvironmentController.Instance.ServerUrl; }
    }

    /// <summary>
    /// string.Format only concatenates the two parts. A base of "X" gives
    /// "X/common/getClientConfig", and a base ending in "/" produces a double slash.
    /// </summary>
    public static string GetClientConfigData
    {
        get { return string.Format("{0}{1}", ServerUrl, "/common/getClientConfig"); }
    }

    /// <summary>
    /// The account endpoints below share the /account prefix and cover registration, login and
    /// per-user settings.
    /// </summary>
    public static string RegisterUser
    {
        get { return string.Format("{0}{1}", ServerUrl, "/account/registerUser"); }
    }

    public static string RegisterUserWithFacebook
    {
        get { return string.Format("{0}{1}", ServerUrl, "/account/registerUserWithFacebook"); }
    }

    public static string LoginUser
    {
        get { return string.Format("{0}{1}", ServerUrl, "/account/loginUser"); }
    }

    public static string UpdateUserName
    {
        get { return string.Format("{0}{1}", ServerUrl, "/account/updateUserName"); }
    }

    public static string SetUserNotificationId
    {
        get { return string.Format("{0}{1}", ServerUrl, "/account/setUserNotificationId"); }
    }

    public static string SetUserTutorialStep
    {
        get { return string.Format("{0}{1}", ServerUrl, "/account/setUserTutorialStep"); }
    }

    public static string CheckUserExist
    {
        get { return string.Format("{0}{1}", ServerUrl, "/account/checkUserExist"); }
    }

    public static string SetUserReferrerAdjust
    {
        get { return string.Format("{0}{1}", ServerUrl, "/account/setUserReferrerAdjust"); }
    }

    public static string SetUserReferrerBranch
    {
        get { return string.Format("{0}{1}", ServerUrl, "/account/setUserReferrerBranch"); }
    }

    /// <summary>
    /// Shares the /common prefix with GetClientConfigData.
    /// </summary>
    public static string GetServerVersionInfo
    {
        get { return string.Format("{0}{1}", ServerUrl, "/common/getServerVersionInfo"); }
    }

    /// <summary>
    /// The gameplay endpoints from here on use the /logic prefix.
    /// </summary>
    public static string UseSpell
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/useSpell"); }
    }

    public static string UseSkill
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/useSkill"); }
    }

    public static string PurchaseSpell
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/purchaseSpell"); }
    }

    /// <summary>
    /// The property names Chi energy, but the path is /logic/addEnergy.
    /// </summary>
    public static string AddChiEnergy
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/addEnergy"); }
    }

    /// <summary>
    /// Spends energy through /logic/useEnergy, the counterpart of AddChiEnergy.
    /// </summary>
    public static string UseChiEnergy
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/useEnergy"); }
    }

    public static string UpgradeSpell
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/upgradeSpell"); }
    }

    public static string UpgradeSkill
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/upgradeSkill"); }
    }

    public static string UpgradeHomeBase
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/upgradeHomeBase"); }
    }

    /// <summary>
    /// Start and finish endpoints come in pairs for normal, bonus and survival levels.
    /// </summary>
    public static string StartLevel
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/startLevel"); }
    }

    public static string FinishLevel
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/finishLevel"); }
    }

    public static string StartBonusLevel
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/startBonusLevel"); }
    }

    public static string FinishBonusLevel
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/finishBonusLevel"); }
    }

    public static string StartSurvival
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/startSurvival"); }
    }

    public static string FinishSurvival
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/finishSurvival"); }
    }

    public static string ClaimWaitingUserRewards
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/claimWaitingUserRewards"); }
    }

    public static string ClaimDailyReward
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/claimDailyReward"); }
    }

    public static string SetLastRewardedVideoWatchTime
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/setLastRewardedVideoWatchTime"); }
    }

    public static string BuyShield
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/buyShield"); }
    }

    /// <summary>
    /// Only this endpoint and the next use the /payment prefix.
    /// </summary>
    public static string PurchasePackUnity
    {
        get { return string.Format("{0}{1}", ServerUrl, "/payment/purchasePackUnity"); }
    }

    public static string CheckProductsEligibility
    {
        get { return string.Format("{0}{1}", ServerUrl, "/payment/checkProductsEligibility"); }
    }

    /// <summary>
    /// Claiming an achievement reward goes to /logic, while resetting achievements goes to /debug.
    /// </summary>
    public static string ClaimAchievementReward
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/claimAchievementReward"); }
    }

    public static string ResetAchievements
    {
        get { return string.Format("{0}{1}", ServerUrl, "/debug/resetAchievements"); }
    }

    public static string SetAchievementProgress
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/setAchievementProgress"); }
    }

    public static string SetMultipleAchievementsProgress
    {
        get { return string.Format("{0}{1}", ServerUrl, "/logic/setMultipleAchievementsProgress"); }
    }

    /// <summary>
    /// The only /ranking endpoint.
    /// </summary>
    public static string GetLeaderboards
    {
        get { return string.Format("{0}{1}", ServerUrl, "/ranking/getLeaderboards"); }
    }

    /// <summary>
    /// The three social endpoints carry a Url suffix in their names, unlike most properties here.
    /// </summary>
    public static string ConvertAccountToFacebookUrl
    {
        get { return string.Format("{0}{1}", ServerUrl, "/social/convertAccountToFacebook"); }
    }   

    public static string OverrideAccountToFacebookUrl
    {
        get { return string.Format("{0}{1}", ServerUrl, "/social/overrideAccountToFacebook"); }
    }

    public static string OverrideFacebookToAccountUrl
    {
        get { return string.Format("{0}{1}", ServerUrl, "/social/overrideFacebookToAccount"); }
    }

    /// <summary>
    /// The only /service endpoint.
    /// </summary>
    public static string SendMailUrl
    {
        get { return string.Format("{0}{1}", ServerUrl, "/service/sendMail"); }
    }

    /// <summary>
    /// The property name spells Cgi, but the path is /debug/addEnergy, distinct from the
    /// /logic/addEnergy used by AddChiEnergy.
    /// </summary>
    public static string DebugAddCgiEnergy
    {
        get { return string.Format("{0}{1}", ServerUrl, "/debug/addEnergy"); }
    }

    public static string DebugResetEnergy
    {
        get { return string.Format("{0}{1}", ServerUrl, "/debug/resetEnergy"); }
    }

    public static string DebugDeleteAccount
    {
        get { return string.Format("{0}{1}", ServerUrl, "/debug/deleteAccount"); }
    }

    public static string DebugUnlockAllLevels
    {
        get { return string.Format("{0}{1}", ServerUrl, "/debug/unlockAllLevels"); }
    }

    /// <summary>
    /// The name omits "User", but the path is /debug/setUserConsecutiveLoginCount.
    /// </summary>
    public static string SetConsecutiveLoginCount
    {
        get { return string.Format("{0}{1}", ServerUrl, "/debug/setUserConsecutiveLoginCount"); }
    }

    public static string ResetDailyRewardClaimDate
    {
        get { return string.Format("{0}{1}", ServerUrl, "/debug/resetDailyRewardClaimDate"); }
    }

    /// <summary>
    /// The tutorial reset and finish endpoints sit under /debug, while SetUserTutorialStep uses
    /// /account.
    /// </summary>
    public static string ResetTutorial
    {
        get { return string.Format("{0}{1}", ServerUrl, "/debug/resetTutorial"); }
    }

    public static string FinishTutorial
    {
        get { return string.Format("{0}{1}", ServerUrl, "/debug/finishTutorial"); }
    }

    /// <summary>
    /// The last of the /debug endpoints.
    /// </summary>
    public static string SetUserMaxAchievedLevel
    {
        get { return string.Format("{0}{1}", ServerUrl, "/debug/setUserMaxAchievedLevel"); }
    }

}
