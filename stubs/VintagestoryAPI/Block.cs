/*
 * Part of the stand-in for the game: the base block and block entity, with the default behaviour
 * that mod blocks override or call.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>
    /// Variant groups in blocktype order; a group the block lacks reads null.
    /// </summary>
    public class BlockVariant : Dictionary<string, string>
    {
        public new string this[string key]
        {
            get { return TryGetValue(key, out string value) ? value : null; }
            set { base[key] = value; }
        }
    }

    public class Block
    {
        public int Id;
        public AssetLocation Code;
        public BlockVariant Variant = new BlockVariant();
        public int Replaceable;
        public string EntityClass;
        /// <summary>
        /// Codes in its own domain of what breaking the block drops; null drops the block itself.
        /// </summary>
        public AssetLocation[] Drops;
        public ICoreAPI api;

        public AssetLocation CodeWithVariant(string type, string value)
        {
            return CodeWithVariants(new Dictionary<string, string> { { type, value } });
        }

        /// <summary>
        /// The code's last parts are the variant values, one per group in order.
        /// </summary>
        public AssetLocation CodeWithVariants(Dictionary<string, string> values)
        {
            string[] parts = Code.Path.Split('-');
            int part = parts.Length - Variant.Count;
            foreach (string group in Variant.Keys)
            {
                if (values.TryGetValue(group, out string value)) parts[part] = value;
                part++;
            }
            return new AssetLocation(Code.Domain, string.Join("-", parts));
        }

        /// <summary>
        /// The horizontal facing the player looks toward, from the player to the selected block.
        /// </summary>
        public BlockFacing[] SuggestedHVOrientation(IPlayer byPlayer, BlockSelection blockSel)
        {
            double dx = blockSel.Position.X + 0.5 - byPlayer.Entity.Pos.X;
            double dz = blockSel.Position.Z + 0.5 - byPlayer.Entity.Pos.Z;
            if (Math.Abs(dx) > Math.Abs(dz)) return new[] { dx > 0 ? BlockFacing.EAST : BlockFacing.WEST };
            return new[] { dz > 0 ? BlockFacing.SOUTH : BlockFacing.NORTH };
        }

        /// <summary>
        /// Unlike the game's check, which also tests for entities in the way and asks block
        /// behaviours, this one checks only the height range, a replaceability of at least 6000 and
        /// claims.
        /// </summary>
        public bool CanPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref string failureCode)
        {
            BlockPos pos = blockSel.Position;
            if (!world.BlockAccessor.IsValidPos(pos)) { failureCode = "outsideworld"; return false; }
            Block existing = world.BlockAccessor.GetBlock(pos);
            if (existing.Id != 0 && existing.Replaceable < 6000) { failureCode = "notreplaceable"; return false; }
            if (!world.Claims.TryAccess(byPlayer, pos, EnumBlockAccessFlags.BuildOrBreak)) { failureCode = "claimed"; return false; }
            return true;
        }

        public virtual bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            if (!CanPlaceBlock(world, byPlayer, blockSel, ref failureCode)) return false;
            world.BlockAccessor.SetBlock(Id, blockSel.Position, itemstack);
            return true;
        }

        /// <summary>
        /// Sets air and, unless the player is in creative mode, drops at the cell's centre.
        /// </summary>
        public virtual void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            world.BlockAccessor.SetBlock(0, pos);
            if (byPlayer != null && byPlayer.WorldData.CurrentGameMode == EnumGameMode.Creative) return;
            foreach (AssetLocation drop in Drops ?? new[] { Code })
            {
                world.SpawnItemEntity(new ItemStack(world.GetBlock(drop)), pos.ToVec3d().Add(0.5, 0.5, 0.5));
            }
        }

        public virtual ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos) => new ItemStack(this);
        public virtual string GetPlacedBlockName(IWorldAccessor world, BlockPos pos) => Code.ToString();
        public virtual string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer) => "";
        public virtual WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer) => new WorldInteraction[0];
        /// <summary>
        /// Every block, air included, reports one full cube here, where the game returns the
        /// block's own collision boxes, which may be none.
        /// </summary>
        public virtual Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos) => new[] { Cuboidf.Default() };
        public virtual int GetRetention(BlockPos pos, BlockFacing facing, EnumRetentionType type) => 0;
        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) => false;

        public virtual void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
        }
    }

    public abstract class BlockEntity
    {
        public ICoreAPI Api;
        public BlockPos Pos;

        public virtual void Initialize(ICoreAPI api)
        {
            Api = api;
        }

        /// <summary>
        /// The game returns a listener id and drops the listener when the block entity is removed;
        /// here nothing is returned, and the world's Advance drops a listener whose block entity
        /// has left.
        /// </summary>
        public void RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval)
        {
            Api.World.RegisterGameTickListener(onGameTick, millisecondInterval);
        }

        public void MarkDirty()
        {
            Api.World.BlockAccessor.MarkBlockEntityDirty(Pos);
        }

        public virtual void ToTreeAttributes(ITreeAttribute tree)
        {
        }

        public virtual void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
        }
    }
}
