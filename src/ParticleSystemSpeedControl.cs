/*
 * Applies one simulation speed to every listed particle system, both on enable and whenever
 * SetSpeed is called.
 */
using UnityEngine;

namespace RalsaNo
{
    public class ParticleSystemSpeedControl : MonoBehaviour
    {
        [SerializeField] private ParticleSystem[] particles;

        [SerializeField] private float speed = 1.0f;

        void OnEnable()
        {
            Refresh();
        }

        public void SetSpeed(float speed)
        {
            this.speed = speed;
            Refresh();
        }

        void Refresh()
        {
            foreach (var particle in particles)
            {
                // main is a struct wrapper around the module, and assigning through the copy still
                // updates the particle system.
                var main = particle.main;
                main.simulationSpeed = speed;
            }
        }
    }
}
