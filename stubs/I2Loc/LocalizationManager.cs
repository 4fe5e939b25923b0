// Replacement for I2 Localization (I2.Loc): English only, terms read from the plain terms file that ships
// with the game (I2Languages.txt beside the assembly: one `Term=Text` a line, `\n` for a line break, `#` comments).
// A term with an empty text has no translation (null, as in I2); a term missing from the file answers itself.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static Dictionary<string, string> _terms;
        private static readonly HashSet<string> Missing = new HashSet<string>();

        /// <summary>
        /// Fixed in this stub, unlike I2, where CurrentLanguage can be set and follows the language
        /// the game chose.
        /// </summary>
        public static string CurrentLanguage => "English";

        public static string CurrentLanguageCode => "en";

        private static Dictionary<string, string> Terms
        {
            get
            {
                if (_terms == null)
                {
                    _terms = new Dictionary<string, string>();
                    string file = Path.Combine(Path.GetDirectoryName(typeof(LocalizationManager).Assembly.Location), "I2Languages.txt");
                    foreach (string line in File.ReadAllLines(file))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0 && !line.StartsWith("#"))
                            _terms[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
                    }
                }
                return _terms;
            }
        }

        // The right-to-left and parameter options change nothing in English.
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            // overrideLanguage is ignored as well, so every lookup is in English, whereas I2 reads
            // the term in the language it names.
            if (Terms.TryGetValue(Term, out string text))
                return text.Length == 0 ? null : text;
            if (Missing.Add(Term))
                Debug.LogWarning("Localization: missing term " + Term);
            return Term;
        }
    }

    // I2's generated class of script terms.
    public static class ScriptLocalization
    {
        public static string Get(string Term) => LocalizationManager.GetTranslation(Term);

        public static string Common_Aura_UpgradeDesc => Get("Common_Aura_UpgradeDesc");
        public static string Common_Buy => Get("Common_Buy");
        public static string Common_Close => Get("Common_Close");
        public static string Common_Error => Get("Common_Error");
        public static string Common_Facebook_LoginFailed => Get("Common_Facebook_LoginFailed");
        public static string Common_Facebook_OverrideFailed => Get("Common_Facebook_OverrideFailed");
        public static string Common_Gift => Get("Common_Gift");
        public static string Common_Shield_AlreadyOwned => Get("Common_Shield_AlreadyOwned");
        public static string Common_Shield_BetterShieldAlreadyOwned => Get("Common_Shield_BetterShieldAlreadyOwned");
        public static string Common_Shield_PurchaseSuccess => Get("Common_Shield_PurchaseSuccess");
        public static string Common_SkillUpgrade_Desc => Get("Common_SkillUpgrade_Desc");
        public static string Common_SpellPurchase_Desc => Get("Common_SpellPurchase_Desc");
        public static string Common_SpellUpgrade_Desc => Get("Common_SpellUpgrade_Desc");
        public static string Common_Store_Product_SpellUpgradePack1 => Get("Common_Store_Product_SpellUpgradePack1");
        public static string Common_Store_PurchaseFailedDesc => Get("Common_Store_PurchaseFailedDesc");
        public static string Common_Store_PurchaseSuccessfulDesc => Get("Common_Store_PurchaseSuccessfulDesc");
        public static string Common_Success => Get("Common_Success");
        public static string Common_UpgradeCompleted => Get("Common_UpgradeCompleted");
        public static string Common_UserName_AlreadyOwned => Get("Common_UserName_AlreadyOwned");
        public static string Common_UserName_Empty => Get("Common_UserName_Empty");
        public static string Common_UserName_NotChanged => Get("Common_UserName_NotChanged");
        public static string Game_Survival_HighScore_Desc => Get("Game_Survival_HighScore_Desc");
        public static string Game_Tutorial_FirstInformation_1 => Get("Game_Tutorial_FirstInformation_1");
        public static string Game_Tutorial_PurchaseShield_1 => Get("Game_Tutorial_PurchaseShield_1");
        public static string Game_Tutorial_UpgradeHomeBase_1 => Get("Game_Tutorial_UpgradeHomeBase_1");
        public static string Game_Tutorial_UpgradeSpell_1 => Get("Game_Tutorial_UpgradeSpell_1");
        public static string Game_Tutorial_UpgradeSpell_2 => Get("Game_Tutorial_UpgradeSpell_2");
        public static string Rate_Desc => Get("Rate_Desc");
        public static string Rate_Feedback_Desc => Get("Rate_Feedback_Desc");
    }
}
