/*
 * Registers the teepee door block, its wall block and the wall's block entity under the class
 * names that block definitions refer to.
 */
using Vintagestory.API.Common;

namespace Teepee
{
    public class TeepeeModSystem : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            api.RegisterBlockClass("teepee.Teepee", typeof(BlockTeepee));
            api.RegisterBlockClass("teepee.TeepeeWall", typeof(BlockTeepeeWall));
            api.RegisterBlockEntityClass("teepee.TeepeeWall", typeof(BlockEntityTeepeeWall));
        }
    }
}
