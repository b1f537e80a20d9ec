/*
 * Computes where the cone's wall blocks go relative to the door, so placement and both teardown
 * paths visit the same cells. Each level keeps the border of a square ring, drops the corners of
 * the widest rings, frees the door cell at the base, shifts the ring so the door sits on its edge,
 * then turns it toward the side.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.MathTools;

namespace Teepee
{
    /// <summary>
    /// Geometry of the teepee cone, shared by placement and dismantling. Levels 0..6 from base to apex,
    /// ring radius 3 down to the apex. Offsets are relative to the door block and rotated to the given side.
    /// </summary>
    public static class TeepeeLayout
    {
        /// <summary>
        /// Ring radius per level, giving 19, 20, 16, 16, 8, 8 and 1 cells, 88 in all.
        /// </summary>
        private static readonly int[] RingByLevel = { 3, 3, 2, 2, 1, 1, 0 };

        public static List<Vec3i> WallOffsets(BlockFacing side)
        {
            List<Vec3i> offsets = new List<Vec3i>();
            for (int level = 0; level < RingByLevel.Length; level++)
            {
                int ring = RingByLevel[level];
                for (int rx = -ring; rx <= ring; rx++)
                {
                    for (int rz = -ring; rz <= ring; rz++)
                    {
                        if (Math.Max(Math.Abs(rx), Math.Abs(rz)) != ring) continue;  // border only
                        if (ring == 3 && Math.Abs(rx) == 3 && Math.Abs(rz) == 3) continue;  // skip the outer corners

                        // level 0 leaves the door position free.
                        if (level == 0 && rx == 0 && rz == 3) continue;

                        // rz - 3 puts the door cell at z 0, so the ring's centre sits three blocks
                        // behind the door.
                        offsets.Add(Rotate(rx, level, rz - 3, side));
                    }
                }
            }
            return offsets;
        }

        private static Vec3i Rotate(int x, int y, int z, BlockFacing side)
        {
            if (side == BlockFacing.SOUTH) return new Vec3i(x, y, z);
            if (side == BlockFacing.EAST) return new Vec3i(z, y, -x);
            if (side == BlockFacing.NORTH) return new Vec3i(-x, y, -z);
            return new Vec3i(-z, y, x);  // WEST
        }
    }
}
