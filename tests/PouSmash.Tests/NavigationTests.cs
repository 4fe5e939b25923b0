/*
 * Builds a popup manager from bare GameObjects rather than a scene and registers two views under
 * their content types. The test stacks an error popup over an information popup, then closes both.
 * It checks which view is active at each point and that the manager raised Opening, Opened,
 * Closing and Closed in order. Engine.Reset in the constructor gives each test instance a fresh
 * engine.
 */
using System.Collections.Generic;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using Assets.Scripts.Views.Popups;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PouSmash.Tests
{
    public class NavigationTests
    {
        /// <summary>
        /// Events in the order the manager raised them, as (event name, content type) pairs.
        /// </summary>
        private readonly List<(string, ContentType)> _events = new List<(string, ContentType)>();

        public NavigationTests()
        {
            Engine.Reset();
        }

        [Fact]
        public void ClosingAPopupOpenedOverAnotherBringsTheFirstBackAndContinuesTheClosedChain()
        {
            var canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
            PopupManager popupManager = canvas.AddComponent<PopupManager>();

            var informationView = AddView<GeneralInformationPopupView>(canvas, ContentType.GeneralInformation);
            informationView.TitleText = AddChild<Text>(informationView.gameObject, "TitleText");
            informationView.GeneralText = AddChild<Text>(informationView.gameObject, "GeneralText");
            var errorView = AddView<ErrorPopupView>(canvas, ContentType.ErrorPopup);
            errorView.ErrorText = AddChild<Text>(errorView.gameObject, "ErrorText");
            // Without these entries the manager has no view for either content type.
            popupManager.Definitions.Add(ContentType.GeneralInformation, informationView);
            popupManager.Definitions.Add(ContentType.ErrorPopup, errorView);
            // Listeners are attached before anything opens, so the first Opening is recorded.
            Record(popupManager);
            // One engine step passes before the first popup is opened.
            Engine.Step();

            Nav.Popup.OpenPopup(new GeneralInformationParams("THANK YOU!", "You will receive your chi energy"));
            // Each action gets a simulated second so its transition finishes before the next one.
            Engine.Run(1f);
            bool okeyPressedContinued = false;
            Nav.Popup.OpenPopup(new ErrorPopupParams("Connection lost", onOkeyButtonClicked: () => okeyPressedContinued = true));
            Engine.Run(1f);

            Assert.Same(errorView, Nav.Popup.ActivePopupView);
            // While the error view is active, the covered information view is reported as
            // PreviousOfPreviousActiveView.
            Assert.Same(informationView, Nav.Popup.PreviousOfPreviousActiveView);
            Assert.Equal("Connection lost", errorView.ErrorText.text);

            // The Okey button closes the error popup; its Closed listener then runs the caller's continuation.
            errorView.OnOkeyButtonClick();
            Engine.Run(1f);

            Assert.True(okeyPressedContinued);
            Assert.False(errorView.gameObject.activeSelf);
            Assert.True(informationView.gameObject.activeSelf);
            Assert.Same(informationView, Nav.Popup.ActivePopupView);
            // The returning view keeps the title it was opened with.
            Assert.Equal("THANK YOU!", informationView.TitleText.text);

            Nav.Popup.Close(ContentType.GeneralInformation);
            Engine.Run(1f);

            Assert.Null(Nav.Popup.ActivePopupView);
            Assert.False(informationView.gameObject.activeSelf);
            // The error's Closing and Closed come before the information popup's pair. The
            // information popup raises no second Opening when it comes back.
            Assert.Equal(new List<(string, ContentType)>
            {
                ("Opening", ContentType.GeneralInformation), ("Opened", ContentType.GeneralInformation),
                ("Opening", ContentType.ErrorPopup), ("Opened", ContentType.ErrorPopup),
                ("Closing", ContentType.ErrorPopup), ("Closed", ContentType.ErrorPopup),
                ("Closing", ContentType.GeneralInformation), ("Closed", ContentType.GeneralInformation),
            }, _events);
        }

        private void Record(ContentManagerBase manager)
        {
            // Each handler captures this instance's list, so every event of the manager lands in
            // _events.
            manager.Opening += contentType => _events.Add(("Opening", contentType));
            manager.Opened += contentType => _events.Add(("Opened", contentType));
            manager.Closing += contentType => _events.Add(("Closing", contentType));
            manager.Closed += contentType => _events.Add(("Closed", contentType));
        }

        // A screen as the scene holds it: inactive under the manager's canvas, its ContentType set.
        private static T AddView<T>(GameObject canvas, ContentType contentType) where T : ContentBase
        {
            var viewObject = new GameObject(typeof(T).Name);
            viewObject.transform.SetParent(canvas.transform);
            // Deactivated before AddComponent, so Unity defers the view's Awake until the object
            // is first activated.
            viewObject.SetActive(false);
            var view = viewObject.AddComponent<T>();
            view.ContentType = contentType;
            return view;
        }

        private static T AddChild<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            // Children are named after the view fields they fill.
            return child.AddComponent<T>();
        }
    }
}
