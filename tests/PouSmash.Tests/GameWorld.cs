using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Assets.Scripts.Game;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Xunit;

namespace PouSmash.Tests
{
    // The tests' start: the server stand-in in-process on :3000, a fresh device (temporary PlayerPrefs) and the
    // start program's scenes, driven by the start program's own commands.
    public sealed class GameWorld : IDisposable
    {
        // The running world: a test whose constructor failed after Start never disposes it, so the next Start does.
        private static GameWorld _running;

        private (GameServer.Server Server, HttpListener Listener, Thread Loop) _host;

        private string _serverArgs;

        public GameServer.Server Server => _host.Server;

        // The server goes down (as if not running), and comes back with the users it kept.
        public void StopServer()
        {
            _host.Listener.Close();
            _host.Loop.Join();
        }

        public void StartServer() => _host = GameServer.Program.Start(_serverArgs.Split(' ', StringSplitOptions.RemoveEmptyEntries), _host.Server);

        public static GameWorld Start(string serverArgs = "")
        {
            _running?.Dispose();
            Engine.Reset();
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "pousmash-tests", Path.GetRandomFileName() + ".json");
            Facebook.Unity.FB.LogOut(); // a new device has no Facebook session
            var world = _running = new GameWorld { _serverArgs = serverArgs, _host = GameServer.Program.Start(serverArgs.Split(' ', StringSplitOptions.RemoveEmptyEntries)) };
            world.Launch();
            return world;
        }

        private void Launch()
        {
            ForgetLastStart();
            PouSmashPlayer.Program.Start();
            Engine.Run(2f);
        }

        // What a new process would not have: the last start's game state in statics, and the handlers of its destroyed
        // objects on static events, the game's and the plug-ins' (some scripts never unsubscribe, e.g. ChiEnergyController
        // from LevelController.LevelStarted, PouSmash from OneSignal.permissionObserver).
        private static void ForgetLastStart()
        {
            Assets.Scripts.PouSmash.Instance = null;
            GamePanelView.CurrentGameState = default;
            GamePanelView.CurrentGameType = default;
            foreach (FieldInfo field in typeof(GamePanelView).Assembly.GetTypes().Concat(typeof(Facebook.Unity.FB).Assembly.GetTypes())
                .Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                if (field.GetValue(null) is Delegate handlers && !field.IsInitOnly)
                    field.SetValue(null, Delegate.Combine(handlers.GetInvocationList()
                        .Where(h => !(h.Target is UnityEngine.Object target) || target != null).ToArray()));
        }

        // Agreement (on a first start), guest login, then up to a minute of game time until the map panel is open.
        public void StartOnMap()
        {
            for (int i = 0; i < 600 && !MapIsOpen(); i++)
            {
                if (Nav.Popup.ActivePopupView?.ContentType == ContentType.AgreementPopup)
                    Do("click AgreementPopupView OnContinueButtonClick");
                if (Nav.Popup.ActivePopupView?.ContentType == ContentType.LoginPopup)
                    Do("click LoginPopupView OnGuestButtonClick");
                Engine.Run(0.1f);
            }
            if (!MapIsOpen())
                throw new InvalidOperationException("the map did not open:\n" + Do("look"));
        }

        private static bool MapIsOpen() =>
            Nav.Panel != null && Nav.Panel.ActiveView is ContentBase map && map.ContentType == ContentType.Map && map.gameObject.activeInHierarchy
            && Nav.Popup.ActivePopupView?.ContentType != ContentType.Loading;

        // A command of the start program (look, click, tap, wait); returns what it printed.
        public string Do(string command)
        {
            var output = new StringWriter();
            PouSmashPlayer.Program.Execute(command, output);
            return output.ToString();
        }

        // Runs the game a tenth of a second at a time until the condition holds, for at most SECONDS of game time.
        public void WaitFor(Func<bool> condition, float seconds = 60f)
        {
            for (float t = 0f; t < seconds && !condition(); t += 0.1f)
                Engine.Run(0.1f);
            Assert.True(condition(), Do("look"));
        }

        // The first live enemy (or civilian) on the field that matches.
        public StandardEnemyBehaviour WaitForEnemy(Func<StandardEnemyBehaviour, bool> match, float seconds = 60f)
        {
            StandardEnemyBehaviour found = null;
            WaitFor(() => (found = GamePanel.SpawnedEnemiesDict.Values.FirstOrDefault(e => !e.IsDead && match(e))) != null, seconds);
            return found;
        }

        // A tap on each live enemy on the field (not on the civilians), as a player smashes them.
        public void SmashTheEnemies()
        {
            foreach (StandardEnemyBehaviour enemy in GamePanel.SpawnedEnemiesDict.Values.Where(e => !e.IsActuallyFriend && !e.IsDead).ToList())
                PouSmashPlayer.Program.Tap(enemy.transform.position);
        }

        // A chakra chosen on the island map, once its button can be pressed (a newly reached one first shows its lock opening).
        public void ChooseChakra(string chakra)
        {
            WaitFor(() => !Do("look").Contains(chakra + "ChakraButton (disabled)"), 10f);
            Do($"click {chakra}ChakraButton EpisodeButtonClick");
            Do("wait 2");
        }

        // From the island map to the selected chakra's levels: the smash button, then the campaign.
        public void ToCampaignMap()
        {
            Do("click CommonUIController OnSmashButtonClick");
            Do("wait 2");
            Do("click GameTypeSelectionPopupView OnCampaignButtonClick");
            Do("wait 3");
        }

        // To a chakra's levels and back to the island map, whose popups (daily reward, rate us...) open a second later.
        public ContentType? ReturnToIslandMap()
        {
            ToCampaignMap();
            Do("click CommonUIController BackButtonClick");
            Do("wait 3");
            return Nav.Popup.ActivePopupView?.ContentType;
        }

        // A pin of the campaign map (LevelItem_1, LevelItem_Bonus) from the island map, then in play.
        public void PlayFromMap(string levelItem)
        {
            ToCampaignMap();
            Do($"click {levelItem} OnLevelItemClick");
            CloseThePopupsBeforePlay();
        }

        // The popups before a level (shield, spells) closed as they come, until the level is in play.
        public void CloseThePopupsBeforePlay()
        {
            for (int i = 0; i < 10 && GamePanelView.CurrentGameState != GameStates.InGame; i++)
            {
                Engine.Run(1f);
                if (Nav.Popup.ActivePopupView != null)
                    Nav.Popup.Close(Nav.Popup.ActivePopupView.ContentType);
            }
            Assert.Equal(GameStates.InGame, GamePanelView.CurrentGameState);
        }

        private static GamePanelView GamePanel => Assets.Scripts.PouSmash.Instance.GamePanelView;

        // A second start on the same device: the app quits, the engine is emptied, "Loading" again with the same prefs.
        public void Restart()
        {
            Engine.Quit();
            string prefs = PlayerPrefs.FilePath;
            Engine.Reset();
            PlayerPrefs.FilePath = prefs;
            Launch();
        }

        public void Dispose()
        {
            if (_running == this)
                _running = null;
            _host.Listener.Close();
            _host.Loop.Join();
            Engine.Reset();
        }
    }
}
