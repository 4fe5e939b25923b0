using System;
using System.IO;
using System.Net;
using System.Threading;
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
        private (GameServer.Server Server, HttpListener Listener, Thread Loop) _host;

        public GameServer.Server Server => _host.Server;

        public static GameWorld Start(string serverArgs = "")
        {
            Engine.Reset();
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "pousmash-tests", Path.GetRandomFileName() + ".json");
            var world = new GameWorld { _host = GameServer.Program.Start(serverArgs.Split(' ', StringSplitOptions.RemoveEmptyEntries)) };
            world.Launch();
            return world;
        }

        private void Launch()
        {
            PouSmashPlayer.Program.Start();
            Engine.Run(2f);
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
            _host.Listener.Close();
            _host.Loop.Join();
            Engine.Reset();
        }
    }
}
