// STAND-IN, not the game's shaders: the content pipeline cannot compile .fx files here (MGFXC needs Wine), so
// the game's build runs this MSBuild task to write the three effects that Game1 loads as .xnb files. Each one
// declares exactly the parameters Game1 sets and carries no shader code, so its pass keeps SpriteBatch's own
// shaders and sprites are drawn unlit.
using System.IO;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class EffectStub : Task
{
    [Required]
    public string OutputDir { get; set; }

    const byte Scalar = 0, VectorClass = 1, MatrixClass = 2, ObjectClass = 3;
    const byte Int32Type = 2, SingleType = 3, Texture2DType = 7;

    public override bool Execute()
    {
        object[] texture(string name) => new object[] { ObjectClass, Texture2DType, name, 1, 1, 0 };
        object[] floats(string name, byte cls, int rows, int columns, int elements = 0) => new object[] { cls, SingleType, name, rows, columns, elements };
        object[] integer(string name) => new object[] { Scalar, Int32Type, name, 1, 1, 0 };
        object[] matrix = floats("MatrixTransform", MatrixClass, 4, 4);

        Write("Content/Shaders/simpleShadeEffect.xnb", 1, texture("ScreenColTex"), texture("ScreenNHTex"),
            floats("WidthParam", VectorClass, 1, 2), floats("HeightParam", VectorClass, 1, 2),
            floats("LightPosition", VectorClass, 1, 3), floats("FadeColor", VectorClass, 1, 3));
        Write("HiDefGameContent/MultiTextureMultiTarget.xnb", 2, texture("ScreenColTex"), texture("ScreenNHTex"), matrix);
        Write("HiDefGameContent/superHiDefShadeEffect.xnb", 3, integer("lightLevel"), integer("LightCount"),
            integer("nhLightCount"), matrix, texture("ScreenColTex"), texture("ScreenNHTex"),
            floats("nhLightPositions", VectorClass, 1, 3, 30), floats("nhLightColours", VectorClass, 1, 4, 30),
            floats("LightPositions", VectorClass, 1, 3, 2), floats("FadeColor", VectorClass, 1, 3));
        return true;
    }

    void Write(string relativePath, int effectKey, params object[][] parameters)
    {
        var mgfx = new MemoryStream();
        var w = new BinaryWriter(mgfx);
        w.Write(0x5846474D);
        w.Write((byte)10);
        w.Write((byte)0);
        w.Write(effectKey);
        w.Write(0);
        w.Write(0);
        w.Write(parameters.Length);
        foreach (object[] p in parameters)
        {
            WriteParameter(w, p, (string)p[2], (int)p[5]);
        }
        w.Write(1);
        w.Write("Technique1");
        w.Write(0);
        w.Write(1);
        w.Write("Pass1");
        w.Write(0);
        w.Write(-1);
        w.Write(-1);
        w.Write(false);
        w.Write(false);
        w.Write(false);
        w.Write(0x5846474D);
        byte[] effect = mgfx.ToArray();

        var xnb = new MemoryStream();
        var x = new BinaryWriter(xnb);
        x.Write(new byte[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', 5, 0 });
        x.Write(0);
        x.Write((byte)1); // counts below 128 are one byte in 7-bit encoding
        x.Write("Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework");
        x.Write(0);
        x.Write((byte)0);
        x.Write((byte)1);
        x.Write(effect.Length);
        x.Write(effect);
        x.Seek(6, SeekOrigin.Begin);
        x.Write((int)xnb.Length);

        string path = Path.Combine(OutputDir, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, xnb.ToArray());
    }

    static void WriteParameter(BinaryWriter w, object[] p, string name, int elements)
    {
        byte cls = (byte)p[0], type = (byte)p[1];
        int rows = (int)p[3], columns = (int)p[4];
        w.Write(cls);
        w.Write(type);
        w.Write(name);
        w.Write("");
        w.Write(0);
        w.Write((byte)rows);
        w.Write((byte)columns);
        w.Write(elements);
        for (int i = 0; i < elements; i++)
        {
            WriteParameter(w, p, "", 0);
        }
        w.Write(0);
        // Every non-texture parameter that is not an array starts at zero here, whereas an effect
        // that MGFXC compiles from an .fx file starts each parameter from the initial value given
        // in that file.
        if (elements == 0 && type != Texture2DType)
        {
            for (int i = 0; i < rows * columns; i++)
            {
                w.Write(0f);
            }
        }
    }
}
