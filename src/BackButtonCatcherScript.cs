using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Invokes exitAction when the device back key (Escape) goes down.
/// </summary>
public class BackButtonCatcherScript : MonoBehaviour
{
    public UnityEvent exitAction;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            exitAction.Invoke();
        }
    }
}
