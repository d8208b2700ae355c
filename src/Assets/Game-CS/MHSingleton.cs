/*
 * Two singleton helpers. Singleton<T> is for MonoBehaviours: it returns an instance already in the
 * scene, or makes a GameObject named "(singleton) " plus the type name that holds the component
 * and survives scene loads. SingletonA<T> is for plain classes: it builds the instance on first
 * access through a non-public constructor and throws if the type has a public one.
 */
using UnityEngine;
using System;
using System.Reflection;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Static per closed generic type and set only when an instance is created. Once it is true,
    /// the getter no longer searches or creates, even if the instance later becomes null.
    /// </summary>
    public static bool _bCreateSingleton = false;

    private static T _instance;

    private static object _lock = new object();

    public static T Instance
    {
        get
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    if (!_bCreateSingleton)
                    {
                       
                        _instance = (T)FindObjectOfType(typeof(T));
                        // With more than one instance in the scene, the first one found is kept
                        // and returned without a log message.
                        if (FindObjectsOfType(typeof(T)).Length > 1)
                        {
                            return _instance;
                        }

                        if (_instance == null)
                        {
                            _bCreateSingleton = true;
                            GameObject singleton = new GameObject();
                            _instance = singleton.AddComponent<T>();
                            singleton.name = "(singleton) " + typeof(T).ToString();

                            DontDestroyOnLoad(singleton);
                        }
                        else
                        {
                            // A single existing instance is kept and reported once. Later calls
                            // return it from _instance.
                            Debug.LogError("[Singleton] Using instance already created: " + _instance.gameObject.name);
                        }
                    }
                }

                return _instance;
            }
        }
    }
}

public class SingletonA<T> where T : class
{
    private static object _lock = new object();
    private static volatile T _instance = default(T);

    public static T Instance
    {
        get
        {
            // Checked once without the lock for speed and again inside CreateInstance under the
            // lock, so only one instance is built. volatile makes the write visible to other
            // threads.
            if (null == _instance)
            {
                CreateInstance();
            }
            return _instance;
        }
    }

    static void CreateInstance()
    {
        lock (_lock)
        {
            if (_instance == null)
            {
                Type t = typeof(T);

                // Ensure there are no public constructors...
                ConstructorInfo[] ctors = t.GetConstructors();
                // GetConstructors returns only public instance constructors, so any public
                // constructor, even one with no parameters, throws here.
                if ( 0 != ctors.Length)
                {
                    throw new InvalidOperationException(String.Format("{0} has at least one accesible ctor making it impossible to enforce singleton behaviour", t.Name));
                }

                // Create an instance via the private constructor
                _instance = (T)Activator.CreateInstance(t, true);
            }
        }
    }
}
