/*
 * Tile size and tile-map size; 63 × 63 matches Alloc's 3969 tile slots.
 */
namespace BackEndXNA
{
    public class TileStats
    {
        public static int Tile_Width = 128;
        public static int Tile_Height = 128;
        public static int TileMap_Width = 63;
        public static int TileMap_Height = 63;
    }

    

}
