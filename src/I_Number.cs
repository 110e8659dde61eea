/// <summary>技能描述里 {0}..{n-1} 的数值。</summary>
internal interface I_Number
{
    int[] GetNumber(int skillLevel);
}
