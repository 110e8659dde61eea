/// <summary>道具/技能/武器配置对象上的动作脚本（广播时只取类名）。</summary>
internal interface I_Action
{
}
