using System;
using System.Globalization;

internal static class StringUtil
{
    internal static string GetNameById(string id)
    {
        throw new NotImplementedException();
    }

    internal static string GetTankName(string tankId)
    {
        throw new NotImplementedException();
    }

    internal static string GetDipanIdByTankId(string tankId)
    {
        throw new NotImplementedException();
    }

    /// <summary>同 id 第 index 个敌人的后缀：0 = A，1 = B ……</summary>
    internal static string GetSortName(int index)
    {
        return ((char)('A' + index)).ToString();
    }

    internal static string GetColorTextGreenNamePage(string s)
    {
        return "<color=" + ConstantSet.TEXT_COLOR_GREEN_NAMEPAGE + ">" + s + "</color>";
    }

    internal static string FormatInt(int n)
    {
        return n.ToString(CultureInfo.InvariantCulture);
    }
}
