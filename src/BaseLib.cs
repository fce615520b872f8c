/*
 * Gives the game its shared plumbing: three singleton bases, an integer-keyed event bus, sound
 * playing and the language table. Singleton makes a plain object on first read.
 * SingletonMonoBehavior takes whichever component last ran Awake and clears it in OnDestroy.
 * SingletonMonoBehaviorNoDestroy makes a fresh GameObject for its component on first read.
 * EventSystem chains the handlers of one event number into one multicast delegate, so a send
 * reaches them in the order they registered.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace BaseLib
{
    public class Singleton<T> where T : class, new()
    {
        static T _instance;

        public static T instance
        {
            get { return _instance ?? (_instance = new T()); }
        }
    }

    public class SingletonMonoBehavior<T> : MonoBehaviour where T : SingletonMonoBehavior<T>
    {
        public static T instance { get; private set; }

        void Awake()
        {
            // The last object to run Awake becomes instance, and Init runs afterwards so an
            // override can already read it.
            instance = (T)this;
            Init();
        }

        void OnDestroy()
        {
            instance = null;
        }

        protected virtual void Init()
        {
        }
    }

    public class SingletonMonoBehaviorNoDestroy<T> : MonoBehaviour where T : MonoBehaviour, new()
    {
        static T _instance;

        public static T instance
        {
            get
            {
                // A destroyed instance also compares equal to null, so reading instance then makes
                // a new GameObject.
                if (_instance == null)
                    _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                return _instance;
            }
        }
    }

    public enum GLOBLE_EVENT
    {
        /// <summary>
        /// Later members count on from 1000, so GLOBLE_EVENT_PRESENT_COUNT is 1001; each enum uses
        /// its own thousand, so the numbers never clash in EventSystem.
        /// </summary>
        GLOBLE_EVENT_USER_UPDATE = 1000,
        GLOBLE_EVENT_PRESENT_COUNT,
        GLOBLE_EVENT_LANGUAGE_UPDATE,
        GLOBLE_EVENT_EXPEDITION_BATTLE,
    }

    public enum MAIN_EVENT
    {
        MAIN_EVENT_CONTROLLER_STATUS = 2000,
        MAIN_EVENT_RIGHT_STATUS,
        MAIN_EVENT_LEFT_STATUS,
        MAIN_EVENT_TOP_INPUT,
        MAIN_EVENT_BOTTOM_INPUT,
    }

    public enum VIEW_CONTROLLER_CALLBACK
    {
        CONTROLLER_CALLBACK_MSGBOX_CLOSE = 3000,
        CONTROLLER_CALLBACK_QUIT,
        CONTROLLER_CALLBACK_CLOSE,
    }

    public static class EventSystem
    {
        public delegate void Handler(int nEvent, object param);

        static readonly Dictionary<int, Handler> handlers = new Dictionary<int, Handler>();

        public static void register(int nEvent, Handler handler)
        {
            handlers.TryGetValue(nEvent, out Handler registered);
            // Adding to a null delegate gives the handler alone; registering the same handler
            // twice makes it run twice per send.
            handlers[nEvent] = registered + handler;
        }

        public static void unregEvent(int nEvent, Handler handler)
        {
            handlers.TryGetValue(nEvent, out Handler registered);
            // Removes the last registration of that handler; once none are left the entry holds
            // null, which sendEvent skips.
            handlers[nEvent] = registered - handler;
        }

        public static void sendEvent(int nEvent, object param = null)
        {
            handlers.TryGetValue(nEvent, out Handler registered);
            // Handlers run at once inside sendEvent, in registration order, and get the event
            // number so one handler can serve several events.
            registered?.Invoke(nEvent, param);
        }
    }

    public class AudioCenter : SingletonMonoBehaviorNoDestroy<AudioCenter>
    {
        public static void playAudio(string name)
        {
            AudioSource source = instance.GetComponent<AudioSource>();
            source.clip = Resources.Load<AudioClip>("Audio/" + name);
            source.Play();
        }

        public void PlayAction()
        {
            playAudio("Action");
        }

        public void PlayCancel()
        {
            playAudio("Cancel");
        }
    }

    public static class LanguageMgr
    {
        static Dictionary<string, string> table;

        public static string getString(string id)
        {
            if (table == null)
                table = JsonConvert.DeserializeObject<Dictionary<string, string>>(Resources.Load<TextAsset>("Language").text);
            // An id that is not in the table throws KeyNotFoundException.
            return table[id];
        }
    }
}
