/*
 * Does the game's part and no more: makes a server world, starts the mod, loads the mod folder from
 * the build output, and as a player standing south of an empty spot places a teepee, clicks its door
 * and a wall, then packs it up with a ctrl click.
 */
using System;
using System.IO;
using System.Linq;
using StandIn;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace Teepee
{
    public static class Program
    {
        public static void Main()
        {
            GameWorld world = new GameWorld(EnumAppSide.Server);
            new TeepeeModSystem().Start(world);
            world.LoadMod(Path.GetDirectoryName(typeof(TeepeeModSystem).Assembly.Location));

            BlockPos doorPos = new BlockPos(0, 10, 0, 0);
            BlockSelection atDoor = new BlockSelection { Position = doorPos };
            BlockSelection atWall = new BlockSelection { Position = doorPos.AddCopy(-1, 0, 0) };
            Player player = new Player("player", new Vec3d(0.5, 10, 5.5));
            // The blocks in a box well around the door.
            Func<Block[]> look = () => (from x in Enumerable.Range(-8, 17) from y in Enumerable.Range(0, 9) from z in Enumerable.Range(-8, 17)
                                        select world.GetBlock(doorPos.AddCopy(x, y, z))).ToArray();

            Block teepee = world.GetBlock(new AssetLocation("teepee", "teepee-open-north"));
            string failureCode = null;
            if (!teepee.TryPlaceBlock(world, player, new ItemStack(teepee), atDoor, ref failureCode))
            {
                Console.WriteLine("Placing failed: " + failureCode + ": " + Lang.Get("placefailure-" + failureCode));
                return;
            }
            Console.WriteLine("Placed: " + world.GetBlock(doorPos).Code + " with " + look().Count(block => block is BlockTeepeeWall) + " wall blocks");

            world.GetBlock(doorPos).OnBlockInteractStart(world, player, atDoor);
            Console.WriteLine("Door after a click on it: " + world.GetBlock(doorPos).Code);

            world.GetBlock(atWall.Position).OnBlockInteractStart(world, player, atWall);
            Console.WriteLine("Door after a click on a wall: " + world.GetBlock(doorPos).Code);
            Console.WriteLine("Wall info: " + world.GetBlock(atWall.Position).GetPlacedBlockInfo(world, atWall.Position, player));

            player.Entity.Controls.CtrlKey = true;
            world.GetBlock(atWall.Position).OnBlockInteractStart(world, player, atWall);
            Console.WriteLine("Teepee blocks left after packing: " + look().Count(block => block is BlockTeepee || block is BlockTeepeeWall));
            Console.WriteLine("Inventory: " + string.Join(", ", player.Slots.Where(stack => stack != null).Select(stack => stack.Block.Code)));
        }
    }
}
