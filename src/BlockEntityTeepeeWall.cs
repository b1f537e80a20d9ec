/*
 * Stores a wall's door position and door-top flag, persists them in the tree attributes, and on
 * the server periodically removes the wall once its door is gone.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Teepee
{
    /// <summary>
    /// Remembers the door position of a teepee wall block and removes the wall once the door is gone.
    /// </summary>
    public class BlockEntityTeepeeWall : BlockEntity
    {
        /// <summary>
        /// Door position; null until placement sets it or a saved tree restores it.
        /// </summary>
        public BlockPos Controller;
        public bool DoorTop;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            if (api.Side == EnumAppSide.Server)
            {
                // Server only: each wall checks every 8000 to 11999 ms, and the random part
                // spreads the checks of different walls apart.
                RegisterGameTickListener(Check, 8000 + api.World.Rand.Next(4000));
            }
        }

        private void Check(float dt)
        {
            if (Controller == null) return;

            // An unloaded door chunk postpones the check to a later tick.
            if (Api.World.BlockAccessor.GetChunkAtBlockPos(Controller) == null) return;
            if (!(Api.World.BlockAccessor.GetBlock(Controller) is BlockTeepee))
            {
                Api.World.BlockAccessor.SetBlock(0, Pos);
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            if (Controller != null)
            {
                tree.SetInt("cx", Controller.X);
                tree.SetInt("cy", Controller.Y);
                tree.SetInt("cz", Controller.Z);
            }
            tree.SetBool("doortop", DoorTop);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            if (tree.HasAttribute("cx"))
            {
                // Restored only when cx was saved; the dimension comes from this entity's
                // position, or 0 before it has one.
                Controller = new BlockPos(tree.GetInt("cx"), tree.GetInt("cy"), tree.GetInt("cz"), Pos?.dimension ?? 0);
            }
            DoorTop = tree.GetBool("doortop");
        }
    }
}
