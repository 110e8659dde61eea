using System;

/// <summary>攻击/受击特效：播完必须回调 onFinish（PlayAtkAnim/PlayDefAnim 只从回调继续）。</summary>
internal interface I_Anim
{
    void AnimStart(Action onFinish);
}
