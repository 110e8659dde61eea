/*
 * One method per action script, called with the command being executed.
 */
using System;

/// <summary>道具/技能/武器配置对象上的动作脚本（广播时只取类名）。演完必须回调 onFinish。</summary>
internal interface I_Action
{
    void ActionStart(BattleCommand command, Action onFinish);
}
