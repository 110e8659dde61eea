/// <summary>道具归类：Tank = 战车装备（炮/车身/轮胎等，进仓库），Human = 其余（进背包）。</summary>
internal enum ItemType
{
    Human,
    Tank,
}
