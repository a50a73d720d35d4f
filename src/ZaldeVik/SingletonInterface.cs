/*
 * Lazily created singleton base for MonoBehaviours, with one object per T that survives scene
 * loads.
 */
using UnityEngine;

namespace ZaldeVik
{
    /// <summary>
    /// 싱글톤 패턴을 사용 할 수 있는 인터페이스
    /// </summary>
    /// <typeparam name="T">싱글톤이 될 객체의 Type을 뜻함</typeparam>
    public class SingletonInterface<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance {
            get
            {
                // Unity's overloaded null check also treats a destroyed instance as null, so a
                // destroyed singleton is found or created again. The search name is the type's
                // full name: a type Foo in namespace Bar looks for Bar.Foo.
                if (_instance == null)
                {
                    GameObject obj = GameObject.Find(typeof(T).ToString());

                    if (!obj)
                        obj = new GameObject(typeof(T).ToString());

                    _instance = obj.GetComponent<T>();

                    if (!_instance)
                        _instance = obj.AddComponent<T>();

                    DontDestroyOnLoad(obj);
                }

                return _instance;
            }
        }

    }
}
