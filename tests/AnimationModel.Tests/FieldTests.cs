using System;
using AnimationModel.Map;
using Microsoft.Xna.Framework;
using Xunit;

namespace AnimationModel.Tests
{
    /// <summary>
    /// Field on Data/map4: 4 x 4, centred at world (-2, -2); the source cell x=0, z=1 is level
    /// 6, the cell x=2, z=1 level 32 (height 16), and the cell x=3, z=0 has material 2.
    /// </summary>
    public class FieldTests : IDisposable
    {
        private readonly Game game = new Game();
        private readonly Field field;

        public FieldTests()
        {
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(game);
            game.Content.RootDirectory = "Data";
            field = new Field(graphics, game.Content, "map4");
            field.Initialize();
        }

        public void Dispose()
        {
            game.Dispose();
        }

        private static Vector3 Local(float x, float z)
        {
            return new Vector3(x - 2, 0, z - 2);
        }

        [Fact]
        public void IsOnMapExcludesTheEdges()
        {
            Assert.True(field.IsOnMap(Local(1.5f, 2.9f)));
            Assert.False(field.IsOnMap(Local(0, 1.5f)));
            Assert.False(field.IsOnMap(Local(3, 1.5f)));
            Assert.False(field.IsOnMap(Local(1.5f, 0)));
            Assert.False(field.IsOnMap(Local(1.5f, 3)));
        }

        [Fact]
        public void SourceCellsAreTransposedAndHeightsInterpolated()
        {
            // As Field's comment says: the source cell x=0, z=1 lands in heights[1, 3].
            Assert.Equal(3f, ((float[,])Harness.Get(field, "heights"))[1, 3]);

            // The cell x=2, z=1 lands at local (1, 1).
            Assert.Equal(16f, field.GetHeight(Local(1, 1)), 4);
            Assert.Equal(8f, field.GetHeight(Local(1.5f, 1)), 4);
            Assert.Equal(6f, field.GetHeight(Local(1.25f, 1.5f)), 4);

            // Data/map32 is 3 wide and 2 deep: 3 source rows of 2; the row 1 cell x=0 is level 4.
            Field narrow = new Field(new GraphicsDeviceManager(game), game.Content, "map32");
            narrow.Initialize();
            Assert.Equal(1f, narrow.GetHeight(new Vector3(0, 0, -0.5f)), 4);
        }

        [Fact]
        public void NormalsLeanDownTheSlope()
        {
            // Local (1, 1) is 16 high, (3, 1) and the rest 0: at (2, 1) the ground falls along x.
            Array vertices = (Array)Harness.Get(field, "vertices");
            Vector3 normal = (Vector3)Harness.Get(vertices.GetValue(2 + 1 * 4), "Normal");
            Assert.Equal(4 / (float)Math.Sqrt(17), normal.X, 4);
            Assert.Equal(0f, normal.Y, 4);
            Assert.Equal(1 / (float)Math.Sqrt(17), normal.Z, 4);
        }

        [Fact]
        public void AMaterialTakesAllTheWeightAndABlankBlendsByHeight()
        {
            Array vertices = (Array)Harness.Get(field, "vertices");
            Func<int, int, Vector4> weights = (x, z) => (Vector4)Harness.Get(vertices.GetValue(x + z * 4), "TextureSet");

            Assert.Equal(new Vector4 { Z = 1 }, weights(0, 0));
            Assert.Equal(new Vector4 { X = 1 }, weights(1, 0));
            // Height 16 lies between grass (12) and rock (20).
            Assert.Equal(new Vector4 { Y = 0.5f, Z = 0.5f }, weights(1, 1));
        }
    }
}
