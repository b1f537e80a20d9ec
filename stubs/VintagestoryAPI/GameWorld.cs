/*
 * Part of the stand-in for the game: a plain in-memory world for one side that loads a mod folder,
 * holds blocks and block entities, runs tick listeners on a game clock, knows claims and unloaded
 * chunks, and keeps the sounds played and the items spawned for the caller to read; and a player
 * with a uid, a position, the ctrl key, a game mode and an inventory of a few slots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace StandIn
{
    public class GameWorld : ICoreAPI, IWorldAccessor, IBlockAccessor, IWorldClaims
    {
        private class Chunk : IWorldChunk
        {
        }

        private readonly List<Block> blocks = new List<Block>();
        private readonly Dictionary<BlockPos, int> ids = new Dictionary<BlockPos, int>();
        private readonly Dictionary<BlockPos, BlockEntity> entities = new Dictionary<BlockPos, BlockEntity>();
        private readonly Dictionary<string, Type> blockClasses = new Dictionary<string, Type>(), entityClasses = new Dictionary<string, Type>();
        private readonly List<(Action<float> OnTick, int Interval, long Due)> listeners = new List<(Action<float>, int, long)>();
        private readonly HashSet<(int, int, int)> unloadedChunks = new HashSet<(int, int, int)>();
        private readonly List<(string Owner, BlockPos Min, BlockPos Max)> claims = new List<(string, BlockPos, BlockPos)>();
        private long now;

        public readonly List<(AssetLocation Sound, Vec3d At)> Sounds = new List<(AssetLocation, Vec3d)>();
        public readonly List<(ItemStack Stack, Vec3d At)> Spawned = new List<(ItemStack, Vec3d)>();
        public readonly HashSet<BlockPos> DirtyBlockEntities = new HashSet<BlockPos>();
        public int MapSizeY = 256;

        public GameWorld(EnumAppSide side)
        {
            Side = side;
            AddBlock(new Block { Code = new AssetLocation("game", "air") });
        }

        public EnumAppSide Side { get; }
        public IWorldAccessor World => this;
        public Random Rand { get; } = new Random();
        public IBlockAccessor BlockAccessor => this;
        public IWorldClaims Claims => this;

        public void RegisterBlockClass(string className, Type blockType) => blockClasses[className] = blockType;
        public void RegisterBlockEntityClass(string className, Type blockEntityType) => entityClasses[className] = blockEntityType;

        /// <summary>
        /// Gives the block the next id; id 0 is air.
        /// </summary>
        public Block AddBlock(Block block)
        {
            block.Id = blocks.Count;
            block.api = this;
            blocks.Add(block);
            return block;
        }

        /// <summary>
        /// Reads assets/&lt;domain&gt;/blocktypes/*.json and lang/en.json, with the classes registered before.
        /// </summary>
        public void LoadMod(string modFolder)
        {
            foreach (string folder in Directory.GetDirectories(Path.Combine(modFolder, "assets")))
            {
                string domain = Path.GetFileName(folder);
                foreach (string file in Directory.GetFiles(Path.Combine(folder, "blocktypes"), "*.json"))
                {
                    LoadBlockType(domain, JsonDocument.Parse(File.ReadAllText(file)).RootElement);
                }
                string lang = Path.Combine(folder, "lang", "en.json");
                if (File.Exists(lang)) Lang.Load(domain, JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(lang)));
            }
        }

        /// <summary>
        /// One block per combination of the variant groups' states, each state added to the code in group order.
        /// </summary>
        private void LoadBlockType(string domain, JsonElement type)
        {
            List<BlockVariant> variants = new List<BlockVariant> { new BlockVariant() };
            // Property names must match in case, and only code, class, variantgroups, replaceable,
            // entityClass and drops are read; the game reads blocktype files without regard to
            // case and takes many more properties.
            if (type.TryGetProperty("variantgroups", out JsonElement groups))
            {
                foreach (JsonElement group in groups.EnumerateArray())
                {
                    variants = variants.SelectMany(variant => group.GetProperty("states").EnumerateArray().Select(state =>
                    {
                        BlockVariant next = new BlockVariant();
                        foreach (KeyValuePair<string, string> pair in variant) next[pair.Key] = pair.Value;
                        next[group.GetProperty("code").GetString()] = state.GetString();
                        return next;
                    })).ToList();
                }
            }

            foreach (BlockVariant variant in variants)
            {
                Block block = (Block)Activator.CreateInstance(type.TryGetProperty("class", out JsonElement cls) ? blockClasses[cls.GetString()] : typeof(Block));
                block.Code = new AssetLocation(domain, string.Join("-", variant.Values.Prepend(type.GetProperty("code").GetString())));
                block.Variant = variant;
                block.Replaceable = type.TryGetProperty("replaceable", out JsonElement replaceable) ? replaceable.GetInt32() : 0;
                block.EntityClass = type.TryGetProperty("entityClass", out JsonElement entityClass) ? entityClass.GetString() : null;
                if (type.TryGetProperty("drops", out JsonElement drops))
                {
                    block.Drops = drops.EnumerateArray().Select(drop => new AssetLocation(domain, drop.GetProperty("code").GetString())).ToArray();
                }
                AddBlock(block);
            }
        }

        public Block GetBlock(AssetLocation code) => blocks.Find(block => block.Code.Equals(code));
        public Block GetBlock(BlockPos pos) => blocks[ids.TryGetValue(pos, out int id) ? id : 0];
        public BlockEntity GetBlockEntity(BlockPos pos) => entities.TryGetValue(pos, out BlockEntity entity) ? entity : null;
        /// <summary>
        /// Only the height is checked, so any X and Z, negative ones included, pass; the game also
        /// bounds X and Z by the map size.
        /// </summary>
        public bool IsValidPos(BlockPos pos) => pos.Y >= 0 && pos.Y < MapSizeY;

        public void SetBlock(int blockId, BlockPos pos, ItemStack byItemstack = null)
        {
            pos = pos.Copy();
            entities.Remove(pos);
            ExchangeBlock(blockId, pos);
            string entityClass = blocks[blockId].EntityClass;
            if (entityClass == null) return;

            BlockEntity entity = (BlockEntity)Activator.CreateInstance(entityClasses[entityClass]);
            entity.Pos = pos;
            entities[pos] = entity;
            entity.Initialize(this);
        }

        public void ExchangeBlock(int blockId, BlockPos pos)
        {
            if (blockId == 0) ids.Remove(pos);
            else ids[pos.Copy()] = blockId;
        }

        public void TriggerNeighbourBlockUpdate(BlockPos pos)
        {
            foreach (BlockPos neighbour in new[] { pos.AddCopy(1, 0, 0), pos.AddCopy(-1, 0, 0), pos.AddCopy(0, 1, 0), pos.AddCopy(0, -1, 0), pos.AddCopy(0, 0, 1), pos.AddCopy(0, 0, -1) })
            {
                GetBlock(neighbour).OnNeighbourBlockChange(this, neighbour, pos);
            }
        }

        /// <summary>
        /// Chunks are 32 blocks wide.
        /// </summary>
        private static (int, int, int) ChunkOf(BlockPos pos) => (pos.X >> 5, pos.Y >> 5, pos.Z >> 5);
        public void UnloadChunk(BlockPos pos) => unloadedChunks.Add(ChunkOf(pos));
        public IWorldChunk GetChunkAtBlockPos(BlockPos pos) => unloadedChunks.Contains(ChunkOf(pos)) ? null : new Chunk();
        public void MarkBlockEntityDirty(BlockPos pos) => DirtyBlockEntities.Add(pos.Copy());

        /// <summary>
        /// Claims the box from min to max, both included, for the player with that uid.
        /// </summary>
        public void Claim(string ownerUid, BlockPos min, BlockPos max) => claims.Add((ownerUid, min, max));

        /// <summary>
        /// The access flag is ignored: any claim by another player refuses use as well as building,
        /// while the game's claims can grant one without the other.
        /// </summary>
        public bool TryAccess(IPlayer player, BlockPos pos, EnumBlockAccessFlags accessFlag)
        {
            return !claims.Exists(claim => claim.Owner != player.PlayerUID && pos.X >= claim.Min.X && pos.X <= claim.Max.X
                && pos.Y >= claim.Min.Y && pos.Y <= claim.Max.Y && pos.Z >= claim.Min.Z && pos.Z <= claim.Max.Z);
        }

        /// <summary>
        /// Sounds and spawned items are only recorded for the caller; nothing is played, and no
        /// item entity appears in the world to be picked up.
        /// </summary>
        public void PlaySoundAt(AssetLocation sound, double x, double y, double z, IPlayer dualCallByPlayer, bool randomizePitch, float range) => Sounds.Add((sound, new Vec3d(x, y, z)));
        public void SpawnItemEntity(ItemStack itemstack, Vec3d position) => Spawned.Add((itemstack, position));

        /// <summary>
        /// Unlike the game, no listener id is returned, and time passes only when Advance is
        /// called.
        /// </summary>
        public void RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval) => listeners.Add((onGameTick, millisecondInterval, now + millisecondInterval));

        /// <summary>
        /// Advances the game clock and runs each listener that falls due. A listener of a block
        /// entity that has left the world is dropped.
        /// </summary>
        public void Advance(int milliseconds)
        {
            now += milliseconds;
            for (int i = 0; i < listeners.Count; i++)
            {
                (Action<float> onTick, int interval, long due) = listeners[i];
                for (; due <= now && !Removed(onTick); due += interval) onTick(interval / 1000f);
                listeners[i] = (onTick, interval, due);
            }
            listeners.RemoveAll(listener => Removed(listener.OnTick));
        }

        private bool Removed(Action<float> onTick) => onTick.Target is BlockEntity entity && GetBlockEntity(entity.Pos) != entity;
    }

    public class Player : IPlayer, IPlayerInventoryManager, IWorldPlayerData
    {
        public readonly ItemStack[] Slots;

        public Player(string uid, Vec3d pos, int slots = 4)
        {
            PlayerUID = uid;
            Entity.Pos = pos;
            Slots = new ItemStack[slots];
        }

        public string PlayerUID { get; }
        public EntityPlayer Entity { get; } = new EntityPlayer();
        public IPlayerInventoryManager InventoryManager => this;
        public IWorldPlayerData WorldData => this;
        public EnumGameMode CurrentGameMode { get; set; }

        /// <summary>
        /// Takes the first empty slot and never merges with a stack already held, unlike the game's
        /// inventory.
        /// </summary>
        public bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false)
        {
            int free = Array.IndexOf(Slots, null);
            if (free < 0) return false;
            Slots[free] = itemstack;
            return true;
        }
    }
}
