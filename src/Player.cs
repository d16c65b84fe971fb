/*
 * Moves a rigidbody forward, tilts it toward the ground below and drives a press–release–press
 * control through jumpState. A press when grounded jumps. Releasing in the air and pressing again,
 * while boost time remains, fires a forward impulse and a camera zoom. Running out of time or
 * releasing ends the boost with heavy drag, and landing resets the state.
 */
using UnityEngine;
using System.Collections;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Static so PlatformManager reads it without a reference; Update rewrites it from the local z
    /// position every frame.
    /// </summary>
    public static float distanceTravelled;

    public float jump = 5f;
    public float boost = 5f;
    public float boostTime = 1f;
    public float gravity = 7f;
    public Vector3 moveSpeed = Vector3.zero;
    /// <summary>
    /// 0 grounded, 1 jumping with button held, 2 released in the air, 3 boosting, 4 boost ran out
    /// while held, 6 boost cut by release.
    /// </summary>
    private int jumpState = 0;
    private float timeLeft;
    private bool shake = false;

    public GameObject boostOn;

    // Use this for initialization
    void Start()
    {

    }


    // Update is called once per frame
    void Update()
    {
        distanceTravelled = transform.localPosition.z;
        GetComponent<Rigidbody>().MovePosition(GetComponent<Rigidbody>().position + moveSpeed * Time.deltaTime);

        RaycastHit hit;

        Ray ray = new Ray(transform.position, -transform.up);
        // Within 0.8 of the ground, the up vector eases 5% per frame toward the surface normal.
        // Otherwise, ground more than 2.4 below arms a camera shake for the next landing.
        if (Physics.Raycast(ray, out hit, 0.8f))
        {
            transform.up = Vector3.Lerp(transform.up, hit.normal, 0.05f);
        }
        else if (Physics.Raycast(ray, out hit, 10f))
        {
            if (hit.distance > 2.4f)
            {
                shake = true;
            }
        }

        if (Input.GetKeyDown(KeyCode.Space) || Input.GetButtonDown("Fire1"))
        {
            switch (jumpState)
            {
                case 0:
                    jumpState = 1;
                    GetComponent<Rigidbody>().AddForce(0, jump, 0, ForceMode.Impulse);
                    timeLeft = boostTime;
                    break;
                case 2:
                    // Adding deltaTime offsets the subtraction made by the held-key block in this
                    // same frame, so the boost check there sees the full boostTime: 1 + 0.016 −
                    // 0.016 = 1.
                    timeLeft = Time.deltaTime + boostTime;
                    break;
            }





        }
        if (Input.GetKeyUp(KeyCode.Space) || Input.GetButtonUp("Fire1"))
        {
            Debug.Log(jumpState);
            switch (jumpState)
            {
                case 1:
                    jumpState = 2;
                    break;
                case 3:
                    boostOn.SetActive(false);
                    jumpState = 6;
                    // Drag of 50 brakes the boost almost at once; ClearDragAfter sets it back to 0
                    // 0.05 s after each release.
                    GetComponent<Rigidbody>().drag = 50;
                    camBoost(false);
                    break;
                case 4:
                    boostOn.SetActive(false);
                    jumpState = 6;
                    GetComponent<Rigidbody>().drag = 50;
                    camBoost(false);
                    break;
                default:
                    boostOn.SetActive(false);
                    GetComponent<Rigidbody>().drag = 0;
                    break;
            }
          
            StartCoroutine(ClearDragAfter(0.05F));
        }
        if (Input.GetKey(KeyCode.Space) || Input.GetButton("Fire1"))
        {
            timeLeft = timeLeft - Time.deltaTime;
            if (timeLeft > 0)
            {

                if (jumpState == 2)
                {
                    camBoost(true);
                    boostOn.SetActive(true);
                    GetComponent<Rigidbody>().AddForce(0, 0, boost, ForceMode.Impulse);
                    jumpState = 3;
                }


            }
            else
            {
                switch (jumpState)
                {
                    case 3:
                        boostOn.SetActive(false);
                        GetComponent<Rigidbody>().drag = 50;
                        jumpState = 4;
                        camBoost(false);
                        break;
                    default:
                        // In state 4 this branch runs on the next held frame, so the drag of 50
                        // set when the boost ran out lasts one frame.
                        GetComponent<Rigidbody>().drag = 0;
                        break;
                }
            }
        }
    }
    void updateFieldOfView(float val)
    {
        Camera.main.fieldOfView = val;
    }
    private IEnumerator ClearDragAfter(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        this.GetComponent<Rigidbody>().drag = 0;
    }

    void camBoost(bool forward)
    {
        if(forward)
        {

            // Boosting widens the field of view from 60 to 90 and moves the camera to local z −0.7
            // over 0.3 s; the reverse restores 60 and −0.93.
            LeanTween.value(gameObject, updateFieldOfView, 60f, 90f, 0.3f)
            .setEase(LeanTweenType.easeOutQuad);
            LeanTween.moveLocalZ(Camera.main.transform.gameObject, -.7f, 0.3f)
           .setEase(LeanTweenType.easeOutQuad);
        }
        else
        {
            LeanTween.value(gameObject, updateFieldOfView, 90f, 60f, 0.3f)
           .setEase(LeanTweenType.easeOutQuad);
            LeanTween.moveLocalZ(Camera.main.transform.gameObject, -.93f, 0.3f)
            .setEase(LeanTweenType.easeOutQuad);
        }

     
    }

    void OnCollisionEnter(Collision collision)
    {
        switch (jumpState)
        {
            case 3:
                // Landing mid-boost brakes with drag but leaves the boost effect shown; other
                // states hide it and play any shake armed by a long fall.
                GetComponent<Rigidbody>().drag = 50;
                jumpState = 0;
                break;
            default:
                jumpState = 0;
                boostOn.SetActive(false);
                if (shake)
                {
                    Thinksquirrel.Utilities.CameraShake.ShakeAll();
                    shake = false;
                }
                break;
        }
       

    }

    void OnCollisionExit(Collision collision)
    {
        switch (jumpState)
        {
            case 0:

                break;
        }
    }
    void FixedUpdate()
    {
        // Gravity acts along the player's own down axis, so it follows the ground-aligned tilt; it
        // is off while boosting.
        if(jumpState != 3)
        {
            GetComponent<Rigidbody>().AddRelativeForce(Vector3.down * gravity);
        }
    }
}
