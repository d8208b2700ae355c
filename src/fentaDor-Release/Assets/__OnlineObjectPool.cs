/*
 * Keeps deactivated copies of one prefab under a parent transform and hands them out. Get takes a
 * stored copy or, when growth is allowed, creates one, then activates it and calls OnSpawn; Return
 * reverses those steps. Handed-out copies are tracked in a list, so Return and ReturnAll only act
 * on copies that this pool handed out.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 풀링 대상 오브젝트 인터페이스
/// </summary>
public interface IPoolable
{
    void OnSpawn();     // 풀에서 꺼낼 때
    void OnDespawn();   // 풀로 돌려줄 때
}

/// <summary>
/// 프리팹 복사본을 비활성 상태로 parent 아래에 보관하는 오브젝트 풀
/// </summary>
public class ObjectPool<T> where T : Component, IPoolable
{
    private readonly T prefab;
    private readonly int maxSize;           // 0 이면 제한 없음
    private readonly bool autoExpand;       // 비었을 때 새로 생성
    private readonly Transform parent;
    private readonly Stack<T> inactiveObjects = new Stack<T>();
    private readonly List<T> activeObjects = new List<T>();

    public ObjectPool(T prefab, int initialSize, int maxSize, bool autoExpand, Transform parent)
    {
        this.prefab = prefab;
        this.maxSize = maxSize;
        this.autoExpand = autoExpand;
        this.parent = parent;

        for (int i = 0; i < initialSize; i++)
        {
            inactiveObjects.Push(Create());
        }
    }

    private T Create()
    {
        T obj = Object.Instantiate(prefab, parent);
        obj.gameObject.SetActive(false);
        return obj;
    }

    public T Get()
    {
        T obj;
        if (inactiveObjects.Count > 0)
        {
            obj = inactiveObjects.Pop();
        }
        else if (autoExpand && (maxSize <= 0 || activeObjects.Count < maxSize))
        {
            obj = Create();
        }
        else
        {
            return null;
        }

        activeObjects.Add(obj);
        obj.gameObject.SetActive(true);
        obj.OnSpawn();
        return obj;
    }

    public void Return(T obj)
    {
        // A second Return of the same copy finds nothing to remove and is ignored, so OnDespawn
        // runs once per Get.
        if (obj == null || !activeObjects.Remove(obj)) return;

        obj.OnDespawn();
        obj.gameObject.SetActive(false);
        obj.transform.SetParent(parent, false);
        inactiveObjects.Push(obj);
    }

    public void ReturnAll()
    {
        // Counts down because each Return removes the entry from the list being walked.
        for (int i = activeObjects.Count - 1; i >= 0; i--)
        {
            Return(activeObjects[i]);
        }
    }

    public void Clear()
    {
        foreach (T obj in activeObjects)
        {
            if (obj != null) Object.Destroy(obj.gameObject);
        }
        foreach (T obj in inactiveObjects)
        {
            if (obj != null) Object.Destroy(obj.gameObject);
        }
        activeObjects.Clear();
        inactiveObjects.Clear();
    }
}
