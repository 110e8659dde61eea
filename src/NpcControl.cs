/*
 * Shows the NPC's talk text in the aside panel; the second callback closes the panel.
 */
using UnityEngine;

internal class NpcControl : MonoBehaviour
{
    /// <summary>对话</summary>
    public string talk;

    internal void OnStartTalk()
    {
        AsidePanel.GetInstance().Open(talk, () => { }, () => AsidePanel.GetInstance().Close(), true);
    }
}
