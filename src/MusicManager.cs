/*
 * Ends the round when the music stops. Starting five seconds after Start, it sets the game state
 * to Win once its AudioSource is not playing, and it stops the audio in every other game state.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    private AudioSource m_AudioSource;

    private bool m_CanCheckSongEnd = false;

    // Start is called before the first frame update
    void Start()
    {
        m_AudioSource = GetComponent<AudioSource>();

        // The delay keeps isPlaying from reading false before playback has begun, which would end
        // the round at once.
        Invoke("CheckSongEnd", 5);
    }

    void CheckSongEnd()
    {
        m_CanCheckSongEnd = true;
        Debug.Log("hereee");
    }

    // Update is called once per frame
    void Update()
    {
        switch (GameManager.Instance.GameState)
        {
            case EGameState.Loading:
                m_AudioSource.Stop();
                break;
            case EGameState.Playing:
                if (m_CanCheckSongEnd)
                {
                    if (!m_AudioSource.isPlaying)
                    {
                        GameManager.Instance.GameState = EGameState.Win;
                    }
                }
               
                break;
            case EGameState.Win:
                m_AudioSource.Stop();
                break;
            case EGameState.Lose:
                m_AudioSource.Stop();
                break;
            case EGameState.None:
                m_AudioSource.Stop();
                break;
        }
    }
}
