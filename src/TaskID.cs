/// <summary>
/// Task identifier strings, each equal to its field name, including several non-ASCII identifiers;
/// because they are static readonly rather than const, they are read at run time and cannot be
/// switch case labels.
/// </summary>
public class TaskID {

	internal static readonly string test1 = "test1";

	internal static readonly string test2 = "test2";


	internal static readonly string MQ001 = "MQ001";


	internal static readonly string SQ001 = "SQ001";


	internal static readonly string MQ002 = "MQ002";


	internal static readonly string MQ003 = "MQ003";


	internal static readonly string MQ004 = "MQ004";


	internal static readonly string 支线感冒的男朋友 = "支线感冒的男朋友";


	internal static readonly string 支线滑溜溜特饮 = "支线滑溜溜特饮";


	internal static readonly string 支线花蜜业务 = "支线花蜜业务";


	internal static readonly string 支线锄禾日当午 = "支线锄禾日当午";


	internal static readonly string 支线勤劳的标本 = "支线勤劳的标本";


	internal static readonly string 支线美味章鱼烧 = "支线美味章鱼烧";
}
