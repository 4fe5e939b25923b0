/*
 * Base navigation controller that maps content types to views and keeps a stack of open views with
 * their params. Open looks up the view for the params' content type, fires Opening, pushes the
 * view and params, and subscribes to the view's Opened and Closed events. When a view reports
 * closed, ContentClosed pops it and restores the view below as ActiveView and ActiveParams, then
 * fires Closed. CloseAndDo hooks that Closed event to run a follow-up action after the next fixed
 * update.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Navigation.Models;
using Newtonsoft.Json.Linq;
using PouSmashLibrary.Data.Helpers;
using Enums = PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

public class ContentManagerBase : MonoBehaviour
{
    #region Serializable Class

    [System.Serializable] public class ContentDefinitionDictionary : SerializableDictionary<Enums.ContentType, ContentBase> { }

    #endregion Serializable Class

    #region Properties

    [SerializeField] public ContentDefinitionDictionary Definitions = new ContentDefinitionDictionary();

    [HideInInspector] public NavParams ActiveParams;

    [HideInInspector] public ContentBase ActiveView;

    [HideInInspector] public ContentBase PreviousActiveView;

    private Stack<ContentBaseContainer> _activeViewsContainer = new Stack<ContentBaseContainer>();

    private int _parentOrder;

    private System.Action _doAfterCloseAction;

    /// <summary>
    /// Stack.ToArray lists items from top to bottom, so index 1 is the view directly under the
    /// active one. With A, B and C pushed in that order, the array is [C, B, A] and this returns B.
    /// </summary>
    public ContentBase PreviousOfPreviousActiveView
    {
        get
        {
            return _activeViewsContainer.Count > 1 ? _activeViewsContainer.ToArray()[1].ContentBase : null;
        }
    }

    #endregion Properties

    #region Events

    public event System.Action<Enums.ContentType> Opening;

    public event System.Action<Enums.ContentType> Opened;

    public event System.Action<Enums.ContentType> Closing;

    public event System.Action<Enums.ContentType> Closed;

    #endregion Events

    public virtual ContentBase Open(NavParams navParams, bool animate = true)
    {
        if (navParams == null)
        {
            Debug.Log("Content Params could NOT be found!");

            return null;
        }

        if (!Definitions.ContainsKey(navParams.ContentType))
        {
            Debug.Log("Content Definition could NOT be found!");

            return null;
        }

        if (Opening != null)
            Opening(navParams.ContentType);

        // Every opened view gets the same order, five above this manager's canvas. Before Start
        // runs, _parentOrder is 0 and the order is 5.
        navParams.SortingOrder = CurrentOrder;
        ActiveParams = navParams;

        if (ActiveView != null)
        {
            // The outgoing view is captured in a local variable because ActiveView is reassigned
            // below. Its particles are turned off 0.25 seconds later, after the new view has
            // started opening.
            ContentBase prevActiveView = ActiveView;
            MELRETRACoroutineController.DoAfterGivenTime(0.25f, () =>
            {
                prevActiveView.EnableParticles(false);
            });
        }

        ActiveView = Definitions[navParams.ContentType];
        ActiveView.EnableParticles(true);

        // Opened is unsubscribed in ContentOpened and Closed in ContentClosed, so each push adds
        // one subscription of each and each pop removes them again.
        ActiveView.Opened += ContentOpened;
        ActiveView.Closed += ContentClosed;
        _activeViewsContainer.Push(new ContentBaseContainer(ActiveView, ActiveParams));

        return ActiveView;
    }

    public virtual void Close()
    {
        if (Closing != null && ActiveView != null)
            Closing(ActiveView.ContentType);
    }

    public void CloseAndDo(System.Action onClosed)
    {
        // A null action returns before anything happens, so nothing is closed in that case. A
        // second call before the first close completes replaces the pending action.
        if (onClosed == null)
            return;
        _doAfterCloseAction = onClosed;
        Closed += OnPreviousContentClosed;
        Close();
    }

    private void OnPreviousContentClosed(Enums.ContentType closedContentType)
    {
        // Unsubscribes first, so the action runs for one close only. It is deferred to after the
        // next fixed update so the close has settled before the action runs.
        Closed -= OnPreviousContentClosed;
        if (_doAfterCloseAction != null)
        {
            DoAfterFixedUpdate(() =>
            {
                if (_doAfterCloseAction != null)
                    _doAfterCloseAction();
                _doAfterCloseAction = null;
            });
        }
    }

    #region Helper Methods

    protected virtual void Start()
    {
        _parentOrder = GetComponent<Canvas>().sortingOrder;
    }

    protected virtual void ContentOpened()
    {
        ActiveView.Opened -= ContentOpened;

        if (Opened != null && ActiveParams != null)
            Opened(ActiveParams.ContentType);
    }

    protected virtual void ContentClosed(bool isSuccess)
    {
        // Set before the null check, so PreviousActiveView becomes null when no view is active.
        PreviousActiveView = ActiveView;

        if (ActiveView == null)
        {
            Debug.Log("ActiveView is NULL!");

            return;
        }

        // The closed type is read before ActiveParams is cleared, because it is still needed for
        // the Closed event after the view below is restored.
        Enums.ContentType closedContentType = ActiveParams.ContentType;
        ActiveView.Closed -= ContentClosed;
        _activeViewsContainer.Pop();
        ActiveView = null;
        ActiveParams = null;

        if (_activeViewsContainer.Count > 0)
        {
            ContentBaseContainer container = _activeViewsContainer.Peek();
            ActiveView = container.ContentBase;
            ActiveParams = container.ContentParams;
            _activeViewsContainer.Peek().ContentBase.EnableParticles(true);
        }

        if (Closed != null)
            Closed(closedContentType);
    }

    public int CurrentOrder
    {
        // Computed on every read from the canvas order cached in Start; for a canvas at order 10
        // it returns 15.
        get
        {
            return _parentOrder + 5;
        }
    }

    #endregion Helper Methods

    #region Do After

    public void DoAfterFixedUpdate(System.Action action)
    {
        StartCoroutine(DoAfterFixedUpdateCoroutine(action));
    }

    /// <summary>
    /// Waits one physics step before running the action.
    /// </summary>
    IEnumerator DoAfterFixedUpdateCoroutine(System.Action action)
    {
        yield return new WaitForFixedUpdate();

        action();
    }

    public Coroutine DoAfterGivenTime(float seconds, System.Action action)
    {
        return StartCoroutine(DoAfterGivenTimeCoroutine(seconds, action));
    }

    /// <summary>
    /// The wait uses scaled time, so it stretches when Time.timeScale is lowered.
    /// </summary>
    IEnumerator DoAfterGivenTimeCoroutine(float seconds, System.Action action)
    {
        yield return new WaitForSeconds(seconds);

        action();
    }

    #endregion Do After
}
