/*
 * Builds a 4 by 4 grid of vertices so that the corner cells keep their pixel size while the edge
 * and centre cells stretch with size. Geometry borders are pixels multiplied by PixelScale. UV
 * borders are pixels multiplied by uvScale and divided by the scaled texture size, with y flipped
 * as in the other sprites. Each UpdateMesh rebuilds the vertices, UVs and triangles whole.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    /// this class is an nine-part sprite to
    /// be scaled while preserving borders unchanged
    public class Sprite9 : SpriteBase
    {
        /// <summary>
        /// Nine cells of two triangles each. A vertex index is column * 4 + row, with columns
        /// running left to right and rows bottom to top; the centre cell (5, 6, 9, 10) comes last.
        /// </summary>
        private static int[] triangles = new int[] {
			 0,  1,  4,   4,  1,  5,    1,  2,  5,    5,  2,  6,    2,  3,  6,    6,  3,  7,
			 4,  5,  8,   8,  5,  9,    6,  7, 10,   10,  7, 11,    8,  9, 12,   12,  9, 13,
			 9, 10, 13,   13, 10, 14,   10, 11, 14,   14, 11, 15,    5,  6,  9,    9,  6, 10
		};

		/// <summary>
		/// Border widths in texture pixels, applied both to the quad (times PixelScale) and to the
		/// UV rectangle (times uvScale).
		/// </summary>
		public float BorderLeft   = 0.0f;
		public float BorderRight  = 0.0f;
		public float BorderTop    = 0.0f;
		public float BorderBottom = 0.0f;
        
        public Sprite9() { }

        public override void UpdateMesh()
        {
            var uvSize = ScaledUVSize();
            float width = uvSize.x;
            float height = uvSize.y;

            if (width == 0 || height == 0)
            {
                Debug.Log("sprite9:" + this.gameObject.name + " zero size texture");
                return;
            }

			// Scale to proper size
			float bottom = -0.5f*size.y;
			float midBottom = bottom + BorderBottom*PixelScale;
			float top = -bottom;
			float midTop = top - BorderTop*PixelScale;

			float left = -0.5f*size.x;
			float midLeft = left + BorderLeft*PixelScale;
			float right = -left;
			float midRight = right - BorderRight*PixelScale;

			
			Mesh mesh = this.meshFilter.mesh;
		
			//vertices
			mesh.vertices = new Vector3[]{
				new Vector3( left,     bottom,    0.0f),
				new Vector3( left,     midBottom, 0.0f),
				new Vector3( left,     midTop,    0.0f),
				new Vector3( left,     top,       0.0f),
				
				new Vector3( midLeft,  bottom,    0.0f),
				new Vector3( midLeft,  midBottom, 0.0f),
				new Vector3( midLeft,  midTop,    0.0f),
				new Vector3( midLeft,  top,       0.0f),
				
				new Vector3( midRight, bottom,    0.0f),
				new Vector3( midRight, midBottom, 0.0f),
				new Vector3( midRight, midTop,    0.0f),
				new Vector3( midRight, top,       0.0f),
				
				new Vector3( right,    bottom,    0.0f),
				new Vector3( right,    midBottom, 0.0f),
				new Vector3( right,    midTop,    0.0f),
				new Vector3( right,    top,       0.0f)
			};
	
			//UVs
			Vector2 vUVs = new Vector2(   uv_left * uvScale                       / width, 1.0f - (uv_top + uv_height) * uvScale / height);
			// vUVs is the bottom-left corner and vUVr the top-right. vUVm's x and y are the left
			// and bottom border lines, and vUVl's x and y are the right and top border lines.
			Vector2 vUVm = new Vector2(  (uv_left + BorderLeft ) * uvScale        / width, 1.0f - (uv_top + uv_height - BorderBottom) * uvScale / height);
			Vector2 vUVl = new Vector2(  (uv_left + uv_width - BorderRight) * uvScale / width, 1.0f - (uv_top + BorderTop) * uvScale / height);
			Vector2 vUVr = new Vector2(  (uv_left + uv_width) * uvScale            / width, 1.0f - uv_top * uvScale / height);

			// Each UV takes its x from its column's vector and its y from its row's vector,
			// matching the vertex grid order.
			mesh.uv = new Vector2[] {
				vUVs,                                      new Vector2(vUVs.x,  vUVm.y), new Vector2(vUVs.x,  vUVl.y), new Vector2(vUVs.x,  vUVr.y),
				new Vector2(vUVm.x, vUVs.y), new Vector2(vUVm.x,  vUVm.y), new Vector2(vUVm.x,  vUVl.y), new Vector2(vUVm.x,  vUVr.y),
				new Vector2(vUVl.x, vUVs.y), new Vector2(vUVl.x,  vUVm.y), new Vector2(vUVl.x,  vUVl.y), new Vector2(vUVl.x,  vUVr.y),
				new Vector2(vUVr.x, vUVs.y), new Vector2(vUVr.x,  vUVm.y), new Vector2(vUVr.x,  vUVl.y), vUVr
			};

			mesh.triangles = triangles;

			mesh.RecalculateBounds();
		}

    }
}
