/*
 * Mouse look and WASD movement for the player. Update turns the camera and copies its rotation
 * onto the parent, and FixedUpdate moves the parent's Rigidbody along the camera's axes. Both
 * branch on Player.CurrentState. Start needs GameManager to have set its Player reference and
 * needs a Rigidbody on the parent.
 */
using UnityEngine;

public class FirstPersonCamera : MonoBehaviour
{
    private Player m_Player;
    private Rigidbody m_RigidBody;

    public float RotationSensitivity = 35f;
    public float minAngle = -45.0f;
    ///<summary>Maximum X axis angle.</summary>
    public float maxAngle = 45.0f;

    float m_Yaw = 0;
    float m_Pitch = 0;

    // Use this for initialization
    void Start()
    {
        m_Player = GameManager.Instance.Player;
        m_RigidBody = transform.parent.GetComponent<Rigidbody>();
    }

    private void Update()
    {
        if (GameManager.Instance.GameState != EGameState.Playing) return;

        switch (m_Player.CurrentState)
        {
            case EPlayerState.Menu:
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                break;
            case EPlayerState.Playing:

                // At sensitivity 35 and a deltaTime of 0.016, a Mouse Y of 1 adds 0.56 degrees.
                m_Pitch += Input.GetAxis("Mouse Y") * RotationSensitivity * Time.deltaTime;
                m_Yaw += Input.GetAxis("Mouse X") * RotationSensitivity * Time.deltaTime;
                m_Pitch = Mathf.Clamp(m_Pitch, minAngle, maxAngle);

                // Pitch is negated because a positive X Euler angle tilts the view down.
                transform.eulerAngles = new Vector3(-m_Pitch, m_Yaw, 0);
                transform.parent.eulerAngles = transform.eulerAngles;
                break;
        }
    }

    private void FixedUpdate()
    {
        // Unlike Update, movement does not check GameManager's state.
        switch (m_Player.CurrentState)
        {
            case EPlayerState.Menu:
                break;
            case EPlayerState.Playing:

                bool moving = false;

                if (Input.GetKey(KeyCode.W))
                {
                    moving = true;
                    // VelocityChange adds 10 × fixedDeltaTime per step, e.g. 0.2 at 0.02, so speed
                    // builds while a key is held and opposite keys cancel out. Forward includes
                    // pitch, so looking up or down tilts the push.
                    m_RigidBody.AddForce(transform.forward * 10f * Time.fixedDeltaTime, ForceMode.VelocityChange);
                }

                if (Input.GetKey(KeyCode.S))
                {
                    moving = true;
                    m_RigidBody.AddForce(transform.forward * (-10f) * Time.fixedDeltaTime, ForceMode.VelocityChange);
                }

                if (Input.GetKey(KeyCode.A))
                {
                    moving = true;
                    m_RigidBody.AddForce(transform.right * (-10f) * Time.fixedDeltaTime, ForceMode.VelocityChange);
                }

                if (Input.GetKey(KeyCode.D))
                {
                    moving = true;
                    m_RigidBody.AddForce(transform.right * 10 * Time.fixedDeltaTime, ForceMode.VelocityChange);
                }

                // Stop body from moving when not input to move
                if (!moving)
                {
                    // This clears vertical speed as well as horizontal.
                    m_RigidBody.velocity = Vector3.zero;
                }

                break;
        }
    }
}
