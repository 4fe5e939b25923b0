using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Assets.Scripts.Game;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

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

        // The server goes down (as if not running), and comes back anew with the same arguments.
        public void StopServer()
        {
            _host.Listener.Close();
            _host.Loop.Join();
        }

        public void StartServer() => _host = GameServer.Program.Start(_serverArgs.Split(' ', StringSplitOptions.RemoveEmptyEntries));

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
