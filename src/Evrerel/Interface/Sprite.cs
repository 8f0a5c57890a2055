/*
 * Builds one textured quad centred on the origin and spanning size. It samples the pixel rectangle
 * uv_left, uv_top, uv_width, uv_height, scaled by uvScale and normalized by ScaledUVSize, with y
 * flipped so that uv_top counts from the texture's top.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class Sprite : SpriteBase
    {
        public Sprite() { }

        public override void UpdateMesh()
        {
            var uvSize = ScaledUVSize();
            float width = uvSize.x;
            float height = uvSize.y;
			
            // A zero texture size would divide by zero in the UVs, so the existing mesh is left
            // unchanged.
            if (width == 0 || height == 0)
                return;


			if (this.meshFilter == null)
				return;
			
            var mesh = this.meshFilter.mesh;

            // Scale to proper size
            float xHalfSize = 0.5f * size.x;
            float yHalfSize = 0.5f * size.y;

            // Vertex order is bottom-left, top-left, bottom-right, top-right; the UVs below follow
            // the same order.
            mesh.vertices = new Vector3[]{
                new Vector3(-xHalfSize, -yHalfSize, 0),
                new Vector3(-xHalfSize, yHalfSize, 0),
                new Vector3(xHalfSize, -yHalfSize, 0),
                new Vector3(xHalfSize, yHalfSize, 0)
            };

            mesh.uv = new Vector2[]{
                new Vector2(uv_left * uvScale / width, 1.0f - (uv_height + uv_top) * uvScale / height),
                new Vector2(uv_left * uvScale / width, 1.0f - uv_top * uvScale / height),
                new Vector2((uv_left + uv_width) * uvScale / width, 1.0f - (uv_height + uv_top) * uvScale / height),
                new Vector2((uv_left + uv_width) * uvScale / width, 1.0f - uv_top * uvScale / height)
            };

            mesh.triangles = new int[] { 0, 1, 2, 2, 1, 3 };

            mesh.RecalculateBounds();
        }

    }
}
