/*
 * Event channel held as an asset: GameEventListener components add themselves while enabled and
 * remove themselves when disabled, and Raise passes an optional sender and payload to every
 * registered listener's response.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "GameEvent")]
public class GameEvent : ScriptableObject
{
    /// <summary>
    /// Public and serialized on the asset, so it can also be seen or edited in the Inspector.
    /// </summary>
    public List<GameEventListener> listeners = new List<GameEventListener>();

    public void Raise()
    {
        Raise(null, null);
    }

    public void Raise(object data)
    {
        Raise(null, data);
    }

    public void Raise(Component sender)
    {
        Raise(sender, null);
    }
    public void Raise(Component sender, object data)
    {
        // Walks backwards so a listener that unregisters itself during the call does not make the
        // loop skip another one.
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            listeners[i].OnEventRaised(sender, data);
        }
    }

    /// <summary>
    /// The Contains check keeps each listener in the list at most once, so it is called once per
    /// Raise.
    /// </summary>
    public void RegisterListener(GameEventListener listener)
    {
        if (!listeners.Contains(listener))
        {
            listeners.Add(listener);
        }
    }

    public void UnregisterListener(GameEventListener listener)
    {
        if (listeners.Contains(listener))
        {
            listeners.Remove(listener);
        }
    }
}

[System.Serializable] public class CustomGameEvent : UnityEvent<Component, object> { }

public class GameEventListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEvent gameEvent;

    [Tooltip("Response to invoke when Event with GameData is raised.")]
    public CustomGameEvent response;

    /// <summary>
    /// gameEvent has to be assigned before the component is enabled, because registration happens
    /// here.
    /// </summary>
    private void OnEnable()
    {
        gameEvent.RegisterListener(this);
    }

    private void OnDisable()
    {
        gameEvent.UnregisterListener(this);
    }

    public void OnEventRaised(Component sender, object data)
    {
        response.Invoke(sender, data);
    }
}
