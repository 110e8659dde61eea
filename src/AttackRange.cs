/// <summary>指令的作用范围：单体 / 全体 / 自身（自身类天生无目标）。</summary>
internal enum AttackRange
{
    Single,
    All,
    Self,
}
