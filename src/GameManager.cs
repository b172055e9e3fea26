/*
 * Persistent singleton that runs the game loop. The start button loads the game scene, and the
 * sceneLoaded handler builds the level by reparenting dancers, spawning the player and finding the
 * UI, then switches to Playing. Update drains the hype meter or shows the end screen. Hits raise
 * hype through AddHype, and MusicManager sets Win when the song ends. The UI references used by
 * Update and AddHype exist only after SetupGameReferences.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public enum EGameState
{
    Loading,
    Playing,
    Win,
    Lose,
    None
}

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }
    public EGameState GameState = EGameState.None;

    public Player Player { get; private set; }

    private GameObject m_EndScreen;
    private Canvas m_PlayerUI;
    private Slider m_HypeMeter;
    [SerializeField]
    private Button m_StartButton;

    private float m_HypeMeterDeclineSpeed = 0.05f;
    private float m_AddHypeAmount = 0.2f;

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }

    void Awake()
    {
        // The first instance survives scene loads; later copies destroy themselves, and their
        // OnDisable removes the sceneLoaded handler they added.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this);

            if (m_StartButton != null)
            {
                m_StartButton.onClick.AddListener(OnStartGameClicked);
            }
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    // Update is called once per frame
    void Update()
    {
        switch (GameState)
        {
            case EGameState.Loading:
                break;
            case EGameState.Playing:

                // Falls by 0.05 per second, so one AddHype of 0.2 offsets four seconds of decline.
                m_HypeMeter.value -= m_HypeMeterDeclineSpeed * Time.deltaTime;
                break;
            case EGameState.Win:
                m_EndScreen.SetActive(true);

                // The cast truncates toward zero, e.g. 2.7 gives 2. This runs every frame while in
                // Win.
                int score = (int)m_HypeMeter.value;
                m_EndScreen.transform.Find("Text_Score").GetComponent<Text>().text = score.ToString();

                break;
            case EGameState.Lose:
                break;
            default:
                break;
        }
    }

    public void AddHype()
    {
        m_HypeMeter.value += m_AddHypeAmount;
    }

    private void OnStartGameClicked()
    {
        // Loading makes MusicManager stop its audio before the scene switches.
        GameState = EGameState.Loading;
        SceneManager.LoadScene(Constants.GameSceneString);
    }

    private void SetupGameReferences()
    {
        Player = GameObject.FindGameObjectWithTag(Constants.PlayerString).GetComponent<Player>();
        m_PlayerUI = GameObject.Find(Constants.PlayerUIString).GetComponent<Canvas>();
        m_HypeMeter = m_PlayerUI.transform.Find("HypeMeter").GetComponent<Slider>();
        m_EndScreen = GameObject.Find("EndScreen");
        m_EndScreen.SetActive(false);
    }

    private void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == Constants.GameSceneString)
        {
            Transform dancerSpawnParent = GameObject.Find("DancerSpawnParent").transform;
            GameObject[] multipleDancer = GameObject.FindGameObjectsWithTag(Constants.DancerString);
            for (int i = 0; i < multipleDancer.Length; i++)
            {
                // Using root moves the whole top-level hierarchy of each tagged object, so dancers
                // nested under other objects are gathered too.
                multipleDancer[i].transform.root.SetParent(dancerSpawnParent);
            }

            GameObject playerPathSpline = GameObject.Find("Player PathSpline");
            GameObject playerGO = (GameObject)Instantiate(Resources.Load("Prefabs/Player"));
            playerGO.transform.position = playerPathSpline.transform.position;
            playerGO.transform.SetParent(playerPathSpline.transform);

            // Runs after the player is spawned because it finds it by tag.
            SetupGameReferences();

            // Set last so Update never reads the hype meter before it is found.
            GameState = EGameState.Playing;

            GetComponent<AudioSource>().Play();
        }     
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
    }
}
