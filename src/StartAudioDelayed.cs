/*
 * Keeps an AudioSource paused when the object starts, then plays it after the configured delay in
 * seconds, with Start running as a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    public class StartAudioDelayed : MonoBehaviour
    {
        [SerializeField]
        public AudioSource audioSource;
        [SerializeField]
        public float delay;

        IEnumerator Start()
        {
            audioSource.Pause();
            yield return new WaitForSeconds(delay);
            Debug.Log("Starting audio " + name, this);
            audioSource.Play();
        }
    }
}
