using System;

/// <summary>运行时搭建的敌群布局。</summary>
internal static class RuntimeEnemyGroup
{
    /// <summary>count 只敌人时左列的局部 x。</summary>
    internal static float LeftColumnLocalX(int count)
    {
        throw new NotImplementedException();
    }
}
