/*
 * Stands in as a social platform that does nothing: each override of the abstract platform returns
 * at once, and none of the optional callbacks passed to Authenticate, Unlock or SetProgress is
 * ever invoked.
 */
using Assets.Scripts.DTOs;
using System;

namespace Assets.Scripts.Achievements
{
    public class DefaultSocialPlatform : PouSocialPlatform
    {
        public override void InitializePlatform()
        {

        }

        public override void Authenticate(Action<bool, string> callback = null)
        {

        }

        public override void SignOut() { }

        public override void Unlock(BaseAchievement achievement, Action<bool> callback = null)
        {

        }

        public override void SetProgress(BaseAchievement achievement, float progressAmount, Action<bool> callback = null)
        {

        }
    }
}
