/*
 * Play/pause button whose image shows the pause sprite while playing and the play sprite
 * otherwise. A press flips isPlaying and fires onPlay or onPause. When monitoringAudioSource is
 * set, Update overwrites isPlaying every frame with that source's playing state, so the icon
 * follows the audio rather than the press.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class PlayPauseButtonScript : MonoBehaviour, IPointerDownHandler
{
    public Sprite spritePlay;
    public Sprite spritePause;
    public bool isPlaying;
    public UnityEvent onPlay;
    public UnityEvent onPause;

    public AudioSource monitoringAudioSource;

    private Image img;

    void Start()
    {
        img = gameObject.GetComponentInChildren<Image>();
        img.sprite = spritePlay;
    }

    void Update()
    {
        if ( monitoringAudioSource != null )
        {
            isPlaying = monitoringAudioSource.isPlaying;
        }

        if ( isPlaying )
            img.sprite = spritePause;
        else
            img.sprite = spritePlay;
    }

    public void OnPointerDown( PointerEventData eventData )
    {
        isPlaying = !isPlaying;
        if ( isPlaying )
        {
            onPlay.Invoke();
        }
        else
        {
            onPause.Invoke();
        }
    }

    /// <summary>
    /// Sets the flag without firing either event, and a monitored source can override it on the
    /// next frame.
    /// </summary>
    public void SetPlayState( bool isPlaying )
    {
        this.isPlaying = isPlaying;
    }
}
