/*
 * Implements the door block, which owns the whole teepee. Placing it checks every wall cell for
 * room and claims before setting anything, then sets the open door and, on the server only, the
 * walls with entities pointing back to it. A click toggles between the open and closed variants,
 * and a ctrl click turns the teepee back into an item. Dismantle and OnBlockBroken walk the same
 * layout to clear the walls. Walls forward their clicks here, and the door's state decides whether
 * the wall above it is passable.
 */
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace Teepee
{
    /// <summary>
    /// The door block of a teepee, with "state" (open/closed) and "side" variants. Placing it builds the
    /// surrounding wall blocks, right click toggles the door, ctrl right click packs the teepee up.
    /// </summary>
    public class BlockTeepee : Block
    {
        private static readonly Cuboidf[] NoBoxes = new Cuboidf[0];
        private static readonly Cuboidf[] FullBox = { Cuboidf.Default() };
        private static readonly AssetLocation ClothSound = new AssetLocation("game", "sounds/block/cloth");

        /// <summary>
        /// Read from the block variant, so Toggle changes state by swapping block instances, not a
        /// field.
        /// </summary>
        public bool IsOpen => Variant["state"] == "open";

        /// <summary>
        /// Falls back to SOUTH when the variant isn't a facing code; this also picks the layout
        /// rotation Dismantle uses.
        /// </summary>
        public BlockFacing Side => BlockFacing.FromCode(Variant["side"]) ?? BlockFacing.SOUTH;

        private Block WallBlock
        {
            get { return api.World.GetBlock(new AssetLocation("teepee", "teepeewall")); }
        }

        /// <summary>
        /// An open door has no collision, so players walk through it; a closed one is a full cube.
        /// </summary>
        public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            return IsOpen ? NoBoxes : FullBox;
        }

        public override int GetRetention(BlockPos pos, BlockFacing facing, EnumRetentionType type)
        {
            return IsOpen ? 0 : 1;
        }

        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            if (!CanPlaceBlock(world, byPlayer, blockSel, ref failureCode)) return false;

            // This side picks both the door variant and the layout rotation, so Dismantle later
            // recovers the same cells from Side.
            BlockFacing side = SuggestedHVOrientation(byPlayer, blockSel)[0].Opposite;
            Block open = world.GetBlock(CodeWithVariants(new Dictionary<string, string> { { "state", "open" }, { "side", side.Code } }));
            if (open == null) return false;

            List<Vec3i> walls = TeepeeLayout.WallOffsets(side);
            IBlockAccessor blockAccessor = world.BlockAccessor;

            // Every cell is checked before any block is set, so a failure never leaves a partial
            // teepee.
            foreach (Vec3i offset in walls)
            {
                BlockPos wallPos = blockSel.Position.AddCopy(offset.X, offset.Y, offset.Z);
                if (!blockAccessor.IsValidPos(wallPos)) { failureCode = "teepee-noroom"; return false; }
                Block existing = blockAccessor.GetBlock(wallPos);
                // Only air (id 0) and blocks whose Replaceable is 6000 or more may be overwritten.
                if (existing.Id != 0 && existing.Replaceable < 6000) { failureCode = "teepee-noroom"; return false; }
                if (!world.Claims.TryAccess(byPlayer, wallPos, EnumBlockAccessFlags.BuildOrBreak)) { failureCode = "claimed"; return false; }
            }

            blockAccessor.SetBlock(open.Id, blockSel.Position, itemstack);
            // The door is set on both sides; the walls and their entities are set only on the
            // server.
            if (world.Side != EnumAppSide.Server) return true;

            Block wall = WallBlock;

            foreach (Vec3i offset in walls)
            {
                BlockPos wallPos = blockSel.Position.AddCopy(offset.X, offset.Y, offset.Z);
                blockAccessor.SetBlock(wall.Id, wallPos);
                BlockEntityTeepeeWall entity = blockAccessor.GetBlockEntity(wallPos) as BlockEntityTeepeeWall;
                if (entity != null)
                {
                    entity.Controller = blockSel.Position.Copy();
                    // Only the cell straight above the door, offset (0,1,0) for every side,
                    // becomes the door top.
                    entity.DoorTop = (offset.X == 0 && offset.Y == 1 && offset.Z == 0);
                    // Marks the entity for saving and syncing, so clients also get Controller and
                    // DoorTop, which their collision check reads.
                    entity.MarkDirty();
                }
            }

            return true;
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (byPlayer.Entity.Controls.CtrlKey) return TryPickUp(world, byPlayer, blockSel.Position);
            return Toggle(world, byPlayer, blockSel.Position);
        }

        public bool Toggle(IWorldAccessor world, IPlayer byPlayer, BlockPos pos)
        {
            // Needs use access at the door itself, even when the click came from a wall.
            if (!world.Claims.TryAccess(byPlayer, pos, EnumBlockAccessFlags.Use)) return false;

            // This is the block at pos, so IsOpen is the door's current state and the other
            // variant is requested.
            Block state = world.GetBlock(CodeWithVariant("state", IsOpen ? "closed" : "open"));
            if (state == null) return false;

            world.BlockAccessor.ExchangeBlock(state.Id, pos);
            world.PlaySoundAt(ClothSound, pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5, byPlayer, true, 32);
            return true;
        }

        public bool TryPickUp(IWorldAccessor world, IPlayer byPlayer, BlockPos pos)
        {
            if (!world.Claims.TryAccess(byPlayer, pos, EnumBlockAccessFlags.BuildOrBreak)) return false;

            // Only the server builds the stack, clears blocks and hands out the item; the client
            // just reports the interaction as handled.
            if (world.Side == EnumAppSide.Server)
            {
                ItemStack pack = OnPickBlock(world, pos);

                Dismantle(world, pos);

                // A full inventory drops the pack at the door's centre instead.
                if (!byPlayer.InventoryManager.TryGiveItemstack(pack, true))
                {
                    world.SpawnItemEntity(pack, pos.ToVec3d().Add(0.5, 0.5, 0.5));
                }

                world.PlaySoundAt(ClothSound, pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5, byPlayer, true, 32);
            }

            return true;
        }

        /// <summary>
        /// Removes only cells that still hold a wall block, then the door. It uses this block's
        /// Side, so it must be called on the block found at doorPos.
        /// </summary>
        public void Dismantle(IWorldAccessor world, BlockPos doorPos)
        {
            IBlockAccessor blockAccessor = world.BlockAccessor;

            foreach (Vec3i offset in TeepeeLayout.WallOffsets(Side))
            {
                BlockPos wallPos = doorPos.AddCopy(offset.X, offset.Y, offset.Z);
                if (blockAccessor.GetBlock(wallPos) is BlockTeepeeWall) blockAccessor.SetBlock(0, wallPos);
            }

            blockAccessor.SetBlock(0, doorPos);
            // Tells neighbours the door is gone, so adjacent walls run their own removal check.
            blockAccessor.TriggerNeighbourBlockUpdate(doorPos);
        }

        /// <summary>
        /// Walls are cleared first, with no drops, and the base call then handles the door itself.
        /// </summary>
        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            IBlockAccessor blockAccessor = world.BlockAccessor;

            foreach (Vec3i offset in TeepeeLayout.WallOffsets(Side))
            {
                BlockPos wallPos = pos.AddCopy(offset.X, offset.Y, offset.Z);
                if (blockAccessor.GetBlock(wallPos) is BlockTeepeeWall) blockAccessor.SetBlock(0, wallPos);
            }

            base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
        }

        /// <summary>
        /// A placed teepee always gives back the default open, north facing variant.
        /// </summary>
        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
        {
            // Falls back to this block when that variant doesn't exist.
            return new ItemStack(world.GetBlock(CodeWithVariants(new Dictionary<string, string> { { "state", "open" }, { "side", "north" } })) ?? this);
        }

        public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
        {
            return base.GetPlacedBlockInfo(world, pos, forPlayer) + Lang.Get(IsOpen ? "teepee:teepee-info-open" : "teepee:teepee-info-closed");
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return new[]
            {
                new WorldInteraction { ActionLangCode = IsOpen ? "teepee:blockhelp-teepee-close" : "teepee:blockhelp-teepee-open", MouseButton = EnumMouseButton.Right },
                new WorldInteraction { ActionLangCode = "teepee:blockhelp-teepee-pickup", HotKeyCode = "ctrl", MouseButton = EnumMouseButton.Right },
            };
        }
    }
}
