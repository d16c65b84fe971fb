/*
 * Drives a forward-running, jumping player together with its first-person camera and arm rig.
 * Start applies the saved arm and hand skins. Other scripts then call PlayerIntro, PlayerInt and
 * PlayerGo to stage a run, Dead to end it, and SetArms, SetHands and InShop from the store. Update
 * moves the rigidbody only while IsDead and Ready are both false. It decides grounding from a
 * downward raycast plus an air timer, and jumps on input only when grounded. Camera and arm poses
 * move through LeanTween tweens, and some calls cancel earlier tweens on the arms.
 */
using InControl;
using UnityEngine;

public class PlayerLooper : MonoBehaviour
{
    /// <summary>
    /// Vertical velocity written straight into the rigidbody on each jump.
    /// </summary>
    public float Jump = 6;
    /// <summary>
    /// Added each Update scaled by deltaTime, so the default moves 7.5 units per second along z.
    /// </summary>
    public Vector3 MoveSpeed = new Vector3(0, 0, 7.5f);
    /// <summary>
    /// Seconds the floor ray may miss while falling before jumping is disallowed; Start copies it
    /// into _remoteHoldTime.
    /// </summary>
    public float HoldTime = 0.1f;
    /// <summary>
    /// Length of the downward floor raycast in Update; Start copies it into _remoteDuration, so
    /// later changes to this field have no effect.
    /// </summary>
    [SerializeField] public float Duration = 1;
    /// <summary>
    /// FootFx plays the footstep sound only while this is 0.
    /// </summary>
    private int jumpState = 0;
    public ParticleSystem hitParticle;
    public Color hitPatCol;
    public GameObject hitPart;

    /// <summary>
    /// Update returns at once while either IsDead or Ready is true; Start sets IsDead so the player
    /// stays still until another script clears it.
    /// </summary>
    public bool IsDead;
    public bool Ready;
    public GameObject CameraObj;
    /// <summary>
    /// When true, PlayerGo tweens the camera into the running pose instead of snapping it, then
    /// clears the flag.
    /// </summary>
    private bool _startPos;
    public Animator animator;
    public Animator animator2;

    public SkinnedMeshRenderer[] ArmsMeshRen;
    public SkinnedMeshRenderer[] HandsMeshRen;
    public GameObject Arms;
    public GameObject ArmsHolder;
    public GameObject ChildrenArms;
    public GameObject ChildrenHands;
    public Renderer Arm1;
    public Renderer Arm2;
    public Material gloves50;
    /// <summary>
    /// True while the intro camera tween runs, so PlayerInt leaves the camera where the tween has
    /// it.
    /// </summary>
    private bool _intro;
    /// <summary>
    /// Seconds spent falling with no hit under the player; landing resets it.
    /// </summary>
    private float _hold;
    public bool gestures;
    private Vector3 _playerCurPos;
    private Vector3 _playerTarPos;
    private Rigidbody _rigidbody;
    private Animation _animation;

    /// <summary>
    /// Jumping is allowed only while this is true; it clears on a jump or after _hold exceeds
    /// _remoteHoldTime.
    /// </summary>
    [SerializeField] private bool _grounded;

    /// <summary>
    /// Highest position seen since the last landing or jump; Update compares against it to tell
    /// rising from falling.
    /// </summary>
    [SerializeField] private Vector3 _lastPosition;
    private float _remoteHoldTime;
    private float _remoteDuration;

    void Start()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _animation = GetComponent<Animation>();
        // SetArms and SetHands need at least two entries in ArmsMeshRen and HandsMeshRen, and the
        // named prefab under Resources.
        SetArms(PlayerPrefs.GetString("ArmsPref","LeatherArms0"));
        SetHands(PlayerPrefs.GetString("HandsPref","HandsGloveFingerless0"));
        Ready = false;
        IsDead = true;
        _remoteHoldTime = HoldTime;
        _remoteDuration = Duration;

        // A best score of 50 loops or more swaps both arm renderers to the gloves50 material.
        if (GameManager.Instance.bestLoops >= 50)
        {
            Player50();
        }
    }

    /// <summary>
    /// The camera starts far ahead at z 39, waits 3 s, and then travels 3 s to the running pose. At
    /// about 6 s it calls PlayerInt while _intro is still true, so PlayerInt skips its camera snap.
    /// The flag clears afterward. Arms start rising at 4.5 s and arrive at the same 6 s mark.
    /// </summary>
    public void PlayerIntro()
    {
        _intro = true;
        hitPart.SetActive(false);
        // Kinematic so physics leaves the player still during the intro; PlayerInt turns physics
        // back on.
        GetComponent<Rigidbody>().isKinematic = true;
        CameraObj.transform.localPosition = new Vector3(0.21f, -0.55f, 39);
        CameraObj.transform.localEulerAngles = Vector3.zero;

        LeanTween.moveLocal(CameraObj, new Vector3(0.21f, 0.12f, -0.335f), 3)
            .setEase(LeanTweenType.easeInOutQuad)
            .setDelay(3)
            .setOnComplete(() =>
            {
                PlayerInt();
                _intro = false;
            });

        LeanTween.rotateLocal(CameraObj, new Vector3(16.1f, 0, 0), 3)
            .setDelay(3)
            .setEase(LeanTweenType.easeInOutQuad);

        if (GameManager.Instance.ArmsOn)
        {
            Arms.transform.localPosition = new Vector3(0,-1,-1);
            
            LeanTween.moveLocal(Arms, new Vector3(0, -0.446f, 0.341f), 1.5f)
                .setEase(LeanTweenType.easeInOutQuad)
                .setDelay(4.5f);
        }
        else
        {
            // Hidden arms are still placed at the idle pose, so showing them later needs no move.
            Arms.SetActive(false);
            Arms.transform.localPosition = new Vector3(0, -0.446f, 0.341f);
        }
    }

    /// <summary>
    /// Resets for a fresh run: records the current position as the height baseline, re-enables
    /// physics and clears the crash and run animator flags.
    /// </summary>
    public void PlayerInt()
    {
        hitPart.SetActive(false);
        _lastPosition = transform.position;
        GetComponent<Rigidbody>().isKinematic = false;

        // The intro's completion callback reaches here with _intro true, so the camera is not
        // snapped under the finishing tween.
        if (!_intro)
        {
            CameraObj.transform.localPosition = new Vector3(0.21f, 0.12f, -0.335f);
            CameraObj.transform.localEulerAngles = new Vector3(16.1f, 0, 0);
        }

        if (GameManager.Instance.ArmsOn)
        {
            PlayerArmsIdle(0.5f);
        }

        animator.SetBool("Crashed", false);
        animator.SetBool("Running", false);


    }

    /// <summary>
    /// Slides the arms to the idle pose over the given time in seconds.
    /// </summary>
    public void PlayerArmsIdle(float time = 1.5f)
    {
        // Cancelling first stops any pending arm tween, including PlayerArmsOffScreen's completion
        // callback, from acting after this one starts.
        LeanTween.cancel(Arms);
        LeanTween.moveLocal(Arms, new Vector3(0, -0.446f, 0.341f), time)
            .setEase(LeanTweenType.easeInOutQuad);
    }

    /// <summary>
    /// Slides the arms down and back over 2 s. When done, it sets their active state from ArmsOn,
    /// so they end hidden only when arms are switched off.
    /// </summary>
    public void PlayerArmsOffScreen()
    {
        LeanTween.cancel(Arms);
        LeanTween.moveLocal(Arms, new Vector3(0, -0.8f, -0.2f), 2)
            .setOnComplete(() =>
            {
                Arms.SetActive(GameManager.Instance.ArmsOn);
            });
    }

    public void Player50()
    {
        Arm1.material = gloves50;
        Arm2.material = gloves50;
    }


    /// <summary>
    /// Lowers the arms to the running pose over 2 s when arms are on. The camera either tweens for
    /// 1 s to the running pose with a slight -1 yaw or snaps there, depending on _startPos.
    /// </summary>
    public void PlayerGo()
    {
        hitPart.SetActive(false);
        _lastPosition = transform.position;

        if (GameManager.Instance.ArmsOn)
        {
            animator.SetBool("Crashed", false);
            animator.SetBool("Running", false);


            LeanTween.moveLocal(Arms, new Vector3(0,-0.57f,0.15f), 2)
                .setEase(LeanTweenType.easeOutQuad);

        }


        if (_startPos)
        {
            LeanTween.moveLocal(CameraObj, new Vector3(0.21f, 0.12f, -0.335f), 1)
                .setEase(LeanTweenType.easeInOutQuad);
            LeanTween.rotateLocal(CameraObj, new Vector3(16.1f, -1, 0), 1)
                .setEase(LeanTweenType.easeInOutQuad);
            _startPos = false;
        }
        else
        {
            CameraObj.transform.localPosition = new Vector3(0.21f, 0.12f, -0.335f);
            CameraObj.transform.localEulerAngles = new Vector3(16.1f, 0, 0);
        }

    }

    /// <summary>
    /// Ends a run visually and by sound: it stops the long camera-run clip, snaps the arms to idle
    /// and then drops them over 3 s, and pulls the camera back to z -5.43 and up to y 1.6 over 0.5
    /// s.
    /// </summary>
    public void Dead()
    {
        if (GameManager.Instance.ArmsOn)
        {
            _animation.Stop("CameraRunLong");
        }
        
        AudioController.Play("crash");
        AudioController.StopMusic();
        // The main module is a struct wrapper, but setting startColor through it still updates the
        // particle system.
        var mainModule = hitParticle.main;
        mainModule.startColor = hitPatCol;
        hitPart.SetActive(true);
        Arms.transform.localPosition = new Vector3(0, -0.446f, 0.341f);
        animator.SetBool("Crashed", true);
        animator.SetBool("Running", false);

        LeanTween.moveLocal(Arms, new Vector3(0,-1.8f,-0.2f), 3);
        LeanTween.moveLocalZ(CameraObj, -5.430f, 0.5f)
            .setEase(LeanTweenType.easeOutQuad);
        LeanTween.moveLocalY(CameraObj, 1.6f, 0.5f)
            .setEase(LeanTweenType.easeOutQuad);

        // The Shake preference defaults to 1, so camera shake is on unless a 0 was saved.
        if(PlayerPrefs.GetInt("Shake", 1) == 1)
        {
            Thinksquirrel.Utilities.CameraShake.ShakeAll();
        }
        
        
    }

    /// <summary>
    /// After a 2 s delay the arms slide off screen over 2 s, while the CameraRun clip starts at
    /// once.
    /// </summary>
    public void ArmsOff()
    {
        LeanTween.moveLocal(Arms, new Vector3(0, -0.8f, -0.2f), 2).setDelay(2);
        _animation.Play("CameraRun");
    }

    /// <summary>
    /// Mirror of ArmsOff: after 2 s the arms return to the running pose used by PlayerGo.
    /// </summary>
    public void ArmsBack()
    {
        LeanTween.moveLocal(Arms, new Vector3(0, -0.57f, 0.15f), 2).setDelay(2);
        _animation.Play("CameraRun");
    }

    /// <summary>
    /// An i of 0 drives the arms-shop animator flag and any other value the hands-shop flag;
    /// StoreUIManager passes 0 for arms and 1 for hands.
    /// </summary>
    public void InShop(int i, bool inThere)
    {
        if (i == 0)
        {
            animator.SetBool("ShopArms", inThere);
        }        
        else{
            animator.SetBool("Shop", inThere);
        }
    }

    /// <summary>
    /// Loads Resources/Arms/&lt;prefabName&gt; and instantiates it briefly to read the
    /// SkinnedMeshRenderers on the first two children of its first child. It copies their meshes
    /// and materials onto the player's own renderers. A name with no matching resource makes Load
    /// return null, and the Instantiate call then throws.
    /// </summary>
    public void SetArms(string prefabName)
    {
        GameObject ArmsPrefab = Resources.Load<GameObject>("Arms/" + prefabName);
        ChildrenArms = Instantiate(ArmsPrefab);
        SkinnedMeshRenderer ArmSkin1 = ChildrenArms.transform.GetChild(0).GetChild(0).GetComponent<SkinnedMeshRenderer>();
        SkinnedMeshRenderer ArmSkin2 = ChildrenArms.transform.GetChild(0).GetChild(1).GetComponent<SkinnedMeshRenderer>();
        ArmsMeshRen[0].sharedMesh = ArmSkin1.sharedMesh;
        ArmsMeshRen[1].sharedMesh = ArmSkin2.sharedMesh;
        ArmsMeshRen[0].material = ArmSkin1.sharedMaterial;
        ArmsMeshRen[1].material = ArmSkin2.sharedMaterial;
        // Only the temporary instance is destroyed; the copied mesh and material are the prefab's
        // assets, so the player's renderers keep them.
        Destroy(ChildrenArms); //memory management
    }

   /// <summary>
   /// Same steps as SetArms, reading from Resources/Hands and writing to HandsMeshRen.
   /// </summary>
   public void SetHands(string prefabName)
    {
        GameObject HandsPrefab = Resources.Load<GameObject>("Hands/" + prefabName);
        ChildrenHands = Instantiate(HandsPrefab);
        Debug.Log(ChildrenHands.name);
        SkinnedMeshRenderer HandsSkin1 = ChildrenHands.transform.GetChild(0).GetChild(0).GetComponent<SkinnedMeshRenderer>();
        SkinnedMeshRenderer HandsSkin2 = ChildrenHands.transform.GetChild(0).GetChild(1).GetComponent<SkinnedMeshRenderer>();
        HandsMeshRen[0].sharedMesh = HandsSkin1.sharedMesh;
        HandsMeshRen[1].sharedMesh = HandsSkin2.sharedMesh;
        HandsMeshRen[0].material = HandsSkin1.sharedMaterial;
        HandsMeshRen[1].material = HandsSkin2.sharedMaterial;
        Destroy(ChildrenHands); //memory management
    }

   public void StopRunning()
    {
        animator.SetBool("Running", false);
        _animation.Stop("CameraRunLong");
    }

   /// <summary>
   /// Footstep audio is suppressed whenever jumpState is not 0.
   /// </summary>
   public void FootFx()
   {
       if (jumpState == 0)
       {
           AudioController.Play("foot");
       }
   }

    /// <summary>
    /// Runs the movement, landing detection and jump input each frame while the player is neither
    /// dead nor Ready.
    /// </summary>
    protected void Update()
    {
        if (IsDead)
        {
            return;
        }
        else if (Ready)
        {
            return;
        }

        // MovePosition with deltaTime keeps speed frame-rate independent; at 60 fps the default
        // moves 0.125 units per frame.
        _rigidbody.MovePosition(_rigidbody.position + MoveSpeed * Time.deltaTime);
        animator.SetBool("Running", true);
        RaycastHit hit;
        Ray headray = new Ray(transform.position, Vector3.down);
        var device = InputManager.ActiveDevice;

        // Rising or level movement only raises the baseline and leaves _grounded alone, so a jump
        // in progress stays airborne.
        if (transform.position.y >= _lastPosition.y)
        {
            //check for height
            _lastPosition = transform.position;
        }
        else if (Physics.Raycast(headray, out hit, _remoteDuration))
        {
            // Reached only while falling with something within _remoteDuration below; only objects
            // tagged "floor" count as ground.
            if (hit.transform.CompareTag("floor"))
            {
                //landing
                if (!_grounded)
                {
                    // Runs once per landing, since _grounded blocks repeats: it resets the air
                    // timer, plays the land sound and resets the baseline.
                    _hold = 0;
                    AudioController.Play("land", transform);
                    _grounded = true;
                    _lastPosition = transform.position;
                }
            }
        }
        else
        {
            // Falling with nothing below in range. With the default 0.1 s hold, the player can
            // still jump for about 0.1 s after running off an edge.
            _hold += Time.deltaTime;
            if (_hold > _remoteHoldTime)
            {
                _grounded = false;
            }
        }


        // The long camera-run clip is requested on every grounded frame, and a jump stops it.
        if (_grounded)
        {
            if (GameManager.Instance.ArmsOn)
            {
                _animation.Play("CameraRunLong");
            }

            // With gestures on, an upward InControl direction jumps; otherwise a Space or Fire1
            // press does.
            if (gestures)
            {
                // Direction stays positive while held, but _grounded becomes false on the jump, so
                // there is one jump per landing.
                if (device.Direction.Y > 0)
                {
                    if (GameManager.Instance.ArmsOn)
                    {
                        _animation.Stop("CameraRunLong");
                    }

                    animator.SetTrigger("Jump");
                    // Replacing only y makes every jump start at the same upward speed whatever
                    // the fall speed, while forward motion is kept.
                    _rigidbody.velocity = new Vector3(_rigidbody.velocity.x, Jump, _rigidbody.velocity.z);
                    _grounded = false;
                    AudioController.Play("Jump", transform);
                    // Each jump counts toward the game's jump total and increments all four jump
                    // achievements.
                    GameManager.Instance.jumps++;
                    
                    MeldeRio.ScoreManager.Instance.IncrementAchievement("firstjump");
                    MeldeRio.ScoreManager.Instance.IncrementAchievement("100jumps");
                    MeldeRio.ScoreManager.Instance.IncrementAchievement("1000jumps");
                    MeldeRio.ScoreManager.Instance.IncrementAchievement("10000jumps");
                    // Resetting the baseline at take-off makes the rising frames that follow
                    // update it instead of testing for landing.
                    _lastPosition = transform.position;
                }
            }
            else
            {
                // GetKeyDown and GetButtonDown are true only on the press frame, so holding the
                // key does not repeat jumps.
                if (Input.GetKeyDown(KeyCode.Space) || Input.GetButtonDown("Fire1"))
                {
                    if (GameManager.Instance.ArmsOn)
                    {
                        _animation.Stop("CameraRunLong");
                    }

                    animator.SetTrigger("Jump");
                    _rigidbody.velocity = new Vector3(_rigidbody.velocity.x, Jump, _rigidbody.velocity.z);
                    _grounded = false;
                    AudioController.Play("Jump", transform);
                    GameManager.Instance.jumps++;
                    
                    
                    MeldeRio.ScoreManager.Instance.IncrementAchievement("firstjump");
                    MeldeRio.ScoreManager.Instance.IncrementAchievement("100jumps");
                    MeldeRio.ScoreManager.Instance.IncrementAchievement("1000jumps");
                    MeldeRio.ScoreManager.Instance.IncrementAchievement("10000jumps");
                    _lastPosition = transform.position;
                }
            }
        }
    }
}
