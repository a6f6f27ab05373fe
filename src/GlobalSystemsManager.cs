/*
 * Keeps one scene-persistent Unity object that owns the type-id and type registries built from a
 * saved GameState. CreateNew adds the component, and its Awake registers it as the static
 * instance. InitializeSystems then builds TypeIdsManager from the state and TypesManager on top of
 * it, publishes that as TypesManager's global instance, and sets the flag that lets Update call
 * SimulateSystems each frame. OnDestroy clears each static reference only while it still points at
 * this object.
 */
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class GlobalSystemsManager : MonoBehaviour
    {
        private static GlobalSystemsManager _instance;

        public static GlobalSystemsManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// AddComponent on a new active GameObject runs Awake at once, so _instance is already set
        /// when InitializeSystems checks it. DontDestroyOnLoad keeps the object across scene loads.
        /// </summary>
        public static GlobalSystemsManager CreateNew(GameState state)
        {
            var manager = new GameObject("GlobalSystemsManager").AddComponent<GlobalSystemsManager>();
            manager.InitializeSystems(state);
            DontDestroyOnLoad(manager.gameObject);
            return manager;
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so the reference is cleared here at once.
        /// OnDestroy later sees _instance no longer equals this and leaves it alone.
        /// </summary>
        public static void DestroyInstance()
        {
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        private bool initialized = false;

        public TypeIdsManager TypeIdsManager { get; protected set; }
        public TypesManager TypesManager { get; protected set; }

        void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Debug.LogException(new LoggedException("Duplicate GlobalSystemsManager"));
                Destroy(gameObject);
                return;
            }

            _instance = this;
        }

        void Update()
        {
            if (!initialized)
                return;
            
            SimulateSystems();
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
            if (TypesManager.Instance == TypesManager)
            {
                TypesManager.SetInstance(null);
            }
        }

        /// <summary>
        /// A second call only logs, leaving the existing registries in place. TypesManager is built
        /// after TypeIdsManager because it takes it as input.
        /// </summary>
        public void InitializeSystems(GameState gameState)
        {
            if (initialized)
            {
                Debug.LogException(new LoggedException("Trying to intialize systems manager twice"));
                return;
            }

            if (_instance != null && _instance != this)
            {
                Debug.LogException(new LoggedException("Duplicate SystemsManager"));
                Destroy(gameObject);
                return;
            }

            _instance = this;

            TypeIdsManager = new TypeIdsManager(gameState.typeIdsManagerState);
            TypesManager = new TypesManager(TypeIdsManager);
            TypesManager.SetInstance(TypesManager);

            initialized = true;

            Debug.Log("Global Systems Initialized");
        }

        void SimulateSystems()
        {

        }
    }
}
