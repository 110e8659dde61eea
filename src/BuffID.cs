/*
 * Holds buff identifier strings, each spelled exactly as its field name, so a field's name and the
 * key it carries always match. The members are internal, so only this assembly can read them.
 */
using UnityEngine;

public class BuffID {

	/// <summary>
	/// Unlike the fields below, this is const: its value is compiled into every caller, and it can
	/// serve as a switch case label or an attribute argument.
	/// </summary>
	internal const string affix_xuli = "affix_xuli";

	/// <summary>
	/// This is also const, so changing its value requires recompiling the code that reads it, not
	/// only this class.
	/// </summary>
	internal const string affix_tanxu = "affix_tanxu";

	/// <summary>
	/// From here on the fields are static readonly. They are read at run time, so they cannot be
	/// case labels, and callers compare them with ordinary string equality, which is ordinal and
	/// case-sensitive.
	/// </summary>
	internal static readonly string affix_poying = "affix_poying";

	internal static readonly string ranshao = "ranshao";

	internal static readonly string bingdong = "bingdong";

	internal static readonly string fangyu = "fangyu";
	
	internal static readonly string yanhu = "yanhu";

	/// <summary>
	/// No two fields share a value, since each value equals its unique field name.
	/// </summary>
	internal static readonly string beituxi = "beituxi";
	internal static readonly string zhongtiedan = "zhongtiedan";
	/// <summary>
	/// usingTiedan and zhongGangdan keep camelCase in their values, unlike most entries, so any
	/// comparison must use exactly the same spelling.
	/// </summary>
	internal static readonly string usingTiedan = "usingTiedan";
	internal static readonly string zhongGangdan = "zhongGangdan";
	internal static readonly string jupaoCD = "jupaoCD";
	internal static readonly string shengcunbenneng = "shengcunbenneng";
	internal static readonly string juji = "juji";
	internal static readonly string tiedanFlag = "tiedanFlag";
	internal static readonly string gupaoAmmo = "gupaoAmmo";
	internal static readonly string damageResist = "damageResist";
	internal static readonly string hpMaxUp = "hpMaxUp";
	internal static readonly string atkUp = "atkUp";
	internal static readonly string atkUp2 = "atkUp2";
	internal static readonly string wanbahua = "wanbahua";
	internal static readonly string shuigui = "shuigui";
	/// <summary>
	/// InTheSky and, further down, UnderTheGround keep their mixed case in the value, so a
	/// lowercase comparison will not match them.
	/// </summary>
	internal static readonly string InTheSky = "InTheSky";
	internal static readonly string saniao = "saniao";
	internal static readonly string anshichiyao = "anshichiyao";
	internal static readonly string ningsong = "ningsong";
	internal static readonly string bahuajia = "bahuajia";
	internal static readonly string qianshuimujing = "qianshuimujing";
	internal static readonly string shajiao = "shajiao";
	internal static readonly string UnderTheGround = "UnderTheGround";
	internal static readonly string shajiaoshoutao = "shajiaoshoutao";
	internal static readonly string shajiaoBlade = "shajiaoBlade";
	internal static readonly string liuxue = "liuxue";
	internal static readonly string jiang = "jiang";
	internal static readonly string hitDown = "hitDown";
	internal static readonly string dadengtoukui = "dadengtoukui";
	internal static readonly string sleep = "sleep";
	internal static readonly string jiakechong = "jiakechong";
	internal static readonly string xietongFlag = "xietongFlag";
	internal static readonly string fanjiFlag = "fanjiFlag";
	internal static readonly string bashouluanwu = "bashouluanwu";
	internal static readonly string maxieer = "maxieer";
	internal static readonly string maxieerxutuo = "maxieerxutuo";
	internal static readonly string zisekutou = "zisekutou";
	internal static readonly string storyYanhu = "storyYanhu";
	internal static readonly string bianxingchong = "bianxingchong";
	internal static readonly string kangsuanmianju = "kangsuanmianju";
	internal static readonly string chongzhuang = "chongzhuang";
	/// <summary>
	/// The legend_ fields form one prefixed group of seven.
	/// </summary>
	internal static readonly string legend_xuexing = "legend_xuexing";
	internal static readonly string legend_tiegu = "legend_tiegu";
	internal static readonly string legend_pohuai = "legend_pohuai";
	internal static readonly string legend_gaosu = "legend_gaosu";
	internal static readonly string legend_bumie = "legend_bumie";
	/// <summary>
	/// legend_jichou and affix_jichou below differ only in prefix, so the prefix is part of the
	/// key.
	/// </summary>
	internal static readonly string legend_jichou = "legend_jichou";
	internal static readonly string legend_lianyu = "legend_lianyu";
	/// <summary>
	/// These affix_ fields continue the prefixed family begun by affix_xuli, affix_tanxu and
	/// affix_poying at the top; only the first two of those are const.
	/// </summary>
	internal static readonly string affix_yuqiang = "affix_yuqiang";
	internal static readonly string affix_poshi = "affix_poshi";
	internal static readonly string affix_xinyan = "affix_xinyan";
	internal static readonly string affix_relie = "affix_relie";
	internal static readonly string affix_linlie = "affix_linlie";
	internal static readonly string affix_shuangdan = "affix_shuangdan";
	internal static readonly string affix_jilie = "affix_jilie";
	internal static readonly string affix_duwang = "affix_duwang";
	internal static readonly string affix_pili = "affix_pili";
	internal static readonly string affix_zhener = "affix_zhener";
	internal static readonly string affix_wangqie = "affix_wangqie";
	internal static readonly string affix_zhennv = "affix_zhennv";
	internal static readonly string affix_zhongzhan = "affix_zhongzhan";
	internal static readonly string affix_shane = "affix_shane";
	internal static readonly string affix_dongxi = "affix_dongxi";
	internal static readonly string affix_wanmei = "affix_wanmei";
	internal static readonly string affix_xiangong = "affix_xiangong";
	internal static readonly string affix_yiliao = "affix_yiliao";
	internal static readonly string affix_zhenhun = "affix_zhenhun";
	internal static readonly string affix_kuangbiao = "affix_kuangbiao";
	internal static readonly string affix_kuangzhan = "affix_kuangzhan";
	internal static readonly string affix_huixin = "affix_huixin";
	internal static readonly string affix_jinzhun = "affix_jinzhun";
	internal static readonly string affix_chaohui = "affix_chaohui";
	internal static readonly string affix_saoshe = "affix_saoshe";
	internal static readonly string affix_jichou = "affix_jichou";
	/// <summary>
	/// affix_xietong and affix_fanji are separate keys from xietongFlag and fanjiFlag, which are
	/// declared earlier.
	/// </summary>
	internal static readonly string affix_xietong = "affix_xietong";
	internal static readonly string affix_fanji = "affix_fanji";
	internal static readonly string affix_kongjiang = "affix_kongjiang";
	internal static readonly string affix_lunshi = "affix_lunshi";
	internal static readonly string affix_zhuangjia = "affix_zhuangjia";

}
