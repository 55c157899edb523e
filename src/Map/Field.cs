using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace AnimationModel.Map
{
    /// <summary>
    /// Loads a terrain grid from content, builds one vertex per grid point and two triangles per
    /// cell, draws it, and answers on-map and ground-height queries. Initialize must run before
    /// LoadGraphicsContent and Draw, because Draw uses the buffers that Initialize builds.
    /// </summary>
    public class Field
    {
        string MapCode;
        GraphicsDeviceManager graphics;
        ContentManager content;
        // Buffers
        VertexBuffer vertexBuf;
        IndexBuffer indexBuf;
        // Effects
        Effect effect;
        // Textures
        Texture2D sandTexture;
        Texture2D grassTexture;
        Texture2D rockTexture;
        Texture2D snowTexture;

        //Position in world about center
        Vector3 mapPos;
        //Deliminates limits of the map
        Vector3 mapLoc;
        //Vertices to represent our map
        VertexMultitextured[] vertices;
        //Vertex Declaration
        VertexDeclaration vertexDec;
        //Our indices
        int[] indices;


        int width;
        int depth;

        /// <summary>
        /// A value of -1 means no material was given for that point, and the vertex then blends
        /// textures by height. Values 0 to 3 pick sand, grass, rock or snow.
        /// </summary>
        int[,] materials;
        /// <summary>
        /// Raw map levels are multiplied by bump here, so a level of 4 is stored as 2.0.
        /// </summary>
        float[,] heights;

        /// <summary>
        /// The relative distance between points along the grid in map editor
        /// </summary>
        float scale = 1.0f;
        /// <summary>
        /// The value for each level of elevation
        /// </summary>
        float bump = 0.5f;


        public Field(GraphicsDeviceManager graphics, ContentManager content, string mapCode)
        {
            this.graphics = graphics;
            this.content = content;
            this.MapCode = mapCode;
        }
        /// <summary>
        /// Initialize the map
        /// </summary>
        public void Initialize()
        {
            // The map asset is a string dictionary with the keys "width", "depth", "heights" and
            // "materials". The last two hold comma-separated values, row by row, as the façade
            // shows them: width rows of depth entries each.
            Dictionary<string, string> map = content.Load<Dictionary<string, string>>(MapCode);

            // Set the width
            width = int.Parse(map["width"]);
            // Set the depth
            depth = int.Parse(map["depth"]);

            // Set heights matrix
            heights = new float[width, depth];
            materials = new int[width, depth];


            //Seperator
            char CHAR_SEPARATOR = ',';

            //Setup heights and material matrices
            string[] s = map["heights"].Split(CHAR_SEPARATOR);
            for (int z = 0; z < width; z++)
            {
                for (int x = 0; x < depth; x++)
                {
                    // The source index x + z * depth reads row z. The value is then stored
                    // rotated, so with width = depth = 4, the source cell x=0, z=1 lands in
                    // heights[1, 3].
                    int n = int.Parse(s[x + z * depth]);
                    //Transpose 90* left so is matches façade
                    heights[z, depth - 1 - x] = n * bump;
                }
            }

            s = map["materials"].Split(CHAR_SEPARATOR);

            for (int z = 0; z < width; z++)
            {
                for (int x = 0; x < depth; x++)
                {
                    int n = 0;
                    // A blank or whitespace entry becomes -1, which sends the vertex to
                    // height-based blending. Any other text must parse as an int, or int.Parse
                    // throws.
                    if (s[x + z * depth].Trim().Length <= 0)
                    {
                        n = -1;
                    }
                    else
                    {
                        n = int.Parse(s[x + z * depth]);
                    }
                    //Transpose 90* left so matches façade
                    materials[z, depth - 1 - x] = n;
                }
            }

            //Max extent of map
            mapLoc.X = (width - 1) * scale;
            mapLoc.Z = (depth - 1) * scale;
            //Position about center
            mapPos.X = -width / 2;
            mapPos.Z = -depth / 2;

            // Vertices must be built before indices, and both after the height and material arrays
            // are filled.
            SetVertices();
            SetIndices();

        }
        /// <summary>
        /// Load the content into the map
        /// </summary>
        public void LoadGraphicsContent()
        {
            // load the textures
            grassTexture = content.Load<Texture2D>("grass");
            sandTexture = content.Load<Texture2D>("sand");
            rockTexture = content.Load<Texture2D>("rock");
            snowTexture = content.Load<Texture2D>("snow");


            // load the effect and set the parameters
            effect = content.Load<Effect>("Field");
            // The technique and parameter names must match the "Field" effect asset exactly, or
            // the lookup returns null and SetValue throws.
            effect.CurrentTechnique = effect.Techniques["Ground"];
            effect.Parameters["ENABLE_LIGHT"].SetValue(true);
            effect.Parameters["LIGHT"].SetValue(new Vector3(-0.5f, -0.5f, -1));
            effect.Parameters["AMBIENT"].SetValue(0.2f);
            effect.Parameters["Texture1"].SetValue(sandTexture);
            // The texture slots follow material order: Texture1 is material 0 and TextureSet.X, up
            // to Texture4, which is material 3 and TextureSet.W.
            effect.Parameters["Texture2"].SetValue(grassTexture);
            effect.Parameters["Texture3"].SetValue(rockTexture);
            effect.Parameters["Texture4"].SetValue(snowTexture);

            //Create Vertex Declaration
            vertexDec = new VertexDeclaration(graphics.GraphicsDevice, VertexMultitextured.VertexElements);

        }
        /// <summary>
        /// Set the vertices for the buffer
        /// </summary>
        private void SetVertices()
        {
            // Vertex index is x + z * width, and SetIndices uses the same layout. Changing one
            // without the other scrambles the mesh.
            int verticesCount = width * depth;
            vertices = new VertexMultitextured[verticesCount];

            for (int x = 0; x < width; x++)
            {
                for (int z = 0; z < depth; z++)
                {
                    //Scaled value for vector
                    Vector3 vec3;
                    vec3.X = x * scale;
                    vec3.Z = z * scale;
                    vec3.Y = heights[x, z];
                    vertices[x + z * width].Position = vec3;
                    vertices[x + z * width].Normal = new Vector3(0, 0, 1);

                    // With a divisor of 30, the textures repeat once every 30 grid points.
                    vertices[x + z * width].TextureCoordinate.X = x / 30.0f;
                    vertices[x + z * width].TextureCoordinate.Y = z / 30.0f;

                    //Texture Weights
                    switch (materials[x, z])
                    {
                        // An explicit material gives that texture a weight of 1 and leaves the
                        // others at their default of 0.
                        case 0:
                            vertices[x + z * width].TextureSet.X = 1f;
                            break;
                        case 1:
                            vertices[x + z * width].TextureSet.Y = 1f;
                            break;
                        case 2:
                            vertices[x + z * width].TextureSet.Z = 1f;
                            break;
                        case 3:
                            vertices[x + z * width].TextureSet.W = 1f;
                            break;
                        default:
                            // Each texture fades in around a centre height: sand at 0 (range 8),
                            // grass at 12, rock at 20 and snow at 30 (range 6). For height 10,
                            // only grass is non-zero (1 - 2/6 = 0.667), so it normalises to 1. For
                            // height 16, grass and rock are each 0.333, so each becomes 0.5.
                            vertices[x + z * width].TextureSet.X = MathHelper.Clamp(1 - Math.Abs(heights[x, z] - 0) / 8, 0, 1);
                            vertices[x + z * width].TextureSet.Y = MathHelper.Clamp(1 - Math.Abs(heights[x, z] - 12) / 6, 0, 1);
                            vertices[x + z * width].TextureSet.Z = MathHelper.Clamp(1 - Math.Abs(heights[x, z] - 20) / 6, 0, 1);
                            vertices[x + z * width].TextureSet.W = MathHelper.Clamp(1 - Math.Abs(heights[x, z] - 30) / 6, 0, 1);

                            // The total is 0 for heights at or below -8 and at or above 36; the
                            // weights then stay 0.
                            float total = vertices[x + z * width].TextureSet.X;
                            total += vertices[x + z * width].TextureSet.Y;
                            total += vertices[x + z * width].TextureSet.Z;
                            total += vertices[x + z * width].TextureSet.W;

                            if (total == 0)
                                total = 1;

                            //Normalize texture weights
                            vertices[x + z * width].TextureSet.X /= total;
                            vertices[x + z * width].TextureSet.Y /= total;
                            vertices[x + z * width].TextureSet.Z /= total;
                            vertices[x + z * width].TextureSet.W /= total; 
                            break;
                    }


                }


            }

            //Calculate normals
            for (int x = 1; x < width - 1; x++)
            {
                for (int z = 1; z < depth - 1; z++)
                {
                    //Vectors around
                    Vector3 vec1 = new Vector3((vertices[(x - 1) + z * width].Position.Y - vertices[(x + 1) + z * width].Position.Y) / 2, 0, 1);
                    Vector3 vec2 = new Vector3(0, (vertices[x + (z - 1) * width].Position.Y - vertices[x + (z + 1) * width].Position.Y) / 2, 1);
                    //Sum
                    vertices[x + z * width].Normal = vec1 + vec2;
                    //Normalize
                    vertices[x + z * width].Normal.Normalize();

                }
            }

            //Load into the buffer
            vertexBuf = new VertexBuffer(graphics.GraphicsDevice, VertexMultitextured.SizeInBytes * verticesCount, BufferUsage.WriteOnly);
            vertexBuf.SetData(vertices);


        }
        /// <summary>
        /// Struct to hold verticies
        /// </summary>
        struct VertexMultitextured
        {
            public Vector3 Position;
            public Vector3 Normal;
            public Vector4 TextureCoordinate;
            public Vector4 TextureSet;

            /// <summary>
            /// Position, normal, coordinate and weights take 3 + 3 + 4 + 4 floats, which is 56
            /// bytes. The element offsets below are 0, 12, 24 and 40.
            /// </summary>
            public static int SizeInBytes = (3 + 3 + 4 + 4) * sizeof(float);
            //Declaration of values in buffer
            public static VertexElement[] VertexElements = new VertexElement[]{
                //Position
                new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                //Normal
                new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
                //Coordinate
                new VertexElement(0, sizeof(float) * (3 + 3),  VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
                //Texture weights
                new VertexElement(0, sizeof(float) * (3 + 3 + 4),  VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
                

            };



        }

        /// <summary>
        /// Builds two triangles for each grid cell, with six indices per cell in the order cells
        /// are visited.
        /// </summary>
        private void SetIndices()
        {
            // A 4 x 4 grid has 3 x 3 cells, which gives 54 indices.
            int indicesCount = (width - 1) * (depth - 1) * 6;
            indices = new int[indicesCount];

            for (int x = 0; x < width - 1; x++)
            {
                for (int z = 0; z < depth - 1; z++)
                {
                    //First triangle
                    indices[(x + z * (width - 1)) * 6] = x + z * width;
                    indices[(x + z * (width - 1)) * 6 + 1] = (x + 1) + z * width;
                    indices[(x + z * (width - 1)) * 6 + 2] = (x + 1) + (z + 1) * width;

                    //Second triangle
                    indices[(x + z * (width - 1)) * 6 + 3] = x + (z + 1) * width;
                    indices[(x + z * (width - 1)) * 6 + 4] = x + z * width;
                    indices[(x + z * (width - 1)) * 6 + 5] = (x + 1) + (z + 1) * width;

                }
            }

            // Indices are 32-bit, so vertex counts above 65535 still address correctly.
            indexBuf = new IndexBuffer(graphics.GraphicsDevice, typeof(int), indicesCount, BufferUsage.WriteOnly);
            indexBuf.SetData(indices);
        }

        /// <summary>
        /// Draw the map
        /// </summary>
        /// <param name="view"></param>
        /// <param name="projection"></param>
        public void Draw(Microsoft.Xna.Framework.Matrix view, Microsoft.Xna.Framework.Matrix projection)
        {
            //Set buffers
            graphics.GraphicsDevice.VertexDeclaration = vertexDec;
            graphics.GraphicsDevice.Vertices[0].SetSource(vertexBuf, 0, VertexMultitextured.SizeInBytes);
            graphics.GraphicsDevice.Indices = indexBuf;

            // Map-local coordinates start at 0. This translation shifts them by mapPos so that
            // drawing agrees with IsOnMap and GetHeight.
            Matrix mapWorld = Matrix.CreateTranslation(mapPos);
            effect.Parameters["WORLD"].SetValue(mapWorld);

            effect.Parameters["VIEW"].SetValue(view);
            effect.Parameters["PROJ"].SetValue(projection);

            //Begin sequence of the effect
            //Begin starts at the first pass
            effect.Begin();



            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();

                //Draw the terrain
                graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertices.Length, 0, (width - 1) * (depth - 1) * 2);
                pass.End();

            }
            //Sequence of the effect ends here

            effect.End();


        }
        /// <summary>
        /// Determines whether the position is on map
        /// </summary>
        /// <param name="position">Position at the destination</param>
        /// <returns>True if the point has features, else false</returns>
        public bool IsOnMap(Vector3 position)
        {

            bool isOnMap = false;

            // The world position is moved into map-local space, where the grid runs from 0 to
            // mapLoc.
            Vector3 pos = position - this.mapPos;

            // The edges are excluded. A point exactly on the border, or at local 0, counts as off
            // the map.
            isOnMap = (pos.X > 0 && pos.X < this.mapLoc.X) && (pos.Z > 0 && pos.Z < this.mapLoc.Z);

            return isOnMap;
        }

        /// <summary>
        /// Gets the height of the land ar a given point
        /// </summary>
        /// <param name="position">The position to check</param>
        /// <returns></returns>
        public float GetHeight(Vector3 position)
        {
            float height = 0;

            Vector3 pos = position - this.mapPos;
            // The cast truncates, so local X = 2.25 with scale 1 gives cell 2 and a fraction of
            // 0.25.
            int left = (int)(pos.X / scale);
            int top = (int)(pos.Z / scale);


            //Get fractional part
            float xPercent = (pos.X % scale) / scale;
            float yPercent = (pos.Z % scale) / scale;

            // Gets the height in a 2D matrix
            float leftHeight = MathHelper.Lerp(heights[left, top], heights[left + 1, top], xPercent);
            float rightHeight = MathHelper.Lerp(heights[left, top + 1], heights[left + 1, top + 1], xPercent);

            // Interpolate between. This gets height in 3D.
            height = MathHelper.Lerp(leftHeight, rightHeight, yPercent);

            return height;
        }
    }
}
