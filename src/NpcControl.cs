using System;
using UnityEngine;

internal class NpcControl : MonoBehaviour
{
    internal void OnStartTalk()
    {
        throw new NotImplementedException();
    }
}
