using UnityEngine;

/// <summary>传送点（交给 GameManager.OnTP）</summary>
internal class TpsiteControl : MonoBehaviour
{
}
