using System.IO;
using BackEndXNA;

// Example of the back end's editing and saving API: builds a small level and writes it in the format the
// game reads ("V1.00", a zero byte, the payload length as a little-endian int32, then SerializeAll's bytes).
// Usage: dotnet run --project BackEndXNA/example -- CavernsOfMimas/levels/level8.lvl
public static class Program
{
    public static void Main(string[] args)
    {
        string path = args.Length > 0 ? args[0] : "levels/level8.lvl";
        PreAllocatedStorage storage = Alloc.CreateStorage();
        ExposedFunctions.MockCode(storage, 1);

        // A walled room of 24 x 12 tiles; player 1 starts at the origin, in its top-left corner.
        for (int x = 0; x <= 24; x++)
        {
            ExposedFunctions.SetTileNo(storage, x, 12, (byte)(10 + x % 8));
        }
        for (int z = 0; z < 12; z++)
        {
            ExposedFunctions.SetTileNo(storage, 24, z, (byte)(10 + z % 8));
        }
        // Push tiles: a conveyor to the right and one downwards.
        for (int x = 3; x <= 8; x++)
        {
            ExposedFunctions.SetTileNo(storage, x, 6, 2);
        }
        for (int z = 7; z <= 10; z++)
        {
            ExposedFunctions.SetTileNo(storage, 12, z, 4);
        }

        // Four gems in a row east of the start, then the exit, which opens for four gems.
        for (int i = 0; i < 4; i++)
        {
            ExposedFunctions.AddObjectInstanceAt(storage, 320 + i * 128, 64, 171, 0);
        }
        ExposedFunctions.AddObjectInstanceAt(storage, 1024, 64, 173, 0);
        // A door that opens for one gem, off the way to the exit.
        ExposedFunctions.AddObjectInstanceAt(storage, 320, 1152, 174, 0);
        // A dozen enemies in the far half of the room.
        for (int i = 0; i < 12; i++)
        {
            ExposedFunctions.AddObjectInstanceAt(storage, 1728 + (i % 4) * 320, 448 + (i / 4) * 384, 151 + i, 0);
        }
        ExposedFunctions.SetEndKeyCount(storage, 4);

        byte[] payload = new byte[4194304];
        int length = ExposedFunctions.SerializeAll(storage, payload);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write(new byte[] { (byte)'V', (byte)'1', (byte)'.', (byte)'0', (byte)'0', 0 });
            writer.Write(length);
            writer.Write(payload, 0, length);
        }
    }
}
