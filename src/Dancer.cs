/*
 * Animated dancer that reacts to bullet hits. It starts on a random idle, switches to a random
 * dance on the first hit, and collapses into a ragdoll on the second by handing its child
 * rigidbodies to physics.
 */
using UnityEngine;

public class Dancer : MonoBehaviour 
{
    public GameObject BaseMaleMeshGO;

    private Animator m_Animator;
    private Rigidbody m_RigidBody;

    public float AnimationSpeed = 1f;
    public int Health = 2;

    void Start() 
    {
        m_Animator = GetComponentInChildren<Animator>();
        m_RigidBody = GetComponent<Rigidbody>();

        // Integer Random.Range excludes its maximum, so the idle index is 0 to 3 and the dance
        // index below is 0 to 9.
        int randomIdle = Random.Range(0, 4);
        m_Animator.SetInteger("RandomIdle", randomIdle);

        // Child bodies stay kinematic so the animator, not physics, moves the bones until death.
        Rigidbody[] rbs = GetComponentsInChildren<Rigidbody>();
        for (int i = 0; i < rbs.Length; i++)
        {
            rbs[i].isKinematic = true;
        }

        CharacterJoint[] joints = GetComponentsInChildren<CharacterJoint>();
        for (int i = 0; i < joints.Length; i++)
        {
            joints[i].enableProjection = true;
        }
    }

    private void Update()
    {
        // Keys 1 and 2 switch every dancer between random and fixed animation, since each instance
        // reads the same input.
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            m_Animator.SetBool("UseRandomAnimation", true);
        }

        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            m_Animator.SetBool("UseRandomAnimation", false);
        }
    }

    public void TakeDamage(Vector3 aDamageDirection)
    {
        Health--;  
        if (Health == 1)
        {
            int RandomDance = Random.Range(0, 10);
            m_Animator.SetInteger("RandomDance", RandomDance);
        }
        
        if (Health <= 0)
        {
            m_Animator.enabled = false;
            // This array includes the root body too, so the root is set back to kinematic after
            // the loop and only the limbs fall.
            Rigidbody[] rbs = GetComponentsInChildren<Rigidbody>();
            for (int i = 0; i < rbs.Length; i++)
            {
                rbs[i].isKinematic = false;
            }
            m_RigidBody.isKinematic = true;
            m_RigidBody.detectCollisions = false;
        }
    }
}
