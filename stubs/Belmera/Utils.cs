// Stand-in for the Belmera framework's utilities (Belmera.Utils): scene and application
// singletons, and the prefab cache. Small working replacement: only the members the game calls.
using System.Collections.Generic;
using UnityEngine;

namespace Belmera.Utils.Singleton
{
    /// <summary>One live instance per type: the registered one, else one found in the scene, else
    /// a new object with the component.</summary>
    public class SceneSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null) _instance = FindObjectOfType<T>();
                if (_instance == null) new GameObject(typeof(T).Name).AddComponent<T>();
                return _instance;
            }
        }

        protected virtual void Awake()
        {
            _instance = this as T;
            Init();
        }

        protected virtual void Init()
        {
        }

        protected virtual void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }
    }

    /// <summary>A singleton that outlives scene loads.</summary>
    public class ApplicationSingleton<T> : SceneSingleton<T> where T : MonoBehaviour
    {
        protected override void Awake()
        {
            DontDestroyOnLoad(gameObject);
            base.Awake();
        }
    }
}

namespace Belmera.Utils.Cache
{
    public class CachablePrefab : MonoBehaviour
    {
        internal CachablePrefab _prefab;
    }

    /// <summary>Keeps inactive copies of prefabs to hand out and take back.</summary>
    public class PrefabsCache : Singleton.SceneSingleton<PrefabsCache>
    {
        private readonly Dictionary<CachablePrefab, Stack<CachablePrefab>> _free = new Dictionary<CachablePrefab, Stack<CachablePrefab>>();

        private Stack<CachablePrefab> Pool(CachablePrefab prefab) =>
            _free.TryGetValue(prefab, out var pool) ? pool : _free[prefab] = new Stack<CachablePrefab>();

        private CachablePrefab Make(CachablePrefab prefab)
        {
            var copy = Instantiate(prefab, transform);
            copy._prefab = prefab;
            copy.gameObject.SetActive(false);
            return copy;
        }

        public void CheckPrefabForCache(CachablePrefab prefab, int count)
        {
            var pool = Pool(prefab);
            while (pool.Count < count) pool.Push(Make(prefab));
        }

        public CachablePrefab GetCachedInstanceForPrefab(CachablePrefab prefab)
        {
            var pool = Pool(prefab);
            var instance = pool.Count > 0 ? pool.Pop() : Make(prefab);
            instance.gameObject.SetActive(true);
            return instance;
        }

        public void FreeCachedInstance(CachablePrefab instance)
        {
            instance.gameObject.SetActive(false);
            instance.transform.SetParent(transform, false);
            Pool(instance._prefab).Push(instance);
        }
    }
}

namespace Belmera.Utils.Pooling
{
    // Only imported by the game; a type keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}

namespace Belmera.Utils.Extensions
{
    // Only imported by the game; a type keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}
