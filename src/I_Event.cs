using System;

/// <summary>地图事件（脚下 / 面前 / 踩上自动触发）；结束时回调 onFinish。</summary>
internal interface I_Event
{
    void ExcuteEvent(Action onFinish);
}
