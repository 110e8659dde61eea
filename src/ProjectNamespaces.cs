// 首版脚本 using 了这些工程命名空间，但其中没有类型；声明出来让 using 成立。
namespace Model { }
namespace Hunter.Utility { }
namespace RandUtil { }
namespace HunterPocShared { }
