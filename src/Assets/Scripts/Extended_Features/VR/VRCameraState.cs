/*
 * Switches between a VR camera and a main screen camera, and with them the UI input of the current
 * EventSystem. Each frame, Update checks whether VRCamera is active. If it is, Update turns off
 * the main camera and, when EnableVRControls is set, turns off navigation events and the
 * standalone, touch and pointer input modules. Otherwise it turns the main camera and all those
 * inputs back on. The static VREnabled and ActiveCam hold the result for other code, and OnEnable
 * and OnDisable force the screen state and the VR state respectively.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class VRCameraState : MonoBehaviour
{
    /// <summary>
    /// Every path in this class writes this flag, and Update overwrites it each frame unless
    /// AlternateCamera is set.
    /// </summary>
    public static bool VREnabled = true;
    /// <summary>
    /// When true, Update only turns off the main camera and its AudioListener and skips all other
    /// switching.
    /// </summary>
    public static bool AlternateCamera = false;

	public static Camera ActiveCam;
	public Camera VRCamera;
	public GameObject mainCam;
	public bool EnableVRControls = true;

	public StandaloneInputModule InputMod;
	public TouchInputModule TouchMod;

    void OnEnable()
	{
        // This assumes screen mode, but the next Update re-checks the VR camera and may switch
        // back.
        VREnabled = false;
		if (mainCam != null)
		{
			ActiveCam = mainCam.GetComponent<Camera>();
			ActiveCam.enabled = true;
		}
		EventSystem.current.sendNavigationEvents = true;

		if (InputMod != null)
		{
			InputMod.enabled = true;
		}
		if (TouchMod != null)
		{
			TouchMod.enabled = true;
		}

        var inputModules = EventSystem.current.GetComponents<PointerInputModule>();
		foreach (var module in inputModules)
		{
			module.enabled = true;
		}
	}

	void OnDisable()
	{
        VREnabled = true;
        if (EnableVRControls)
		{
			// Here ActiveCam becomes the VR camera and is disabled, whereas Start and Update keep
			// ActiveCam as the main camera.
			ActiveCam = VRCamera;
			ActiveCam.enabled = false;
			EventSystem.current.sendNavigationEvents = false;

			if (InputMod != null)
			{
				InputMod.enabled = false;
			}
			if (TouchMod != null)
			{
				TouchMod.enabled = false;
			}

            var inputModules = EventSystem.current.GetComponents<PointerInputModule>();
            foreach (var module in inputModules)
            {
				module.enabled = false;
			}
		}
	}

	void Start ()
	{
        VREnabled = false;
        // Start dereferences mainCam and VRCamera without checks, so both must be assigned.
        ActiveCam = mainCam.GetComponent<Camera>();
		Debug.Log("CHECKING FOR ACTIVE VRCAM!!");
		if (VRCamera.isActiveAndEnabled)
		{
            VREnabled = true;
            ActiveCam.enabled = false;

            if (EnableVRControls)
            {
                Debug.Log("ACTIVE VRCAM FOUND!!");
                if (InputMod != null)
                {
                    InputMod.enabled = false;
                }
                if (TouchMod != null)
                {
                    TouchMod.enabled = false;
                }
                EventSystem.current.sendNavigationEvents = false;

                var inputModules = EventSystem.current.GetComponents<PointerInputModule>();
                foreach (var module in inputModules)
                {
                    module.enabled = false;
                }
            }
        }
		else
		{
            // Without an active VR camera, screen input is restored even when EnableVRControls is
            // off.
            ActiveCam.enabled = true;
			Debug.Log("ACTIVE VRCAM NOT FOUND!!");
			if (InputMod != null)
			{
				InputMod.enabled = true;
			}
			if (TouchMod != null)
			{
				TouchMod.enabled = true;
			}
			EventSystem.current.sendNavigationEvents = true;

            var inputModules = EventSystem.current.GetComponents<PointerInputModule>();
            foreach (var module in inputModules)
            {
                module.enabled = true;
            }
        }
	}

	void Update()
	{
        if (AlternateCamera)
        {
            if (mainCam.GetComponent<Camera>().enabled)
            {
                mainCam.GetComponent<Camera>().enabled = false;
                mainCam.gameObject.GetComponent<AudioListener>().enabled = false;
            }
            // Returning before the VR check leaves VREnabled and the input modules at their last
            // values while the alternate camera is in use.
            return;
        }

		if (VRCamera.isActiveAndEnabled)
		{
            VREnabled = true;
			ActiveCam.enabled = false;

			if (EnableVRControls)
			{
                if (InputMod != null)
                {
                    InputMod.enabled = false;
                }
                if (TouchMod != null)
                {
                    TouchMod.enabled = false;
                }
                EventSystem.current.sendNavigationEvents = false;

                var inputModules = EventSystem.current.GetComponents<PointerInputModule>();
                foreach (var module in inputModules)
                {
                    module.enabled = false;
                }
            }
		}
		else
		{
			ActiveCam.enabled = true;
            VREnabled = false;
            if (InputMod != null)
			{
				InputMod.enabled = true;
			}
			if (TouchMod != null)
			{
				TouchMod.enabled = true;
			}
			EventSystem.current.sendNavigationEvents = true;

            var inputModules = EventSystem.current.GetComponents<PointerInputModule>();
            foreach (var module in inputModules)
            {
                module.enabled = true;
            }
        }
	}
}
