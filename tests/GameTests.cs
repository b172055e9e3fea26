/*
 * Exercises the game by feeding Stage.Do the same lines the console accepts and reading results
 * back through scene lookups. The constructor runs before each test, since xUnit builds a new
 * instance per test. It resets the engine's objects, timers, contacts, input and frame count, sets
 * GameManager.Instance to null by reflection, re-registers scenes and prefabs and loads the start
 * scene, so no test sees another's objects. Parallel runs are disabled because all of that state
 * is static. Play fails a test on any rejected line, and Near compares vectors to within 0.001.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    public GameTests()
    {
        Engine.Reset();
        typeof(GameManager).GetProperty("Instance").SetValue(null, null);
        Stage.Register();
        SceneManager.LoadScene(Constants.StartSceneString);
    }

    private static GameManager Manager => GameManager.Instance;
    private static float Hype => GameObject.Find("HypeMeter").GetComponent<Slider>().value;
    private static GameObject[] Bullets => GameObject.FindGameObjectsWithTag(Constants.BulletString);
    private static Dancer Dancer(int number) => GameObject.Find("Dancer " + number).GetComponent<Dancer>();

    /// <summary>
    /// A rejected line returns a message instead of null, which fails the test.
    /// </summary>
    private static void Play(params string[] lines) => Assert.All(lines, line => Assert.Null(Stage.Do(line)));
    private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.001f, expected + " != " + actual);

    [Fact]
    public void StartButtonLoadsTheGameScene()
    {
        GameManager manager = Manager;
        // wait 0.02 is exactly one frame, in which behaviours added since the last frame get
        // Start.
        Play("click StartButton", "wait 0.02");
        Assert.Same(manager, GameObject.Find("GameManager").GetComponent<GameManager>());
        Assert.Equal(EGameState.Playing, manager.GameState);
        Transform pathSpline = GameObject.Find("Player PathSpline").transform;
        Assert.Same(pathSpline, manager.Player.transform.parent);
        Near(pathSpline.position, manager.Player.transform.position);
        Assert.All(GameObject.FindGameObjectsWithTag(Constants.DancerString), d => Assert.Equal("DancerSpawnParent", d.transform.parent.name));
        Assert.Null(GameObject.Find("EndScreen"));
        Assert.True(manager.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void MouseTurnsCameraAndBodyWhilePlaying()
    {
        Play("click StartButton", "mouse 10 100 1");
        Transform camera = Camera.main.transform;
        // Fifty frames of Mouse X 10 and Mouse Y 100 are expected to end at pitch -45 and yaw 350,
        // with the camera's parent matching.
        Near(new Vector3(-45f, 350f, 0f), camera.eulerAngles);
        Near(camera.eulerAngles, camera.parent.eulerAngles);
        Play("mouse 0 -200 1");
        Assert.Equal(45f, camera.eulerAngles.x, 0.001f);
        // With the state forced to Win, the next mouse line must leave the yaw at 350.
        Manager.GameState = EGameState.Win;
        Play("mouse 10 0 1");
        Assert.Equal(350f, camera.eulerAngles.y, 0.001f);
    }

    [Fact]
    public void KeysMoveAlongTheCameraAndLettingGoStops()
    {
        // mouse 5 0 0.5 turns for 25 frames, then W is held for 5 frames; the velocity must equal
        // the camera's unit forward.
        Play("click StartButton", "mouse 5 0 0.5", "hold W 0.1");
        Rigidbody body = Manager.Player.GetComponent<Rigidbody>();
        Near(Camera.main.transform.forward, body.velocity);
        Play("wait 0.02");
        Near(Vector3.zero, body.velocity);
    }

    [Fact]
    public void HoldingMouse0FiresEvery04SecondsWithOneSound()
    {
        var output = new StringWriter();
        // Debug.Log writes to Console, so every Play or PlayOneShot line lands in this writer;
        // three shots must print just one line naming Shot.
        Console.SetOut(output);
        Play("click StartButton", "mouse 5 0 0.5", "hold Mouse0 1", "wait 1");
        Transform camera = Camera.main.transform;
        // Mouse0 held for 50 frames, then a second of waiting, must leave three bullets on the
        // camera's forward line from the player, sharing its angles.
        Assert.Equal(3, Bullets.Length);
        Assert.All(Bullets, b => Near(camera.forward, (b.transform.position - Manager.Player.transform.position).normalized));
        Assert.All(Bullets, b => Near(camera.eulerAngles, b.transform.eulerAngles));
        Assert.Single(output.ToString().Split('\n'), l => l.Contains("Shot"));
    }

    [Fact]
    public void HitsRaiseHypeSetDancingThenCollapseAndPassThrough()
    {
        // One frame of Mouse0 from the start pose aims at Dancer 1 at (0, 1, 10), and 1.5 s lets
        // the bullet reach it and stop.
        Play("click StartButton", "hold Mouse0 0.02", "wait 1.5");
        Dancer dancer = Dancer(1);
        Animator animator = dancer.GetComponentInChildren<Animator>();
        GameObject bullet = Bullets.Single();
        Assert.InRange(Hype, 0.18f, 0.2f);
        // Dancer 1 starts at health 2, as the wall test checks, so one hit leaves 1.
        Assert.Equal(1, dancer.Health);
        Assert.InRange(animator.GetInteger("RandomDance"), 0, 9);
        Assert.True(animator.enabled);
        Near(Vector3.zero, bullet.GetComponent<Rigidbody>().velocity);
        Play("hold Mouse0 0.02", "wait 1.5");
        Rigidbody root = dancer.GetComponent<Rigidbody>();
        Assert.Equal(0, dancer.Health);
        Assert.False(animator.enabled);
        Assert.False(dancer.transform.Find("Arm").GetComponent<Rigidbody>().isKinematic);
        Assert.True(root.isKinematic && !root.detectCollisions);
        // The first bullet, stopped at the dancer, must still exist about 5.5 s after firing and
        // be gone after about 6.5 s.
        Play("wait 2.5");
        Assert.Contains(bullet, Bullets);
        Play("wait 1");
        Assert.DoesNotContain(bullet, Bullets);
        float hype = Hype;
        // A third shot at the collapsed dancer leaves health at 0 while hype keeps falling.
        Play("hold Mouse0 0.02", "wait 1.5");
        Assert.Equal(0, dancer.Health);
        Assert.True(Hype < hype);
    }

    [Fact]
    public void DancersGetRandomAnimationsAndKeysSwitchThem()
    {
        Play("click StartButton", "wait 0.02");
        Animator[] animators = Enumerable.Range(1, 3).Select(i => Dancer(i).GetComponentInChildren<Animator>()).ToArray();
        Assert.All(animators, a => Assert.InRange(a.GetInteger("RandomIdle"), 0, 3));
        Assert.All(animators, a => Assert.InRange(a.GetInteger("RandomAnimation"), 0, 2));
        Play("hold Alpha1 0.1");
        Assert.All(animators, a => Assert.True(a.GetBool("UseRandomAnimation")));
        Play("hold Alpha2 0.1");
        Assert.All(animators, a => Assert.False(a.GetBool("UseRandomAnimation")));
    }

    [Fact]
    public void HypeDrainsUntilTheSongEndsThenTheScoreShows()
    {
        Play("click StartButton", "hold Mouse0 0.02", "wait 1.5");
        float hype = Hype;
        Play("wait 1");
        Assert.Equal(hype - 0.05f, Hype, 0.0001f);
        // About 19 s after the click the state is still Playing; 1.5 s more passes the 20 s song,
        // and the state turns Win.
        Play("wait 16", "hold Mouse0 0.02", "wait 0.5");
        Assert.Equal(EGameState.Playing, Manager.GameState);
        Play("wait 1.5");
        Assert.Equal(EGameState.Win, Manager.GameState);
        Assert.InRange(Hype, 0.1f, 0.2f);
        Assert.Equal("0", GameObject.Find("Text_Score").GetComponent<Text>().text);
    }

    [Fact]
    public void BulletsThatMissGoAndOnOtherObjectsStop()
    {
        // A bullet turned off course must last past 9.9 s and be gone by 10.1 s.
        Play("click StartButton", "mouse 5 0 0.5", "hold Mouse0 0.02", "wait 9.9");
        Assert.Single(Bullets);
        Play("wait 0.2");
        Assert.Empty(Bullets);

        GameObject wall = new GameObject("Wall");
        // A wall without a Rigidbody stands between the player and Dancer 1. Turning back by the
        // same amount aims the shot at it, and the bullet must stop there with no hype gained.
        wall.transform.position = new Vector3(0f, 1f, 5f);
        wall.AddComponent<SphereCollider>();
        Play("mouse -5 0 0.5", "hold Mouse0 0.02", "wait 1.5");
        Near(Vector3.zero, Bullets.Single().GetComponent<Rigidbody>().velocity);
        Assert.Equal(0f, Hype);
        Assert.Equal(2, Dancer(1).Health);
    }

    [Fact]
    public void ASecondGameManagerDestroysItself()
    {
        GameManager manager = Manager;
        // Copy sends Awake to the duplicate at once; the original must stay the Instance, and only
        // one player may spawn.
        Object.Instantiate(manager.gameObject);
        Play("wait 0.02", "click StartButton");
        Assert.Same(manager, Manager);
        Assert.Single(GameObject.FindGameObjectsWithTag(Constants.PlayerString));
    }

    [Fact]
    public void MusicManagerStopsTheSongOutsidePlayingAndWaits5Seconds()
    {
        AudioSource song = Manager.GetComponent<AudioSource>();
        // One frame after a manual Play the song must be stopped. After the click, Stop resets it;
        // the state is still Playing 4.9 s later and Win by 5.1 s.
        song.Play();
        Play("wait 0.02");
        Assert.False(song.isPlaying);
        Play("click StartButton");
        song.Stop();
        Play("wait 4.9");
        Assert.Equal(EGameState.Playing, Manager.GameState);
        Play("wait 0.2");
        Assert.Equal(EGameState.Win, Manager.GameState);
    }
}
