// Stand-in for Unity's engine (UnityEngine): Component, Behaviour and MonoBehaviour (messages, coroutines, Invoke).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                if (this is MonoBehaviour mb && !destroyed)
                    mb.Sync(gameObject.activeInHierarchy);
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool onEnableSent;

        // Brings the script's messages in line with its object's state: Awake once when first live,
        // then OnEnable/OnDisable as it becomes live-and-enabled or not. Coroutines stop when the object goes inactive.
        // Nothing happens while a scene is being built: the scene sends its messages once it is complete.
        internal void Sync(bool live)
        {
            if (destroyed || SceneManagement.SceneManager.Building)
                return;
            if (live && !awoken)
            {
                awoken = true;
                Engine.Send(this, "Awake");
                live = gameObject.activeInHierarchy && !destroyed;
            }
            if (live && enabled && !onEnableSent)
            {
                onEnableSent = true;
                Engine.Send(this, "OnEnable");
            }
            else if ((!live || !enabled) && onEnableSent)
            {
                onEnableSent = false;
                Engine.Send(this, "OnDisable");
            }
            if (!live)
                Coroutines.StopAll(this);
        }

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine, null);

        public Coroutine StartCoroutine(string methodName) =>
            Coroutines.Start(this, Engine.Call(this, methodName) as IEnumerator, methodName);

        // Stops the coroutine whichever behaviour runs it (bosses stop the ones a static runner started for them).
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine?.owner, c => c == routine);

        public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.methodName == methodName);

        public void Invoke(string methodName, float time) => Engine.Invokes.Add(new Engine.PendingInvoke(this, methodName, Time.timeAsDouble + time));
    }
}
