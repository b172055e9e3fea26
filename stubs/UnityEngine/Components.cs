// A stand-in for the Unity engine: values, helpers and components.
namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 zero => new Vector3();
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    /// <summary>
    /// A zero vector gives NaN components here, unlike Unity, which returns zero.
    /// </summary>
    public Vector3 normalized => this * (1f / magnitude);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1f;
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

    public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
}

public struct Quaternion
{
    public Vector3 eulerAngles;
}

public struct Color
{
    public float a;
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}

public static class Random
{
    public static int Range(int minInclusive, int maxExclusive) => System.Random.Shared.Next(minInclusive, maxExclusive);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

public static class Cursor
{
    public static CursorLockMode lockState;
    public static bool visible;
}

public enum CursorLockMode { None }

public enum KeyCode { W, A, S, D, Mouse0, Alpha1, Alpha2 }

public enum ForceMode { Acceleration, VelocityChange }

public class Rigidbody : Component
{
    public Vector3 velocity;
    public bool isKinematic;
    public bool detectCollisions = true;

    public void AddForce(Vector3 force, ForceMode mode) => velocity += mode == ForceMode.Acceleration ? force * Time.fixedDeltaTime : force;
}

public class Collider : Behaviour
{
}

public class SphereCollider : Collider
{
    public float radius = 0.5f;
}

public struct ContactPoint
{
    public Vector3 normal;
}

public class Collision
{
    public Collider collider;
    public Transform transform;
    public ContactPoint[] contacts;
}

public class CharacterJoint : Component
{
    public bool enableProjection;
}

public class ParticleSystem : Component
{
    public Color startColor = new Color { a = 1f };
}

public class Camera : Behaviour
{
    public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
}

public class Canvas : Behaviour
{
}

public class AudioClip : Object
{
    public float length;
}

// Plays no sound: Play and PlayOneShot print a line naming the clip.
public class AudioSource : Behaviour
{
    public AudioClip clip;
    private int m_PlayedAt = -1;

    /// <summary>
    /// Judged from frames since Play times deltaTime against clip.length, not from real playback as
    /// in Unity.
    /// </summary>
    public bool isPlaying => m_PlayedAt >= 0 && (Engine.s_Frame - m_PlayedAt) * Time.deltaTime < clip.length;

    public void Play()
    {
        m_PlayedAt = Engine.s_Frame;
        Debug.Log("Play " + clip.name);
    }

    public void Stop() => m_PlayedAt = -1;
    public void PlayOneShot(AudioClip clip) => Debug.Log("PlayOneShot " + clip.name);
}

public struct AnimatorStateInfo
{
}

public abstract class StateMachineBehaviour : Object
{
    public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }

    public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
    }
}

public class Animator : Behaviour
{
    private readonly Dictionary<string, object> m_Parameters = new();
    private readonly List<StateMachineBehaviour> m_Behaviours = new();
    private bool m_Entered;

    public void SetInteger(string name, int value) => m_Parameters[name] = value;
    public void SetBool(string name, bool value) => m_Parameters[name] = value;
    /// <summary>
    /// An unset parameter throws KeyNotFoundException here; Unity returns 0.
    /// </summary>
    public int GetInteger(string name) => (int)m_Parameters[name];
    public bool GetBool(string name) => (bool)m_Parameters[name];
    public void AddBehaviour(StateMachineBehaviour behaviour) => m_Behaviours.Add(behaviour);

    // Enters the state machine in the animator's first frame enabled.
    internal void Enter()
    {
        if (m_Entered)
        {
            return;
        }
        m_Entered = true;
        foreach (StateMachineBehaviour behaviour in m_Behaviours)
        {
            behaviour.OnStateMachineEnter(this, 0);
            behaviour.OnStateEnter(this, new AnimatorStateInfo(), 0);
        }
    }
}
