/*
 * Drives a first-person gun through three states. A click fires while loaded and plays an empty
 * click while empty. R starts a reload animation that refills the clip near its end. Each shot
 * lights the muzzle flash for a tenth of a second and raycasts from the main camera to place a
 * small impact object. Src is created if none is assigned.
 */
using UnityEngine;

public class GunFire : MonoBehaviour {
    public AnimationClip FireAnim;
    public AnimationClip ReloadAnim;

    public int ShotsPerClip = 32;

    public AudioClip EmptySound;
    public AudioClip FireSound;
    public AudioClip ReloadSound;
    public GameObject Flash;
    public GameObject Impact;

    public int ShotsRemaining;
    public LayerMask CollisionMask;

    public enum WeaponState { empty, reloading, loaded }

    public AudioSource Src;

    float FlashTimer;

    public WeaponState State;

    // Use this for initialization
    void Start() {
        if (Src == null) {
            Src = gameObject.AddComponent<AudioSource>();
        }
    }

    /// <summary>
    /// Performs the same steps as the R key in Update; the clip is refilled later by Update, not
    /// here.
    /// </summary>
    public void Reload() {
        if (Src == null) {
            Src = gameObject.AddComponent<AudioSource>();
        }
        State = WeaponState.reloading;
        GetComponent<Animation>()[ReloadAnim.name].normalizedTime = 0;
        GetComponent<Animation>().Play(ReloadAnim.name);
        Src.clip = ReloadSound;
        Src.Play();
    }

    // Update is called once per frame
    void Update() {
        if (Input.GetMouseButtonDown(0)) {
            if (State == WeaponState.empty) {
                Src.clip = EmptySound;
                Src.Play();
            }
            
            RaycastHit h = new RaycastHit();

            if (State == WeaponState.loaded) {
                GetComponent<Animation>()[FireAnim.name].normalizedTime = 0;
                GetComponent<Animation>().Play(FireAnim.name);
                Src.clip = FireSound;
                Src.Play();
                // With ShotsPerClip 32, the 32nd shot brings ShotsRemaining to 0 and switches to
                // empty.
                ShotsRemaining--;
                if (ShotsRemaining <= 0) {
                    State = WeaponState.empty;
                }
                FlashTimer = 0.1f;
                // Only hits within 100 units on CollisionMask layers spawn an impact, which is
                // turned to face the camera.
                if (Physics.Raycast(Camera.main.transform.position,Camera.main.transform.forward,out h,100.0f,CollisionMask)) {
                    GameObject I = GameObject.Instantiate(Impact);
                    I.transform.position = h.point;
                    I.transform.LookAt(Camera.main.transform);
                    I.transform.localScale = new Vector3(0.05f,0.05f,0.05f);
                }
            }

        }

        if (Input.GetKeyDown(KeyCode.R)) {
            State = WeaponState.reloading;
            GetComponent<Animation>()[ReloadAnim.name].normalizedTime = 0;
            GetComponent<Animation>().Play(ReloadAnim.name);
            Src.clip = ReloadSound;
            Src.Play();
        }

        // Reload completes at 95% of the clip's normalized time rather than waiting for the
        // animation to end.
        if ((State == WeaponState.reloading)&&(GetComponent<Animation>()[ReloadAnim.name].normalizedTime >= 0.95f)) {
            State = WeaponState.loaded;
            ShotsRemaining = ShotsPerClip;
        }

        // FlashTimer counts down by frame time, so the flash stays on for however many frames it
        // takes 0.1 seconds to pass.
        if (FlashTimer <= 0) {
            Flash.active = false;
        } else {
            Flash.active = true;
            FlashTimer -= Time.deltaTime;
        }
	}
}
