using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 온라인 게임 오브젝트 풀 매니저
/// 다중 풀 관리 및 공통 풀링 기능 제공
/// </summary>
public class PoolManager : MonoBehaviour
{
    private Transform poolContainer;
    private Dictionary<string, object> pools = new Dictionary<string, object>();

    public static PoolManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        // 풀 컨테이너 생성
        poolContainer = new GameObject("PoolContainer").transform;
        poolContainer.SetParent(transform);
    }

    /// <summary>
    /// 새로운 풀 등록
    /// </summary>
    public void RegisterPool<T>(string key, T prefab, int initialSize = 10, int maxSize = 0)
        where T : Component, IPoolable
    {
        if (pools.ContainsKey(key))
        {
            Debug.LogWarning($"[PoolManager] Pool already registered: {key}");
            return;
        }

        Transform poolParent = new GameObject($"Pool_{key}").transform;
        poolParent.SetParent(poolContainer);

        ObjectPool<T> pool = new ObjectPool<T>(prefab, initialSize, maxSize, true, poolParent);
        pools[key] = pool;
    }

    /// <summary>
    /// 풀 가져오기
    /// </summary>
    public ObjectPool<T> GetPool<T>(string key) where T : Component, IPoolable
    {
        if (pools.TryGetValue(key, out object pool))
        {
            return pool as ObjectPool<T>;
        }
        return null;
    }

    /// <summary>
    /// 풀에서 오브젝트 가져오기 (편의 메서드)
    /// </summary>
    public T Get<T>(string key) where T : Component, IPoolable
    {
        var pool = GetPool<T>(key);
        return pool?.Get();
    }

    /// <summary>
    /// 풀로 오브젝트 반환 (편의 메서드)
    /// </summary>
    public void Return<T>(string key, T obj) where T : Component, IPoolable
    {
        var pool = GetPool<T>(key);
        pool?.Return(obj);
    }

    /// <summary>
    /// 모든 풀 초기화
    /// </summary>
    public void ClearAll()
    {
        foreach (var pool in pools.Values)
        {
            var clearMethod = pool.GetType().GetMethod("Clear");
            clearMethod?.Invoke(pool, null);
        }
        pools.Clear();
    }

    /// <summary>
    /// 모든 활성 오브젝트 반환
    /// </summary>
    public void ReturnAllObjects()
    {
        foreach (var pool in pools.Values)
        {
            var returnAllMethod = pool.GetType().GetMethod("ReturnAll");
            returnAllMethod?.Invoke(pool, null);
        }
    }
}
