/*
 * Drives a fired projectile: each physics step pushes it along its forward axis until it hits
 * something. On a hit it stops, reports dancer hits to GameManager and Dancer, and fades its two
 * particle systems before removal. OnCollisionEnter sets m_Hit, which ends FixedUpdate's thrust,
 * and m_Fading, which starts Update's fade.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bullet : MonoBehaviour 
{
    private Rigidbody m_RigidBody;
    private ParticleSystem[] m_ParticleSystems;

    public float Force = 600;
    private bool m_Hit = false;
    private bool m_Fading = false;

    public ParticleSystem PS1;
    public ParticleSystem PS2;
    List<ParticleSystem> m_PSList = new List<ParticleSystem>();

    void Awake() 
    {
        m_RigidBody = GetComponent<Rigidbody>();
    }

    void Start() 
    {
        m_PSList.Add(PS1);
        m_PSList.Add(PS2);

        // Lifetime cap for bullets that never collide; a hit schedules an earlier removal.
        Destroy(gameObject, 10f);
    }

    private void Update()
    {
        if (m_Fading)
        {
            FadeParticleSystems();
        }
    }

    void FixedUpdate() 
    {
        if (!m_Hit)
        {
            Shoot();
        }
    }

    private void Shoot() 
    {
        // Thrust stops above 50 units per second. With ForceMode.Acceleration the velocity added
        // per step is Force times fixedDeltaTime squared, e.g. 600 × 0.02 × 0.02 = 0.24.
        if (m_RigidBody.velocity.magnitude > 50f) return;
        m_RigidBody.AddForce(transform.forward * (Force * Time.fixedDeltaTime), ForceMode.Acceleration);
    }

    private void FadeParticleSystems()
    {
        for (int iPS = 0; iPS < m_PSList.Count; iPS++)
        {
            Color mainPSColor = m_PSList[iPS].startColor;
            Debug.Log("Initial Color: " + mainPSColor.a);
            // Alpha shrinks by a fraction 10 × deltaTime of itself each frame, e.g. 1.0 becomes
            // 0.84 at a deltaTime of 0.016.
            mainPSColor.a -= mainPSColor.a * 10f * Time.deltaTime;
            Debug.Log("Color: " + mainPSColor.a);
            m_PSList[iPS].startColor = mainPSColor;

            if (mainPSColor.a <= 0)
            {
                m_Fading = false;
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        Debug.Log(collision.collider.name);

        // If we hit a level object. 
        if (!collision.transform.CompareTag(Constants.BulletString))
        {
            // Collisions with other bullets return early, so the bullet keeps flying and keeps its
            // collider.
            m_Hit = true; 
        }
        else
        {
            return;
        }

        if (collision.transform.CompareTag(Constants.DancerString)) 
        {
            GameManager.Instance.AddHype();
            collision.transform.GetComponent<Dancer>().TakeDamage(collision.contacts[0].normal);
        }


        // Disabling the collider prevents repeat hits while the bullet lingers during its fade.
        GetComponent<SphereCollider>().enabled = false; 
        
        m_RigidBody.velocity = Vector3.zero;
        m_Fading = true;
        Destroy(gameObject, 5f);
    }
}
