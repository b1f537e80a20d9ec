/*
 * Part of the stand-in for the game: asset codes, item stacks, the mod system base, the interfaces
 * through which the mod reaches the world, its blocks, claims and players, and interaction help.
 */
using System;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public class AssetLocation
    {
        public readonly string Domain, Path;

        public AssetLocation(string domain, string path)
        {
            Domain = domain; Path = path;
        }

        public override bool Equals(object obj) => obj is AssetLocation a && a.Domain == Domain && a.Path == Path;
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => Domain + ":" + Path;
    }

    /// <summary>
    /// The game's enum also has a Universal side; this stub has only these two.
    /// </summary>
    public enum EnumAppSide { Server, Client }
    public enum EnumRetentionType { Heat, Water, Sound }
    public enum EnumBlockAccessFlags { None, BuildOrBreak, Use }
    public enum EnumMouseButton { Left, Right }
    /// <summary>
    /// The game also has Guest and Spectator modes.
    /// </summary>
    public enum EnumGameMode { Survival, Creative }

    /// <summary>
    /// The game's stack also has a stack size and may hold an item; here it holds only one block.
    /// </summary>
    public class ItemStack
    {
        public readonly Block Block;

        public ItemStack(Block block)
        {
            Block = block;
        }
    }

    public class BlockSelection
    {
        public BlockPos Position;
    }

    public abstract class ModSystem
    {
        public virtual void Start(ICoreAPI api)
        {
        }
    }

    public interface ICoreAPI
    {
        EnumAppSide Side { get; }
        IWorldAccessor World { get; }
        void RegisterBlockClass(string className, Type blockType);
        void RegisterBlockEntityClass(string className, Type blockEntityType);
    }

    public interface IWorldAccessor
    {
        EnumAppSide Side { get; }
        Random Rand { get; }
        IBlockAccessor BlockAccessor { get; }
        IWorldClaims Claims { get; }
        Block GetBlock(AssetLocation code);
        void PlaySoundAt(AssetLocation sound, double x, double y, double z, IPlayer dualCallByPlayer, bool randomizePitch, float range);
        void SpawnItemEntity(ItemStack itemstack, Vec3d position);
        void RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval);
    }

    public interface IBlockAccessor
    {
        bool IsValidPos(BlockPos pos);
        Block GetBlock(BlockPos pos);
        BlockEntity GetBlockEntity(BlockPos pos);
        void SetBlock(int blockId, BlockPos pos, ItemStack byItemstack = null);
        void ExchangeBlock(int blockId, BlockPos pos);
        void TriggerNeighbourBlockUpdate(BlockPos pos);
        IWorldChunk GetChunkAtBlockPos(BlockPos pos);
        void MarkBlockEntityDirty(BlockPos pos);
    }

    public interface IWorldChunk
    {
    }

    public interface IWorldClaims
    {
        bool TryAccess(IPlayer player, BlockPos pos, EnumBlockAccessFlags accessFlag);
    }

    public interface IPlayer
    {
        string PlayerUID { get; }
        EntityPlayer Entity { get; }
        IPlayerInventoryManager InventoryManager { get; }
        IWorldPlayerData WorldData { get; }
    }

    public class EntityPlayer
    {
        public Vec3d Pos;
        public EntityControls Controls = new EntityControls();
    }

    public class EntityControls
    {
        public bool CtrlKey;
    }

    public interface IPlayerInventoryManager
    {
        bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false);
    }

    public interface IWorldPlayerData
    {
        EnumGameMode CurrentGameMode { get; }
    }
}

namespace Vintagestory.API.Client
{
    public class WorldInteraction
    {
        public string ActionLangCode;
        public string HotKeyCode;
        public Common.EnumMouseButton MouseButton;
    }
}
