/*
 * Shows at most one notice at a time. Register pushes requests onto a pending stack and opens one
 * only when no view is active. ContentClosed opens the next pending request after each close. Open
 * extends the base open by also calling OpenNotice on the resulting view.
 */
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Navigation
{
    public class NoticeManager : ContentManagerBase
    {
        /// <summary>
        /// Being a stack, the newest request opens first: with X open, registering A then C opens C
        /// after X closes, and A after C.
        /// </summary>
        private Stack<NavParams> _waitQueue;

        public NoticeView ActiveNoticeView
        {
            get { return (NoticeView)ActiveView; }
        }

        protected void Awake()
        {
            _waitQueue = new Stack<NavParams>();
        }

        public void Register(ContentType contentType)
        {
            var navParams = new NavParams(contentType);

            _waitQueue.Push(navParams);
            OpenFromQueue();
        }

        public void Register(NavParams navParams)
        {
            _waitQueue.Push(navParams);
            OpenFromQueue();
        }

        private void OpenFromQueue(bool animate = true)
        {
            // The pushed request stays pending here until ContentClosed calls this again.
            if (ActiveView != null)
            {
                return;
            }
            if (_waitQueue.Count == 0)
            {
                return;
            }
            Open(_waitQueue.Pop(), animate);
            Debug.LogError("QUEU COUNT :: " + _waitQueue.Count);
        }

        public ContentBase Open(ContentType contentType)
        {
            Debug.LogError("Notice Open :: " + contentType);
            var navParams = new NavParams(contentType);
            return Open(navParams);
        }

        public void ChangeNotice(ContentType contentType)
        {
            var navParams = new NavParams
            {
                ContentType = contentType
            };
            ChangeNotice(navParams);
        }
        public void ChangeNotice(NavParams navParams)
        {
            CloseAndDo(() => Open(navParams));
        }

        public void OpenNotice(ContentType contentType)
        {
            var navParams = new NavParams
            {
                ContentType = contentType
            };
            OpenNotice(navParams);
        }
        public void OpenNotice(NavParams navParams)
        {
            Open(navParams);
        }

        public void Close(ContentType contentType)
        {
            // With no active view this still falls through to Close; only an active view of a
            // different type returns early.
            if (ActiveView != null && ActiveView.ContentType != contentType)
            {
                Debug.LogWarning("Content is NOT active: " + contentType);
                return;
            }
            Close();
        }

        public override ContentBase Open(NavParams navParams, bool animate = true)
        {
            var contentBase = base.Open(navParams, animate);
            // A null from the base means nothing opened, so OpenNotice is skipped; otherwise the
            // cast in ActiveNoticeView throws if the active view is not a NoticeView.
            if (contentBase == null)
            {
                return null;
            }

            ActiveNoticeView.OpenNotice(navParams, animate);

            return ActiveNoticeView;
        }

        public override void Close()
        {
            base.Close();
        }

        protected override void ContentClosed(bool isSuccess)
        {
            base.ContentClosed(isSuccess);

            if (_waitQueue.Count != 0)
            {
                OpenFromQueue();
            }
        }
    }
}
