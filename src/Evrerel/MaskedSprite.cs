/*
 * Renders a nine-slice sprite as a 4x4 vertex grid. Its first UV set samples the sprite's region
 * of the main texture with fixed-size borders, and its second UV set runs 0..1 across the whole
 * sprite. SetImage loads a texture into the material's _AdditionalTex slot and then rebuilds the
 * mesh and colours. UpdateMesh needs a non-zero texel size from ScaledUVSizeMasked; otherwise it
 * leaves the mesh untouched.
 */
using UnityEngine;

/**
 * The masked sprite is like a regular sprite, but a mask is fixed by initilizing uv2.xy (0..1 inside a sprite) of each vertex.
 * The material for this node should be assigned by MaskedSprite.SetImage(string, string).
 */


namespace Evrerel
{
    namespace Interface
    {
        public class MaskedSprite : Sprite9
        {
            public MaskedSprite()
                : base()
            {
            }

            /// <summary>
            /// Eighteen triangles, two per cell of the vertex grid, where the vertex index is
            /// column*4 + row; they cover all nine cells, with the centre cell listed last.
            /// </summary>
            private static int[] triangles = new int[54]{
                0, 1, 4,  4, 1, 5,  1, 2, 5,   5, 2, 6,  2, 3, 6,   6, 3, 7,
                4, 5, 8,  8, 5, 9,  6, 7, 10, 10, 7, 11,
                8, 9, 12, 12, 9, 13, 9, 10, 13, 13,10, 14, 10, 11, 14, 14, 11, 15,
                5, 6, 9,   9, 6, 10
            };


            /// <summary>
            /// Texel size used to normalise UVs. When no region size is set it falls back to the
            /// main texture's own unscaled size; with neither it returns zero, which makes
            /// UpdateMesh return early.
            /// </summary>
            public Vector2 ScaledUVSizeMasked()
            {
                if (uv_size == Vector2.zero)
                {
                    Material material = meshRenderer.material;
                    if (material != null)
                    {
                        Texture texture = material.mainTexture;
                        if (texture != null)
                            return new Vector2(texture.width, texture.height);
                    }
                }
                
                return uv_size * uvScale;
            }
            
            /**
             * Update mesh vertices and UV based on size and border.
             */
            public override void UpdateMesh()
            {
                Vector2 fullSize = ScaledUVSizeMasked();
                float ws = fullSize.x;
                float hs = fullSize.y;
                
                if(ws == 0 || hs == 0)
    				return;

                // y0 and y3 are the outer edges around a centred origin; y1 and y2 are inset by
                // the bottom and top borders converted to pixels. The x edges follow the same
                // pattern.
                float y0 = -0.5f * size.y;
                float y1 = y0 + BorderBottom * PixelScale;
				
                float y3 = -y0;
                float y2 = y3 - BorderTop * PixelScale;
				
                float x0 = -0.5f * size.x;
                float x1 = x0 + BorderLeft * PixelScale;
				
                float x3 = -x0;
                float x2 = x3 - BorderRight * PixelScale;

                Mesh mesh = meshFilter.mesh;
                mesh.vertices = new Vector3[16]{
                    new Vector3(x0, y0, 0), new Vector3(x0, y1, 0), new Vector3(x0, y2, 0), new Vector3(x0, y3, 0), 
                    new Vector3(x1, y0, 0), new Vector3(x1, y1, 0), new Vector3(x1, y2, 0), new Vector3(x1, y3, 0), 
                    new Vector3(x2, y0, 0), new Vector3(x2, y1, 0), new Vector3(x2, y2, 0), new Vector3(x2, y3, 0), 
                    new Vector3(x3, y0, 0), new Vector3(x3, y1, 0), new Vector3(x3, y2, 0), new Vector3(x3, y3, 0), 
                };
                mesh.triangles = triangles;

                // Texture-space corners of the region and its inner border lines. The y values are
                // flipped because uv_top counts from the top of the texture while v counts from
                // the bottom. For example, ws 256, uvScale 1, uv_left 0 and uv_width 64 give p0.x
                // 0 and p3.x 0.25.
                Vector2 p0 = new Vector2(uv_left * uvScale / ws, 1 - (uv_top + uv_height) * uvScale / hs);
                Vector2 p1 = new Vector2((uv_left + BorderLeft) * uvScale / ws, 1 - (uv_top + uv_height - BorderBottom) * uvScale / hs);
                Vector2 p2 = new Vector2((uv_left + uv_width - BorderRight) * uvScale / ws, 1 - (uv_top + BorderTop) * uvScale / hs);
                Vector2 p3 = new Vector2((uv_left + uv_width) * uvScale / ws, 1 - uv_top * uvScale / hs);
                mesh.uv = new Vector2[16] {
                    p0, new Vector2(p0.x, p1.y), new Vector2(p0.x, p2.y), new Vector2(p0.x, p3.y), 
                    new Vector2(p1.x, p0.y), p1, new Vector2(p1.x, p2.y), new Vector2(p1.x, p3.y),
                    new Vector2(p2.x, p0.y), new Vector2(p2.x, p1.y), p2, new Vector2(p2.x, p3.y),
                    new Vector2(p3.x, p0.y), new Vector2(p3.x, p1.y), new Vector2(p3.x, p2.y), p3
                };

                // Vertex positions normalised over the full sprite, following the geometry rather
                // than the texture region. For example, width 100 with a 10-pixel left border puts
                // x0 at -50 and x1 at -40, so q1.x is 0.1.
                Vector2 q0 = new Vector2(0, 0), q1 = new Vector2((x1 - x0) / (x3 - x0), (y1 - y0)
                    / (y3 - y0)), q2 = new Vector2((x2 - x0) / (x3 - x0), (y2 - y0) / (y3 - y0)), q3 = 
                        new Vector2(1, 1);
                mesh.uv2 = new Vector2[16] {
                    q0, new Vector2(q0.x, q1.y), new Vector2(q0.x, q2.y), new Vector2(q0.x, q3.y), 
                    new Vector2(q1.x, q0.y), q1, new Vector2(q1.x, q2.y), new Vector2(q1.x, q3.y),
                    new Vector2(q2.x, q0.y), new Vector2(q2.x, q1.y), q2, new Vector2(q2.x, q3.y),
                    new Vector2(q3.x, q0.y), new Vector2(q3.x, q1.y), new Vector2(q3.x, q2.y), q3
                };

                // Bounds must follow the new vertices, or Unity would cull and sort using the
                // previous extent.
                mesh.RecalculateBounds();
            }

            /**
             * Set local texture located in Resources/folder_{textureName}.png
             * @param folder Texture subdirectory in Resources/*
             * @param name Texture file name in Resources/folder/*.png
             */
            public bool SetImage(string folder, string name)
            {
                if(meshRenderer == null || meshRenderer.material == null)
                {
                    UnityEngine.Debug.Log("MaskedSprite.SetImage: " + folder + " - " + name + " no mesh renderer");
                    return false;
                }
                sharedMaterialAvailable = false;
				float scaling = 0;
                // The resource is looked up by name and folder for this control's pixel scale; a
                // null result returns false before the texture slot is touched.
                Texture texture = (Texture)AppropriateResource(name, folder, base.PixelScale, ref scaling);
                if(texture == null)
                {
                    UnityEngine.Debug.Log("MaskedSprite.SetImage: " + folder + " - " + name + " is null");
                    return false;
                }
                
                // The image goes into the material's secondary texture slot; the main texture,
                // which ScaledUVSizeMasked reads, is left as it is.
                meshRenderer.material.SetTexture("_AdditionalTex", texture);
                meshRenderer.material.name = folder + name;
                UpdateMesh();
                UpdateColors();
                return true;
            }

        }
    }
}
