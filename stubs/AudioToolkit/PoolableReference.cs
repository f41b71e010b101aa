// Stand-in for ClockStone's PoolableReference<T>: holds a component reference that reads as null
// once its object is destroyed.
using UnityEngine;

public class PoolableReference<T> where T : Component
{
    private readonly T m_Component;

    public PoolableReference(T component)
    {
        m_Component = component;
    }

    public T Get()
    {
        Object obj = m_Component;
        return obj != null ? m_Component : null;
    }
}
