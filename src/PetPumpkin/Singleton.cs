using UnityEngine;

namespace PetPumpkin
{
    /// <summary>
    /// One instance per type: the one in the scene, or else a new GameObject holding a T.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                // A destroyed instance equals null, so after a scene reload the new scene's one is found.
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                }

                if (instance == null)
                {
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }

                return instance;
            }
        }
    }
}
