/*
 * Plays spells and the episode skill through user commands sent to the game world. It checks their
 * effects on enemies, missiles and base health, and the spell counts in three places: the level's
 * SpellAmountDict, the client's user data and the server user. Each test first calls Play or
 * OpenSpellSelection. These create the world with the given server arguments, run any map
 * commands, choose a chakra if asked and open the spell selection of a level. Play then drags two
 * spells into the left and right slots and waits until the game is in play. Cast clicks a slot,
 * and Enemies lists the live hostile enemies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Game;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Navigation;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Xunit;

namespace PouSmash.Tests
{
    // Spells and the episode skill, played as a user does: level 1 from the map, spells dragged from the
    // spell selection into the two slots, cast from the slots, the skill slot's button tapped.
    public class SpellTests : IDisposable
    {
        /// <summary>
        /// Not readonly because OpenSpellSelection assigns it; it stays null if a test fails before
        /// that, which is why Dispose uses a null check.
        /// </summary>
        private GameWorld _world;
        /// <summary>
        /// Filled from a static event, so it holds every enemy whose death started while this
        /// instance was subscribed, including enemies that were never listed before a cast.
        /// </summary>
        private readonly List<StandardEnemyBehaviour> _killed = new List<StandardEnemyBehaviour>();

        private static Assets.Scripts.PouSmash Pou => Assets.Scripts.PouSmash.Instance;
        private static GamePanelView Game => Pou.GamePanelView;

        public SpellTests()
        {
            // The same method group is removed in Dispose; because the event is static, a handler
            // left attached would keep adding to an old instance's list.
            BaseEnemyBehaviour.EnemyDeathStarted += _killed.Add;
        }

        public void Dispose()
        {
            BaseEnemyBehaviour.EnemyDeathStarted -= _killed.Add;
            _world?.Dispose();
        }

        [Fact]
        public void SpellsPlacedInTheSlotsAreTheLevelsAndThePlusBuysOneWithChiOrOpensTheStore()
        {
            // Starts with 3 of each spell and 15 chi. The purchase below takes Bomb from 3 to 4
            // and chi from 15 to 5, so one Bomb costs 10 chi here.
            OpenSpellSelection("--spells 3 --chi 15");
            // Slot items are named by spell value, as in Play: item 2 puts Bomb in the left slot
            // and item 5 puts BouncingDeath in the right slot, which the next assert checks.
            _world.Do("drag SpellSlotItem2 SpellContainer_Left");
            _world.Do("drag SpellSlotItem5 SpellContainer_Right");
            Assert.Equal(new[] { PlayerSpellTypes.Bomb, PlayerSpellTypes.BouncingDeath }, Pou.CommonUiController.SpellSlots.Select(s => s.PlayerSpellType));

            // The purchase popup closed once without buying: the purchase after it is one addition.
            var additions = new List<PlayerSpellTypes>();
            Assets.Scripts.Game.Spells.SpellSlotItem.SpellAdditionCompleted += additions.Add;
            _world.Do("click SpellSlotItem2 OnAddSpellButtonClick");
            _world.Do("wait 1");
            _world.Do("click BuySpellInfoPopupView ClosePopup");
            _world.Do("wait 1");
            _world.Do("click SpellSlotItem2 OnAddSpellButtonClick");
            // The buy click in the popup spends the chi; the handler is removed right after, so
            // later additions are not counted.
            _world.Do("click SpellItemView OnAddSpellButtonClick");
            _world.Do("wait 1");
            Assets.Scripts.Game.Spells.SpellSlotItem.SpellAdditionCompleted -= additions.Add;
            Assert.Equal(new[] { PlayerSpellTypes.Bomb }, additions);
            Assert.Equal(4, Game.SpellAmountDict[PlayerSpellTypes.Bomb]);
            Assert.Equal("4", Pou.CommonUiController.SpellSlots[0].SpellAmountText.text);
            Assert.Equal(5, Pou.ChiEnergyController.CurrentChiEnergyAmount);
            // The server user's Bomb amount and chi must match the client's after the purchase.
            Assert.Equal((4, 5), (User.Spells[(int)PlayerSpellTypes.Bomb].Amount, User.Chi));

            // With 5 chi left, below the 10 the first purchase cost, the same button opens the
            // store instead, and the server values stay at (4, 5).
            _world.Do("click SpellItemView OnAddSpellButtonClick");
            _world.Do("wait 1");
            Assert.Equal(ContentType.Store, Nav.Popup.ActivePopupView.ContentType);
            Assert.Equal((4, 5), (User.Spells[(int)PlayerSpellTypes.Bomb].Amount, User.Chi));
        }

        [Fact]
        public void BombKillsTheEnemiesAndDestroysTheMissilesInItsRadiusOnly()
        {
            // Level 2 opens with a stone thrower walking straight down: it stops to throw a missile at the base.
            // The Bomb (the spells screen's sixth) is upgraded to level 2 on the map first.
            Play(PlayerSpellTypes.Bomb, PlayerSpellTypes.HealPlayer, "--spells 3 --levels-passed 1", "2",
                "click CommonUIController OnUpgradeButtonClick", "click UpgradePopupView OnSpellsButtonClick", "wait 1",
                "click SpellItemView#6 OnUpgradeSpellButtonClick", "wait 1", "click ConfirmPopupView ClosePopup",
                "click SpellScreenView ClosePopup", "click UpgradePopupView ClosePopup", "wait 1");
            // The blast: the level's radius, effectModifier1 (4 at level 2), around the bottom border.
            Vector2 center = Game.BottomBorder.position;
            const float radius = 4;
            var health = Pou.CommonUiController.BaseHealthController;
            // Waits until a missile is within the blast radius; Single then also requires that it
            // is the only spawned throwable.
            _world.WaitFor(() => Game.SpawnedThrowables.Any(m => Vector2.Distance(m.transform.position, center) <= radius));
            BaseThrowableBehaviour missile = Game.SpawnedThrowables.Single();

            // The first cast destroys the missile inside the radius, and that counts once for the
            // weapon kill achievement.
            Cast(1);
            Assert.True(missile.IsDestroyed);
            Assert.Equal(1, Pou.Achievements.OfType<Assets.Scripts.DTOs.WeaponKillAchievement>().Single().CurrentProgress);
            // One more second shows that the destroyed missile did no damage: base health stays at
            // its maximum.
            Engine.Run(1f);
            Assert.Equal(health.MaxBaseHealthAmount, health.CurrentBaseHealth);

            // Half a unit inside the radius keeps the chosen enemy in the blast; the inside and
            // outside sets are taken with no engine time between them and the cast.
            _world.WaitFor(() => Enemies().Any(e => Vector2.Distance(e.transform.position, center) < radius - 0.5f));
            var inRadius = Enemies().Where(e => Vector2.Distance(e.transform.position, center) <= radius).ToList();
            var outside = Enemies().Except(inRadius).ToList();

            Cast(1);

            // Every enemy whose death started must be one of those inside; none from outside may
            // appear among the killed.
            Assert.Subset(_killed.ToHashSet(), inRadius.ToHashSet());
            Assert.Empty(outside.Intersect(_killed));
            // Two casts take Bomb from 3 to 1, both in the level and on the server.
            Assert.Equal((1, 1), (Game.SpellAmountDict[PlayerSpellTypes.Bomb], User.Spells[(int)PlayerSpellTypes.Bomb].Amount));
        }

        [Fact]
        public void HealIsRefusedWhileAShieldIsUpAndRestoresBaseHealthOnceItBroke()
        {
            // The bronze shield (free) bought on the map is up in the next level.
            Play(PlayerSpellTypes.HealPlayer, PlayerSpellTypes.Bomb, "--spells 3", "1", "click CommonUIController OnUpgradeButtonClick",
                "click UpgradePopupView OnShieldButtonClick", "wait 1", "click ShieldItemView BuyButtonClick", "wait 1",
                "click ConfirmPopupView ClosePopup", "click ShieldScreenPopupView ClosePopup", "click UpgradePopupView ClosePopup", "wait 1");
            Assert.True(Pou.UserData.DoesUserHaveShield());

            // While the shield is up the heal is refused: one second after the cast the count is
            // still 3 in the level and on the server.
            Cast(1);
            Engine.Run(1f);
            Assert.Equal((3, 3), (Game.SpellAmountDict[PlayerSpellTypes.HealPlayer], User.Spells[(int)PlayerSpellTypes.HealPlayer].Amount));

            var health = Pou.CommonUiController.BaseHealthController;
            // Waiting until base health is below its maximum gives the heal something to restore.
            _world.WaitFor(() => health.CurrentBaseHealth < health.MaxBaseHealthAmount);
            double before = health.CurrentBaseHealth;

            Cast(1);

            // The heal adds 50, capped at the maximum: with a maximum of 100, 80 before gives 100
            // and 30 before gives 80.
            Assert.Equal(Math.Min(health.MaxBaseHealthAmount, before + 50), health.CurrentBaseHealth);
            AssertUsedOnce(PlayerSpellTypes.HealPlayer);
        }

        [Fact]
        public void IceFreezesWaveKillsEveryEnemyItSweeps()
        {
            Play(PlayerSpellTypes.IceFreeze, PlayerSpellTypes.Bomb);
            // Waits for at least two enemies below y 2 and takes those as the targets of the wave.
            _world.WaitFor(() => Enemies().Count(e => e.transform.position.y < 2) >= 2);
            var enemies = Enemies().Where(e => e.transform.position.y < 2).ToList();

            Cast(1);
            // Four seconds give the wave time to sweep over the listed enemies.
            Engine.Run(4f);

            Assert.Subset(_killed.ToHashSet(), enemies.ToHashSet());
            AssertUsedOnce(PlayerSpellTypes.IceFreeze);
        }

        [Fact]
        public void BouncingDeathsBoomerangBouncesFromEnemyToEnemy()
        {
            Play(PlayerSpellTypes.BouncingDeath, PlayerSpellTypes.Bomb);
            _world.WaitFor(() => Enemies().Count() >= 3);
            // Only the enemies present at the cast are listed; any enemy killed must be one of
            // them.
            var enemies = Enemies().ToList();

            Cast(1);
            Engine.Run(5f);

            // Three bounces at level 1 (effectModifier1): the three enemies there were.
            Assert.Subset(_killed.ToHashSet(), enemies.ToHashSet());
            AssertUsedOnce(PlayerSpellTypes.BouncingDeath);
        }

        [Fact]
        public void FireballRainsFireballsUpTheScreenThatKillWhatTheyHit()
        {
            Play(PlayerSpellTypes.Fireball, PlayerSpellTypes.Bomb);
            _world.WaitFor(() => Enemies().Any());

            Cast(1);
            // After 0.1 s the cast's fireballs have spawned, and First picks one of them to
            // follow.
            Engine.Run(0.1f);
            BaseThrowableBehaviour fireball = Game.SpawnedThrowables.First(t => t.DirectionType == DirectionTypes.Fireball);
            // The fireball's x is random: the enemy lowest on screen steps into its way, above it.
            StandardEnemyBehaviour target = Enemies().OrderBy(e => e.transform.position.y).First();
            // One unit straight above the fireball puts the target in the path the fireball takes
            // upward.
            target.transform.position = fireball.transform.position + Vector3.up;
            Engine.Run(1.5f);

            Assert.Contains(target, _killed);
            // The cast's other fireballs fly up as well: none sticks at a side border where it starts.
            Assert.All(Game.SpawnedThrowables.Where(t => t.DirectionType == DirectionTypes.Fireball && t != fireball),
                other => Assert.True(other.transform.position.y > -3.5f));
            AssertUsedOnce(PlayerSpellTypes.Fireball);
        }

        [Fact]
        public void WhirlwindPushesBackTheEnemiesNearTheBaseAndSlowTimeSlowsThemForTheirTime()
        {
            Play(PlayerSpellTypes.WhirlWind, PlayerSpellTypes.SlowTime);
            // It reaches effectModifier1 (3 at level 1) from the base: an enemy farther up walks on.
            float FromBase(StandardEnemyBehaviour e) => Vector2.Distance(e.transform.position, Game.BaseTransform.position);
            // An enemy within 2.5 of the base is inside the reach of 3, and one beyond 4 is
            // outside it; the half-unit and one-unit margins absorb the walking between the check
            // and the cast.
            _world.WaitFor(() => Enemies().Any(e => FromBase(e) < 2.5f) && Enemies().Any(e => FromBase(e) > 4f));
            // The enemy lowest on screen is the one taken as nearest the base.
            StandardEnemyBehaviour enemy = Enemies().OrderBy(e => e.transform.position.y).First();
            StandardEnemyBehaviour far = Enemies().First(e => FromBase(e) > 4f);

            float y = enemy.transform.position.y, farY = far.transform.position.y;
            Cast(1);
            Engine.Run(2f);
            // Pushed back means its y grew; the far enemy's y shrank because it kept walking down.
            Assert.True(enemy.transform.position.y > y);
            Assert.True(far.transform.position.y < farY);
            Engine.Run(2.2f);
            // 4.2 s after the cast the pushed enemy walks down again at about 1 unit a second,
            // compared to one decimal place.
            Assert.Equal(1f, SpeedOf(enemy, 0.5f), 1);

            // Slow Time on an Obsadex of the next wave, which has its way down ahead of it.
            StandardEnemyBehaviour next = _world.WaitForEnemy(e => e.EnemyType == EnemyType.Obsadex && e.transform.position.y > 2f);
            float speed = SpeedOf(next, 0.5f);
            Cast(2);
            // Slow Time halves the speed: an enemy at 1.0 a second measures about 0.5 over 2 s,
            // within 0.05.
            Assert.Equal(speed / 2, SpeedOf(next, 2f), 0.05f);
            Engine.Run(4f);
            // Six seconds after the cast the slow has ended and the enemy is back to the speed
            // measured before it.
            Assert.Equal(speed, SpeedOf(next, 1f), 0.05f);
            AssertUsedOnce(PlayerSpellTypes.WhirlWind);
            AssertUsedOnce(PlayerSpellTypes.SlowTime);
        }

        [Fact]
        public void SlowTimeStillRunningWhenTheLevelIsLeftCanBeCastInTheNextLevel()
        {
            Play(PlayerSpellTypes.SlowTime, PlayerSpellTypes.Bomb);
            Cast(1);
            _world.Do("click CommonUIController OnPauseButtonClick");
            _world.Do("wait 1");
            _world.Do("click PausePopupView OnWorldButtonClick");
            _world.WaitFor(() => Nav.Panel.ActivePanelView?.ContentType == ContentType.Map, 10f);
            _world.Do("wait 3");
            // A popup may open on the map after the level is left; it is closed so that
            // PlayFromMap can reach the level pin.
            if (Nav.Popup.ActivePopupView != null)
                Nav.Popup.Close(Nav.Popup.ActivePopupView.ContentType);

            _world.PlayFromMap("LevelItem_1");
            Cast(1);
            Engine.Run(0.5f);

            // Two casts across the two levels take SlowTime from 3 to 1, in the level and on the
            // server alike.
            Assert.Equal(1, Game.SpellAmountDict[PlayerSpellTypes.SlowTime]);
            Assert.Equal(1, User.Spells[(int)PlayerSpellTypes.SlowTime].Amount);
        }

        [Fact]
        public void ASlotWithNoneLeftCannotCast()
        {
            Play(PlayerSpellTypes.IceFreeze, PlayerSpellTypes.Bomb, "--spells 1");
            Cast(1);
            // Sixty seconds pass between the casts, so the second cast meets an empty slot rather
            // than a running effect.
            Engine.Run(60f);
            Cast(1);

            Assert.Equal(0, Game.SpellAmountDict[PlayerSpellTypes.IceFreeze]);
            // TotalUsageAmount stays at 1, so the second cast reached neither the count nor the
            // server.
            Assert.Equal(1, User.Spells[(int)PlayerSpellTypes.IceFreeze].TotalUsageAmount);
        }

        [Fact]
        public void TerraStrikeKillsWhatItTouchesThenCoolsDownForItsLevelsTime()
        {
            Play(PlayerSpellTypes.Bomb, PlayerSpellTypes.HealPlayer);
            _world.WaitFor(() => Enemies().Count() >= 2);
            var enemies = Enemies().ToList();

            _world.Do("tap ButtonObject");
            // The tap at 0 s kills the listed enemies within a second.
            Engine.Run(1f);
            Assert.Subset(_killed.ToHashSet(), enemies.ToHashSet());

            // Cooldown 18 s at level 1 (the server's 20 - 2 x level).
            Engine.Run(15f);
            // The timeline: the first tap at 0 s, this tap at 16 s inside the 18 s cooldown and
            // refused, the last tap at 19 s accepted, so 2 uses in all.
            _world.Do("tap ButtonObject");
            Engine.Run(3f);
            _world.Do("tap ButtonObject");
            Assert.Equal(2, User.Skills[(int)PlayerSkillTypes.Sand].UsageAmount);
        }

        [Fact]
        public void GreenDeathFliesFromEnemyToEnemyUntilNoneIsLeft()
        {
            // Forty passed levels, the chakra named Second and level 41 give the level whose skill
            // is the Suicide one checked below.
            OpenSpellSelection("--levels-passed 40", "Second", "41");
            _world.Do("click SpellSelectionPopupView ClosePopup");
            _world.WaitFor(() => Enemies().Count() >= 3);
            var enemies = Enemies().ToList();

            _world.Do("tap ButtonObject");
            // Four seconds let the skill go from enemy to enemy; any enemy killed must come from
            // those listed at the tap.
            Engine.Run(4f);

            Assert.Subset(_killed.ToHashSet(), enemies.ToHashSet());
            Assert.Equal(1, User.Skills[(int)PlayerSkillTypes.Suicide].UsageAmount);
        }

        [Fact]
        public void TheSkillIsOffOnABonusLevel()
        {
            OpenSpellSelection("--levels-passed 70", "Second", "Bonus");
            _world.Do("click SpellSelectionPopupView ClosePopup");
            _world.WaitFor(() => Enemies().Any());

            _world.Do("tap ButtonObject");
            Engine.Run(1f);

            // On the bonus level the tap throws no boomerang and the server counts no use.
            Assert.True(Pou.LevelController.IsBonusLevel());
            Assert.DoesNotContain(Game.SpawnedThrowables, t => t is BoomerangBehaviour);
            Assert.Equal(0, User.Skills[(int)PlayerSkillTypes.Suicide].UsageAmount);
        }

        /// <summary>
        /// Single throws if the server holds anything but exactly one user.
        /// </summary>
        private GameServer.User User => _world.Server.Users.All.Single();

        // From the map (after the ONMAP commands there) to the spell selection of the chakra's level.
        private void OpenSpellSelection(string serverArgs, string chakra = null, string level = "1", params string[] onMap)
        {
            // Assigns the field that Dispose cleans up; the tutorial argument comes before each
            // test's own arguments.
            _world = GameWorld.Start("--tutorial-step 100 " + serverArgs);
            _world.StartOnMap();
            foreach (string command in onMap)
            {
                _world.Do(command);
            }
            if (chakra != null)
            {
                _world.ChooseChakra(chakra);
            }
            _world.ToCampaignMap();
            // Clicks the level's pin, passes the shield popup, and waits so that the spell
            // selection is the active popup.
            foreach (string command in new[] { $"click LevelItem_{level} OnLevelItemClick", "wait 3", "click ShieldPopupView OnContinueButtonClick", "wait 2" })
            {
                _world.Do(command);
            }
            Assert.Equal(ContentType.SpellSelection, Nav.Popup.ActivePopupView.ContentType);
        }

        // The spell selection lists the user's spells in the server's order (PlayerSpellTypes 1..7).
        private void Play(PlayerSpellTypes first, PlayerSpellTypes second, string serverArgs = "--spells 3", string level = "1", params string[] onMap)
        {
            OpenSpellSelection(serverArgs, null, level, onMap);
            // The slot item is named by the spell's enum value, so a spell's value picks its item.
            _world.Do($"drag SpellSlotItem{(int)first} SpellContainer_Left");
            _world.Do($"drag SpellSlotItem{(int)second} SpellContainer_Right");
            _world.Do("click SpellSelectionPopupView ClosePopup");
            _world.WaitFor(() => GamePanelView.CurrentGameState == GameStates.InGame);
        }

        /// <summary>
        /// Slot 1 is the left container; any other number is the right one.
        /// </summary>
        private void Cast(int slot) => _world.Do($"click SpellContainer_{(slot == 1 ? "Left" : "Right")} OnSpellSlotClick");

        // Used once: in the level's slots, in the user's data (which the level's finish sends) and on the server.
        private void AssertUsedOnce(PlayerSpellTypes spell)
        {
            // Play starts every spell at 3, so one use leaves 2 in the level, in the client's user
            // data and on the server.
            Assert.Equal(2, Game.SpellAmountDict[spell]);
            Assert.Equal(2, Pou.UserData.UserSpells[spell].amount);
            Assert.Equal(2, User.Spells[(int)spell].Amount);
        }

        private static IEnumerable<StandardEnemyBehaviour> Enemies() =>
            Game.SpawnedEnemiesDict.Values.Where(e => e && e.gameObject.activeInHierarchy && !e.IsDead && !e.IsActuallyFriend);

        // How far down the enemy walks a second, over the given time.
        private static float SpeedOf(StandardEnemyBehaviour enemy, float seconds)
        {
            float y = enemy.transform.position.y;
            Engine.Run(seconds);
            // Positive while the enemy walks down: y going from 3.0 to 2.5 over 0.5 s gives 1.0.
            return (y - enemy.transform.position.y) / seconds;
        }
    }
}
