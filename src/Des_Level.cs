/*
 * Works like Des_General but picks one template per level: skill level 1 uses text[0], so
 * skillLevel must be between 1 and text.Length.
 */
using UnityEngine;

public class Des_Level : MonoBehaviour, I_Description
{

    [TextArea(3, 4)]
    public string[] text;//完整的标准描述，占位符表示数值，必须靠后的占位符和前面的连续，如果不需要可以弄成没有数值的提示语

    public string GetDescription(int skillLevel)
    {
        int[] numArr = gameObject.GetComponent<I_Number>().GetNumber(skillLevel);

        string[] intStrArr = new string[numArr.Length];

        for (int i = 0; i < numArr.Length; i++)
        {
            intStrArr[i] = StringUtil.GetColorTextGreenNamePage(StringUtil.FormatInt(numArr[i]));
        }
        return string.Format(text[skillLevel - 1] , intStrArr).Replace("<br>", "\n");
    }


}
