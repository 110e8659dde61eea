using System;
using UnityEngine;

internal class MenuPanel : MonoBehaviour
{
    static MenuPanel instance;
    public static MenuPanel GetInstance() { return instance; }

    void Awake()
    {
        instance = this;
    }

    internal void Open(Vector2Int index)
    {
        throw new NotImplementedException();
    }

    internal void OnDirectlyToUI(Vector2Int index)
    {
        throw new NotImplementedException();
    }
}
