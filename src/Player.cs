/*
 * Fires bullets while the left mouse button is held. Update starts only one coroutine at a time,
 * and that coroutine spawns a Bullet prefab every 0.4 seconds in front of the camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum EPlayerState
{
    Menu,
    Playing,
    None
}

public class Player : MonoBehaviour
{
    public EPlayerState CurrentState = EPlayerState.None;

    private Camera m_MainCamera;

    // Testing
    private bool m_InShootCR = false;

    void Awake()
    {
        CurrentState = EPlayerState.Playing;
    }

    void Start()
    {
        m_MainCamera = Camera.main;
    }

    private void Update()
    {
        if (Input.GetKey(KeyCode.Mouse0) && !m_InShootCR)
        {
            // The clip plays once per press, not once per bullet.
            GetComponent<AudioSource>().PlayOneShot(GetComponent<AudioSource>().clip);
            StartCoroutine(ShootCR());
        }
    }

    private IEnumerator ShootCR()
    {
        m_InShootCR = true;

        while (Input.GetKey(KeyCode.Mouse0))
        {
            // Spawned one unit from the player along the camera's forward, using the camera
            // rotation that Bullet then thrusts along.
            Instantiate(Resources.Load("Prefabs/Bullet"), transform.position + m_MainCamera.transform.forward, Camera.main.transform.rotation);
            yield return new WaitForSeconds(0.4f);
        }

        m_InShootCR = false;
    }
}
