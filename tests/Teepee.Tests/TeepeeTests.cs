/*
 * Tests the cone layout, then each job of the mod as the game joins it: the mod started in a
 * stand-in world with its folder loaded, then a player's actions on the blocks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Xunit;

namespace Teepee
{
    public class TeepeeTests
    {
        [Fact]
        public void WallOffsetsGiveEightyEightCellsAroundTheDoorAndBehindIt()
        {
            // For every facing the offsets must be 88 distinct cells that leave out the door cell
            // itself and include the cell straight above it; turning them into tuples lets
            // Distinct and Contains compare them by value, whatever type the offsets are.
            foreach (BlockFacing side in new[] { BlockFacing.NORTH, BlockFacing.EAST, BlockFacing.SOUTH, BlockFacing.WEST })
            {
                List<(int, int, int)> cells = TeepeeLayout.WallOffsets(side).Select(offset => (offset.X, offset.Y, offset.Z)).ToList();
                Assert.Equal(88, cells.Distinct().Count());
                Assert.DoesNotContain((0, 0, 0), cells);
                Assert.Contains((0, 1, 0), cells);
            }
            // The walls lie behind the door: north is -Z, so a door facing south has all of them
            // at Z 0 or less, and one facing west has them at X 0 or more, to its east.
            Assert.All(TeepeeLayout.WallOffsets(BlockFacing.SOUTH), offset => Assert.True(offset.Z <= 0));
            Assert.All(TeepeeLayout.WallOffsets(BlockFacing.WEST), offset => Assert.True(offset.X >= 0));
        }

        [Fact]
        public void StartRegistersTheClassesThatTheBlocktypesName()
        {
            Game game = new Game();
            // The codes are the type code followed by the state, then the side, in group order, as
            // LoadBlockType builds them; they resolve to BlockTeepee only because Start registered
            // the class before LoadMod looked it up, since an unregistered class name throws in
            // LoadBlockType.
            foreach (string state in new[] { "open", "closed" })
            {
                foreach (string side in new[] { "north", "east", "south", "west" })
                {
                    Assert.IsType<BlockTeepee>(game.World.GetBlock(new AssetLocation("teepee", "teepee-" + state + "-" + side)));
                }
            }
            Block wall = game.World.GetBlock(new AssetLocation("teepee", "teepeewall"));
            Assert.IsType<BlockTeepeeWall>(wall);
            // The name must match what Start registered, or SetBlock throws when it goes to create
            // the wall's block entity.
            Assert.Equal("teepee.TeepeeWall", wall.EntityClass);
        }

        [Fact]
        public void PlacingSetsTheOpenDoorFacingThePlayerAndEightyEightWallsThatKnowIt()
        {
            Game game = new Game();
            // Tall grass east of the door at replaceability 6000, just enough to pass the base
            // check in CanPlaceBlock; the test expects a wall to take its place.
            BlockPos grass = game.Door.AddCopy(1, 0, 0);
            game.World.SetBlock(game.World.AddBlock(new Block { Code = new AssetLocation("game", "tallgrass"), Replaceable = 6000 }).Id, grass);

            // SuggestedHVOrientation gives NORTH here (dx = 0.5 - 0.5 = 0, dz = 0.5 - 5.5 = -5),
            // and the door is expected to face the opposite way, south, toward the player, even
            // though the item placed is teepee-open-north.
            Assert.Null(game.Place());
            Assert.Equal("teepee-open-south", game.DoorCode);
            List<BlockPos> walls = game.Find(block => block is BlockTeepeeWall);
            Assert.Equal(88, walls.Count);
            Assert.Contains(grass, walls);
            // Every wall's entity must point back to the door cell, and only the cell straight
            // above the door may be marked as the door's top.
            foreach (BlockPos wall in walls)
            {
                BlockEntityTeepeeWall entity = (BlockEntityTeepeeWall)game.World.GetBlockEntity(wall);
                Assert.Equal(game.Door, entity.Controller);
                Assert.Equal(wall.Equals(game.Door.AddCopy(0, 1, 0)), entity.DoorTop);
            }
        }

        [Theory]
        [InlineData("stone", "teepee-noroom")]
        [InlineData("claim", "claimed")]
        [InlineData("height", "teepee-noroom")]
        public void PlacingWithoutRoomOrAccessSetsNothing(string obstacle, string failureCode)
        {
            Game game = new Game();
            // Two cells up and one north of the door, a cell the test expects the cone to need.
            BlockPos wall = game.Door.AddCopy(0, 2, -1);
            // A plain block has replaceability 0; the test expects the mod's own teepee-noroom
            // code for it rather than the base notreplaceable.
            if (obstacle == "stone") game.World.SetBlock(game.World.AddBlock(new Block { Code = new AssetLocation("game", "stone") }).Id, wall);
            if (obstacle == "claim") game.World.Claim("other", wall, wall);
            // MapSizeY becomes 16, so IsValidPos refuses Y 16 and up, which cuts off the wall
            // cells six above the door; the test expects that to read as no room too.
            if (obstacle == "height") game.World.MapSizeY = game.Door.Y + 6;

            Assert.Equal(failureCode, game.Place());
            // A failed placement must leave neither the door nor any wall behind.
            Assert.Empty(game.TeepeeBlocks());
        }

        [Fact]
        public void PlacingOnAClientSetsOnlyTheDoor()
        {
            Game game = new Game(EnumAppSide.Client);
            Assert.Null(game.Place());
            // On a client the test expects the door block alone, with no walls set.
            Assert.Equal(new[] { game.Door }, game.TeepeeBlocks());
        }

        [Fact]
        public void ClickingTheDoorOrAWallTogglesTheDoorWithTheClothSound()
        {
            Game game = Game.Placed();
            Assert.True(game.Click(game.Door));
            Assert.Equal("teepee-closed-south", game.DoorCode);
            Assert.True(game.Click(game.Door.AddCopy(-1, 0, 0)));
            Assert.Equal("teepee-open-south", game.DoorCode);
            // Both toggles sound once, and both are heard at the door cell's centre (0.5, 10.5,
            // 0.5), even the one clicked on a wall.
            Assert.Equal(2, game.World.Sounds.Count(sound => sound.Sound.ToString() == "game:sounds/block/cloth" && game.AtDoorCentre(sound.At)));
        }

        [Fact]
        public void ClickingChangesNothingWithoutUseAccessAtTheDoorOrWithoutADoor()
        {
            Game game = Game.Placed();
            // A claim by another player over the door cell alone; the clicked wall lies outside
            // it, so the refusal shows that access is checked at the door.
            game.World.Claim("other", game.Door, game.Door);
            Assert.False(game.Click(game.Door.AddCopy(-1, 0, 0)));
            Assert.Equal("teepee-open-south", game.DoorCode);

            // SetBlock with id 0 clears the door and its block entity but leaves the walls, so a
            // wall click finds no door and must return false.
            game.World.SetBlock(0, game.Door);
            Assert.False(game.Click(game.Door.AddCopy(1, 0, 0)));
        }

        // A player with no slots has a full inventory.
        [Theory]
        [InlineData(4, 1, 0)]
        [InlineData(0, 0, 1)]
        public void CtrlClickOnAWallPacksTheTeepeeIntoTheInventoryOrAtTheDoor(int slots, int given, int spawned)
        {
            Game game = Game.Placed(slots);
            game.Player.Entity.Controls.CtrlKey = true;
            // A wall six up and three north of the door, high on the cone; the ctrl click there
            // must pack the whole teepee.
            Assert.True(game.Click(game.Door.AddCopy(0, 6, -3)));
            Assert.Empty(game.TeepeeBlocks());
            // The pack is the teepee-open-north item, not the south-facing block that was placed.
            Assert.Equal(given, game.Player.Slots.Count(stack => stack?.Block.Code.Path == "teepee-open-north"));
            // With no slots, TryGiveItemstack finds no null slot and returns false, and the test
            // expects the pack dropped at the door cell's centre instead.
            Assert.Equal(spawned, game.DropsAtDoor("teepee-open-north"));
        }

        [Fact]
        public void BreakingTheDoorTakesDownEveryWallAndDropsTheDoor()
        {
            Game game = Game.Placed();
            // The door is expected to drop as itself, teepee-open-south, at its cell's centre, and
            // to take every wall down with it.
            game.At(game.Door).OnBlockBroken(game.World, game.Door, game.Player);
            Assert.Empty(game.TeepeeBlocks());
            Assert.Equal(1, game.DropsAtDoor("teepee-open-south"));
        }

        [Theory]
        [InlineData(EnumGameMode.Survival, 1)]
        [InlineData(EnumGameMode.Creative, 0)]
        public void BreakingAWallTakesDownTheTeepeeAndDropsOnePackUnlessCreative(EnumGameMode mode, int packs)
        {
            Game game = Game.Placed();
            game.Player.CurrentGameMode = mode;
            BlockPos wall = game.Door.AddCopy(0, 6, -3);
            // Spawned must hold exactly the one pack (or nothing in creative), so none of the
            // walls may drop anything of its own.
            game.At(wall).OnBlockBroken(game.World, wall, game.Player);
            Assert.Empty(game.TeepeeBlocks());
            Assert.Equal(packs, game.DropsAtDoor("teepee-open-north"));
            Assert.Equal(packs, game.World.Spawned.Count);
        }

        [Fact]
        public void WallsWhoseDoorIsGoneRemoveThemselvesOnANeighbourUpdateAndOnTheirCheck()
        {
            Game game = Game.Placed();
            // Clearing the door with SetBlock skips OnBlockBroken, leaving 88 walls whose door is
            // gone.
            game.World.SetBlock(0, game.Door);
            game.World.TriggerNeighbourBlockUpdate(game.Door);
            // Of the door's neighbours, the cells left and right of it and the one above are walls.
            Assert.Equal(85, game.Find(block => block is BlockTeepeeWall).Count);
            // Twelve seconds of game time; the test expects each wall's own check to fall due
            // within it and remove the rest.
            game.World.Advance(12000);
            Assert.Empty(game.Find(block => block is BlockTeepeeWall));
        }

        [Fact]
        public void WallsStayWhileTheirDoorsChunkIsUnloaded()
        {
            Game game = Game.Placed();
            game.World.SetBlock(0, game.Door);
            // The door at (0, 10, 0) is in chunk (0, 0, 0), since 10 >> 5 is 0; with that chunk
            // unloaded, GetChunkAtBlockPos gives null, and the walls are expected to keep still
            // rather than treat the door as gone.
            game.World.UnloadChunk(game.Door);
            game.World.TriggerNeighbourBlockUpdate(game.Door);
            game.World.Advance(12000);
            Assert.Equal(88, game.Find(block => block is BlockTeepeeWall).Count);
        }

        [Fact]
        public void OnlyAnOpenDoorAndTheWallAboveItCanBeWalkedThrough()
        {
            Game game = Game.Placed();
            BlockPos otherWall = game.Door.AddCopy(-1, 0, 0);
            foreach (bool open in new[] { true, false })
            {
                foreach (BlockPos pos in new[] { game.Door, game.Door.AddCopy(0, 1, 0), otherWall })
                {
                    // While open, the door and the wall above it have no collision box and
                    // retention 0; once closed, each has one box and retention 1, and the other
                    // wall has them in both passes.
                    int full = open && !pos.Equals(otherWall) ? 0 : 1;
                    Block block = game.At(pos);
                    Assert.Equal(full, block.GetCollisionBoxes(game.World, pos).Length);
                    Assert.Equal(full, block.GetRetention(pos, BlockFacing.NORTH, EnumRetentionType.Heat));
                }
                // Closes the door for the second pass.
                game.Click(game.Door);
            }
        }

        [Fact]
        public void AWallKeepsItsDoorThroughSaveAndLoad()
        {
            Game game = Game.Placed();
            TreeAttribute tree = new TreeAttribute();
            game.World.GetBlockEntity(game.Door.AddCopy(0, 1, 0)).ToTreeAttributes(tree);
            // A new entity that is in no world reads the tree; Controller and DoorTop must come
            // back as saved.
            BlockEntityTeepeeWall loaded = new BlockEntityTeepeeWall();
            loaded.FromTreeAttributes(tree, game.World);
            Assert.Equal(game.Door, loaded.Controller);
            Assert.True(loaded.DoorTop);

            BlockEntityTeepeeWall unsaved = new BlockEntityTeepeeWall();
            // An empty tree must give a null Controller, not a position at the origin.
            unsaved.FromTreeAttributes(new TreeAttribute(), game.World);
            Assert.Null(unsaved.Controller);
        }

        [Fact]
        public void TheDoorAndAWallShowTheDoorsStateItsActionsAndItsNameAndPickStack()
        {
            Game game = Game.Placed();
            BlockPos wall = game.Door.AddCopy(-1, 0, 0);
            // The info text and toggle action expected while open, then while closed after the
            // click that ends each pass.
            foreach ((string info, string action) in new[] { ("The door is open.", "close"), ("The door is closed.", "open") })
            {
                foreach (BlockPos pos in new[] { game.Door, wall })
                {
                    Block block = game.At(pos);
                    Assert.Equal(info, block.GetPlacedBlockInfo(game.World, pos, game.Player));
                    WorldInteraction[] help = block.GetPlacedBlockInteractionHelp(game.World, new BlockSelection { Position = pos }, game.Player);
                    Assert.Equal(new[] { "teepee:blockhelp-teepee-" + action, "teepee:blockhelp-teepee-pickup" }, help.Select(interaction => interaction.ActionLangCode));
                    Assert.Equal("ctrl", help[1].HotKeyCode);
                }
                game.Click(game.Door);
            }
            Block wallBlock = game.At(wall);
            // A wall names itself as its door does, and picking it gives the teepee-open-north
            // item.
            Assert.Equal(game.At(game.Door).GetPlacedBlockName(game.World, game.Door), wallBlock.GetPlacedBlockName(game.World, wall));
            Assert.Equal("teepee-open-north", wallBlock.OnPickBlock(game.World, wall).Block.Code.Path);
        }
    }

    /// <summary>
    /// The game's part: a world with the mod started and loaded, and a player south of the door cell.
    /// </summary>
    internal class Game
    {
        public readonly GameWorld World;
        public readonly Player Player;
        /// <summary>
        /// The player at (0.5, 10, 5.5) stands five blocks south of this cell's centre, which sets
        /// the door's facing when placing.
        /// </summary>
        public readonly BlockPos Door = new BlockPos(0, 10, 0, 0);

        public Game(EnumAppSide side = EnumAppSide.Server, int slots = 4)
        {
            // Start must run before LoadMod: it registers the block and block entity classes that
            // the blocktypes name, and the assets are read from the folder of the mod's assembly.
            World = new GameWorld(side);
            new TeepeeModSystem().Start(World);
            World.LoadMod(Path.GetDirectoryName(typeof(TeepeeModSystem).Assembly.Location));
            Player = new Player("player", new Vec3d(0.5, 10, 5.5), slots);
        }

        public static Game Placed(int slots = 4)
        {
            // Fails the test at once if placement fails, so every test built on it starts from a
            // standing south-facing teepee.
            Game game = new Game(EnumAppSide.Server, slots);
            Assert.Null(game.Place());
            return game;
        }

        /// <summary>
        /// Places the teepee item at the door cell; the failure code, or null when it stands.
        /// </summary>
        public string Place()
        {
            string failureCode = null;
            Block teepee = World.GetBlock(new AssetLocation("teepee", "teepee-open-north"));
            return teepee.TryPlaceBlock(World, Player, new ItemStack(teepee), new BlockSelection { Position = Door }, ref failureCode) ? null : failureCode;
        }

        public Block At(BlockPos pos) => World.GetBlock(pos);

        public string DoorCode => At(Door).Code.Path;

        public bool Click(BlockPos pos) => At(pos).OnBlockInteractStart(World, Player, new BlockSelection { Position = pos });

        /// <summary>
        /// Exact comparison holds because drops and sounds are placed at whole coordinates plus
        /// 0.5, which doubles hold exactly.
        /// </summary>
        public bool AtDoorCentre(Vec3d at) => at.X == Door.X + 0.5 && at.Y == Door.Y + 0.5 && at.Z == Door.Z + 0.5;

        /// <summary>
        /// Drops of other paths or at other spots are not counted.
        /// </summary>
        public int DropsAtDoor(string path) => World.Spawned.Count(drop => drop.Stack.Block.Code.Path == path && AtDoorCentre(drop.At));

        /// <summary>
        /// The cells well around the door that hold a matching block.
        /// </summary>
        public List<BlockPos> Find(System.Func<Block, bool> match)
        {
            // X and Z run from -8 to 8 around the door and Y from its level up eight cells, so
            // nothing below the door is searched.
            return (from x in Enumerable.Range(-8, 17) from y in Enumerable.Range(0, 9) from z in Enumerable.Range(-8, 17) select Door.AddCopy(x, y, z))
                .Where(pos => match(At(pos))).ToList();
        }

        public List<BlockPos> TeepeeBlocks() => Find(block => block is BlockTeepee || block is BlockTeepeeWall);
    }
}
