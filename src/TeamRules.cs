/*
 * Holds a single mutable static flag that any code may change at run time.
 */
using UnityEngine;

public static class TeamRules
{
    public static bool CanUseLure = true;// 更改这个值就可以控制引诱技能的开关
}
