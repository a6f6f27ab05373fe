/*
 * Destroys its own GameObject once the configured seconds have passed since Start, measured by
 * WaitForSeconds in scaled time.
 */
using UnityEngine;
using System.Collections;

namespace RalsaNo
{
    public class DestroyAfterSeconds : MonoBehaviour
    {
        [SerializeField]
        public float seconds = 0;

        protected IEnumerator Start()
        {
            yield return new WaitForSeconds(seconds);

            Destroy(gameObject);
        }
    }
}
