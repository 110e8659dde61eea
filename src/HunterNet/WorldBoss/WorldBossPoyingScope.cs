/*
 * Read-only pair of a battle command and the cannon slot it fires from, fixed at construction and
 * visible only inside the assembly.
 */
namespace HunterNet.WorldBoss
{
    /// <summary>世界 Boss 战中一次破影弹射击：指令与所用的炮位。</summary>
    public class WorldBossPoyingScope
    {
        internal readonly BattleCommand command;
        internal readonly ItemInstance cannonSlot;

        internal WorldBossPoyingScope(BattleCommand command, ItemInstance cannonSlot)
        {
            this.command = command;
            this.cannonSlot = cannonSlot;
        }
    }
}
