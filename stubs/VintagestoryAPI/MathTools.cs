/*
 * Part of the stand-in for the game: positions, vectors, boxes and the four horizontal facings.
 */
namespace Vintagestory.API.MathTools
{
    public class BlockPos
    {
        public int X, Y, Z, dimension;

        public BlockPos(int x, int y, int z, int dim)
        {
            X = x; Y = y; Z = z; dimension = dim;
        }

        public BlockPos AddCopy(int dx, int dy, int dz) => new BlockPos(X + dx, Y + dy, Z + dz, dimension);
        public BlockPos Copy() => AddCopy(0, 0, 0);
        public Vec3d ToVec3d() => new Vec3d(X, Y, Z);
        public override bool Equals(object obj) => obj is BlockPos p && p.X == X && p.Y == Y && p.Z == Z && p.dimension == dimension;
        public override int GetHashCode() => System.HashCode.Combine(X, Y, Z, dimension);
    }

    public class Vec3i
    {
        public int X, Y, Z;

        public Vec3i(int x, int y, int z)
        {
            X = x; Y = y; Z = z;
        }
    }

    public class Vec3d
    {
        public double X, Y, Z;

        public Vec3d(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }

        public Vec3d Add(double x, double y, double z)
        {
            X += x; Y += y; Z += z;
            return this;
        }
    }

    public class Cuboidf
    {
        public float X1, Y1, Z1, X2, Y2, Z2;

        public static Cuboidf Default() => new Cuboidf { X2 = 1, Y2 = 1, Z2 = 1 };
    }

    /// <summary>
    /// The four horizontal facings; north is -Z and east is +X.
    /// </summary>
    public class BlockFacing
    {
        public static readonly BlockFacing NORTH = new BlockFacing("north");
        public static readonly BlockFacing EAST = new BlockFacing("east");
        public static readonly BlockFacing SOUTH = new BlockFacing("south");
        public static readonly BlockFacing WEST = new BlockFacing("west");
        /// <summary>
        /// The game also has UP and DOWN facings; here Opposite and FromCode know only these four,
        /// so FromCode of up or down gives null.
        /// </summary>
        private static readonly BlockFacing[] All = { NORTH, EAST, SOUTH, WEST };

        public readonly string Code;

        private BlockFacing(string code)
        {
            Code = code;
        }

        public BlockFacing Opposite => All[(System.Array.IndexOf(All, this) + 2) % 4];

        public static BlockFacing FromCode(string code) => System.Array.Find(All, f => f.Code == code);
    }
}
