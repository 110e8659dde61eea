/*
 * Effect with no visuals: AnimStart starts a coroutine that waits duration seconds and then calls
 * onFinish, so the object must be active for the callback to fire.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>攻击/受击特效：播 duration 秒后回调（没有美术，只有时长）。</summary>
internal class Anim_Effect : MonoBehaviour, I_Anim
{
    public float duration = 0.2f;

    public void AnimStart(Action onFinish)
    {
        StartCoroutine(Play(onFinish));
    }

    IEnumerator Play(Action onFinish)
    {
        yield return new WaitForSeconds(duration);
        onFinish();
    }
}
