/*
 * Implements the cone's wall blocks, which defer to their door: each finds it through the
 * Controller stored in its block entity and hands it clicks, names, info, help and pick stacks.
 * Breaking a wall packs the whole teepee into a drop. A wall whose door is missing removes itself
 * when a neighbour changes. The wall just above an open door loses its collision.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Teepee
{
    /// <summary>
    /// A wall block of the cone. Its block entity knows which door it belongs to: right click on a wall
    /// toggles the door, ctrl right click packs the teepee up, and breaking a wall dismantles the whole teepee.
    /// </summary>
    public class BlockTeepeeWall : Block
    {
        private static readonly Cuboidf[] NoBoxes = new Cuboidf[0];
        private static readonly Cuboidf[] FullBox = { Cuboidf.Default() };

        // The wall block just above an open door lets the player walk through.

        private bool OpenDoorTop(IBlockAccessor acc, BlockPos pos)
        {
            // False unless this wall is the marked door top and its Controller position holds an
            // open door block.
            BlockEntityTeepeeWall entity = acc.GetBlockEntity(pos) as BlockEntityTeepeeWall;
            if (entity == null || !entity.DoorTop || entity.Controller == null) return false;
            BlockTeepee door = acc.GetBlock(entity.Controller) as BlockTeepee;
            return door != null && door.IsOpen;
        }

        public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            return OpenDoorTop(blockAccessor, pos) ? NoBoxes : FullBox;
        }

        public override int GetRetention(BlockPos pos, BlockFacing facing, EnumRetentionType type)
        {
            // No accessor is passed here, so the world's own accessor is used.
            return OpenDoorTop(api.World.BlockAccessor, pos) ? 0 : 1;
        }

        // The whole structure hinges on its door, so every path back to the player goes through it.

        private BlockTeepee Door(IWorldAccessor world, BlockPos pos, out BlockPos doorPos)
        {
            // Null when the block entity is missing or has no Controller.
            doorPos = (world.BlockAccessor.GetBlockEntity(pos) as BlockEntityTeepeeWall)?.Controller;
            if (doorPos == null) return null;
            // A door in an unloaded chunk counts as absent, so callers fall back to plain wall
            // behaviour.
            if (world.BlockAccessor.GetChunkAtBlockPos(doorPos) == null) return null;

            // Anything other than a teepee door at that position gives null.
            return world.BlockAccessor.GetBlock(doorPos) as BlockTeepee;
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockTeepee door = Door(world, blockSel.Position, out BlockPos doorPos);
            // Without a door the click isn't handled.
            if (door == null) return false;
            if (byPlayer.Entity.Controls.CtrlKey) return door.TryPickUp(world, byPlayer, doorPos);
            return door.Toggle(world, byPlayer, doorPos);
        }

        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Looked up before the base call, which removes this wall and with it the entity
            // holding Controller.
            BlockTeepee door = Door(world, pos, out BlockPos doorPos);
            base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
            if (door == null || world.Side != EnumAppSide.Server) return;

            ItemStack pack = door.OnPickBlock(world, doorPos);
            // Dismantle clears the other walls and the door; this wall is already gone and fails
            // its type check.
            door.Dismantle(world, doorPos);
            // A null player, as when something other than a player breaks the wall, still gets the
            // drop; only creative mode skips it.
            if (byPlayer == null || byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative)
            {
                world.SpawnItemEntity(pack, doorPos.ToVec3d().Add(0.5, 0.5, 0.5));
            }
        }

        /// <summary>
        /// Removes the wall once its door is gone.
        /// </summary>
        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);
            if (world.Side != EnumAppSide.Server) return;
            // Walls with no Controller, or whose door chunk is unloaded, are left alone.
            BlockPos doorPos = (world.BlockAccessor.GetBlockEntity(pos) as BlockEntityTeepeeWall)?.Controller;
            if (doorPos == null) return;
            if (world.BlockAccessor.GetChunkAtBlockPos(doorPos) == null) return;
            // Together with the entity's timed Check, this clears walls their door left behind.
            if (!(world.BlockAccessor.GetBlock(doorPos) is BlockTeepee)) world.BlockAccessor.SetBlock(0, pos);
        }

        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
        {
            // Falls back to the wall's own result when no door is found; the three members below
            // do the same.
            return Door(world, pos, out BlockPos doorPos)?.OnPickBlock(world, doorPos) ?? base.OnPickBlock(world, pos);
        }

        public override string GetPlacedBlockName(IWorldAccessor world, BlockPos pos)
        {
            return Door(world, pos, out BlockPos doorPos)?.GetPlacedBlockName(world, doorPos) ?? base.GetPlacedBlockName(world, pos);
        }

        public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
        {
            return Door(world, pos, out BlockPos doorPos)?.GetPlacedBlockInfo(world, doorPos, forPlayer) ?? base.GetPlacedBlockInfo(world, pos, forPlayer);
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return Door(world, selection.Position, out BlockPos doorPos)?.GetPlacedBlockInteractionHelp(world, selection, forPlayer) ?? base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }
    }
}
