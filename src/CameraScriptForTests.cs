/*
 * Runs a CameraScript on its own: Start gives it a fresh InputManager when a camera is assigned,
 * and each frame Update advances input before the camera, passing scaled and unscaled frame time.
 */
using UnityEngine;
using TMPro;
using Infrastructure;
using UnityEngine.UI;

namespace RalsaNo
{
    /**
     * For simulation during testing
     */
    public class CameraScriptForTests : MonoBehaviour
    {
        public CameraScript cameraScript;

        private InputManager inputManager;
        void Start()
        {
            if (cameraScript != null)
            {
                inputManager = InputManager.CreateInstance();
                cameraScript.Initialize(inputManager, null);
            }    
        }

        void Update()
        {
            // inputManager is only created when cameraScript was set, so this check also keeps
            // Update idle without a camera.
            if (inputManager == null)
            {
                return;
            }
            inputManager.Simulate();
            cameraScript.Simulate(Time.deltaTime, TimeManager.UnscaledDeltaTime);
        }
    }
}
