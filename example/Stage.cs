// Plays the engine's part: the scenes, the prefabs, and the player's input from standard input.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Reads one command per line from standard input until input ends, and prints what Do returns, or
/// the Status line when Do returns null.
/// </summary>
public static class Stage
{
    /// <summary>
    /// Registers the builders before loading the start scene. It then plays standard input line by
    /// line until it ends, printing Do's complaint or, when Do returns null, the Status line.
    /// </summary>
    public static void Main()
    {
        Register();
        // Must follow Register: LoadScene looks the name up in Engine.Scenes and throws on a
        // missing key.
        SceneManager.LoadScene(Constants.StartSceneString);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Do(line) ?? Status());
        }
    }

    /// <summary>
    /// Fills Engine.Scenes and Engine.Prefabs by indexer, so calling it again, as each test does,
    /// just replaces the entries.
    /// </summary>
    public static void Register()
    {
        Engine.Scenes[Constants.StartSceneString] = () =>
        {
            GameObject manager = new GameObject("GameManager");
            GameManager gameManager = manager.AddComponent<GameManager>();
            manager.AddComponent<MusicManager>();
            // A 20 second clip: isPlaying turns false 1000 frames of 0.02 s after Play.
            manager.AddComponent<AudioSource>().clip = new AudioClip { name = "Song", length = 20f };
            Button startButton = new GameObject("StartButton").AddComponent<Button>();
            // Set by reflection because the field is non-public; a wrong name makes GetField
            // return null and SetValue throw.
            typeof(GameManager).GetField("m_StartButton", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(gameManager, startButton);
        };
        Engine.Scenes[Constants.GameSceneString] = () =>
        {
            new GameObject("DancerSpawnParent");
            float[] xs = { 0f, 5f, -5f };
            for (int i = 0; i < xs.Length; i++)
            {
                GameObject dancer = new GameObject("Dancer " + (i + 1)) { tag = Constants.DancerString };
                dancer.transform.position = new Vector3(xs[i], 1f, 10f);
                dancer.AddComponent<Dancer>();
                dancer.AddComponent<Rigidbody>();
                dancer.AddComponent<SphereCollider>();
                Child(dancer, "Body").AddComponent<Animator>().AddBehaviour(new RandomAnimation());
                GameObject arm = Child(dancer, "Arm");
                arm.AddComponent<Rigidbody>();
                arm.AddComponent<CharacterJoint>();
            }
            new GameObject("Player PathSpline").transform.position = new Vector3(0f, 1f, 0f);
            GameObject ui = new GameObject(Constants.PlayerUIString);
            ui.AddComponent<Canvas>();
            Child(ui, "HypeMeter").AddComponent<Slider>();
            // Nested under EndScreen, so Find and Status see it only while EndScreen is active
            // too.
            Child(Child(ui, "EndScreen"), "Text_Score").AddComponent<Text>();
        };
        Engine.Prefabs["Prefabs/Player"] = () =>
        {
            GameObject player = new GameObject("Player") { tag = Constants.PlayerString };
            player.AddComponent<Player>();
            player.AddComponent<Rigidbody>();
            player.AddComponent<AudioSource>().clip = new AudioClip { name = "Shot", length = 0.5f };
            GameObject camera = Child(player, "Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<FirstPersonCamera>();
            return player;
        };
        Engine.Prefabs["Prefabs/Bullet"] = () =>
        {
            GameObject bullet = new GameObject("Bullet") { tag = Constants.BulletString };
            bullet.AddComponent<Rigidbody>();
            bullet.AddComponent<SphereCollider>().radius = 0.1f;
            Bullet script = bullet.AddComponent<Bullet>();
            // These public fields point into the bullet's own tree, so Instantiate remaps them to
            // the copy's particle systems, not the prefab's.
            script.PS1 = Child(bullet, "PS1").AddComponent<ParticleSystem>();
            script.PS2 = Child(bullet, "PS2").AddComponent<ParticleSystem>();
            return bullet;
        };
    }

    /// <summary>
    /// Copies the parent's position before parenting; afterwards each move of the parent shifts the
    /// child by the same offset.
    /// </summary>
    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.position = parent.transform.position;
        child.transform.SetParent(parent.transform);
        return child;
    }

    // Plays one line of input; returns a short line when it can't, else null.
    public static string Do(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 2 && words[0] == "click")
        {
            Button button = GameObject.Find(words[1])?.GetComponent<Button>();
            button?.onClick.Invoke();
            return button == null ? "no button named " + words[1] : null;
        }
        // Reads each word after the verb as an invariant-culture float, and anything else as NaN;
        // hold W 0.1 gives [NaN, 0.1].
        float[] numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).ToArray();
        // Key names come only from the words between the verb and the last word, which is the
        // duration; matching is case-sensitive.
        KeyCode[] keys = words.Skip(1).SkipLast(1).Where(w => Enum.IsDefined(typeof(KeyCode), w)).Select(Enum.Parse<KeyCode>).ToArray();
        string verb = words.FirstOrDefault();
        // How many words the verb needs: 1 for wait, 3 for mouse (x, y, seconds), and the key
        // count plus one for hold. Anything else, an empty line included, gets -1, which no length
        // equals.
        int count = verb == "wait" ? 1 : verb == "mouse" ? 3 : verb == "hold" && keys.Length > 0 ? keys.Length + 1 : -1;
        // Needs the right count, a finite number in every non-key word and a non-negative
        // duration; mouse 10 100 1 has 3 words, 0 keys and 3 finite numbers. numbers[^1] is
        // reached only after the count matched, so never on an empty array.
        if (numbers.Length != count || numbers.Count(float.IsFinite) != count - keys.Length || numbers[^1] < 0f)
        {
            return "can't read: " + line;
        }
        if (verb == "mouse")
        {
            Input.Axes["Mouse X"] = numbers[0];
            Input.Axes["Mouse Y"] = numbers[1];
        }
        // Keys and axes hold for every frame of the run and are then cleared, so they don't carry
        // into the next line.
        Input.Held.UnionWith(keys);
        // Runs round(seconds / 0.02) frames: 0.1 gives 5, and 0.01 or less gives none.
        Engine.Run(numbers[^1]);
        Input.Held.Clear();
        Input.Axes.Clear();
        return null;
    }

    /// <summary>
    /// Always reports the game state. Hype, player pose, bullet count and dancers' health are added
    /// only while a Player-tagged object is active, and the score only while Text_Score is active.
    /// </summary>
    public static string Status()
    {
        GameObject player = GameObject.FindGameObjectWithTag(Constants.PlayerString);
        GameObject score = GameObject.Find("Text_Score");
        return "state " + GameManager.Instance.GameState
            + (player == null ? "" : $", hype {GameObject.Find("HypeMeter").GetComponent<Slider>().value:0.00}, player at {player.transform.position}"
                + $" facing {player.transform.eulerAngles}, bullets {GameObject.FindGameObjectsWithTag(Constants.BulletString).Length}, dancers' health "
                + string.Join(" ", GameObject.FindGameObjectsWithTag(Constants.DancerString).Select(d => d.GetComponent<Dancer>().Health)))
            + (score == null ? "" : ", score " + score.GetComponent<Text>().text);
    }
}
