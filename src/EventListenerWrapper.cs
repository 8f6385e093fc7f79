using System;

/// <summary>
/// Carries an event inside a model, so the code that made the model can tell the window that
/// shows it about later results. Invoke raises Listener with the value.
/// </summary>
public class EventListenerWrapper<T>
{
    public event Action<T> Listener;

    public void Invoke(T value)
    {
        if (Listener != null)
        {
            Listener(value);
        }
    }
}
