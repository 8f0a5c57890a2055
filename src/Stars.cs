/*
 * Builds, only when no MeshFilter exists, one mesh of N star quads whose four vertices share a
 * centre inside a sphere of radius up to R2. The corner offsets, scaled by star size, travel in
 * uv2. Each frame it pushes shader parameters, including a time value split into integer and
 * fractional parts.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Evrerel;
using Evrerel.MathLib;

public class Stars : MonoBehaviour
{
    private Renderer meshRenderer;
    private MeshFilter meshFilter;

    private int N = 5000;
    private float R1 = 1000.0f;
    private float R2 = 2000.0f;

    private float scale = 20.0f;

    private Vector2[] uvTemplate = new Vector2[4]
    {
        new Vector2(0,0),
        new Vector2(0,1),
        new Vector2(1,0),
        new Vector2(1,1)
    };

    /// <summary>
    /// The atlas holds 2 columns by 4 rows of star pictures.
    /// </summary>
    private Vector2 uvSize = new Vector2(1.0f / 2.0f, 1.0f / 4.0f);

    private Vector2[] normalsTemplate = new Vector2[4] 
    {
        new Vector2(-1,-1),
        new Vector2(-1,1),
        new Vector2(1,-1),
        new Vector2(1,1)
    };

    private int[] indicesTemplate =
    {
        0, 1, 2,
        2, 1, 3
    };

    // Use this for initialization
    void Start()
    {
        meshRenderer = gameObject.GetComponent<Renderer>();
        // An existing MeshFilter keeps its mesh, and no stars are generated.
        meshFilter = gameObject.GetComponent<MeshFilter>();

        if (meshFilter == null)
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
            meshFilter.mesh = new Mesh();

            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<Vector2> normals = new List<Vector2>();
            List<int> triangles = new List<int>();
            for (int i = 0; i != N; i++)
            {
                Vector3 pos = UnityEngine.Random.insideUnitSphere * UnityEngine.Random.Range(R1, R2);
                // The integer Range excludes the upper bound, so picIndex runs from 0 to 7.
                int picIndex =  UnityEngine.Random.Range(0, 8);
                // r⁴ falls below 0.2 for r under about 0.669, so roughly two thirds of the stars
                // get the minimum size 0.2.
                float scale = Mathf.Clamp(Mathf.Pow(UnityEngine.Random.Range(0.0f, 1.0f), 4.0f), 0.2f, 1.0f);

                for (int j = 0; j != 4; j++)
                {
                    vertices.Add(pos);
                    // Column is picIndex/4 and row is 3 − picIndex%4. Example: picIndex 5 gives
                    // column 1 and row 2, so u spans 0.5–1 and v spans 0.5–0.75.
                    Vector2 _uv = new Vector2(uvSize.x * (uvTemplate[j].x + picIndex / 4), uvSize.y * (uvTemplate[j].y + 3 - picIndex % 4));
                    uv.Add(_uv);
                    normals.Add(normalsTemplate[j] * scale);
                }

                for (int j = 0; j != indicesTemplate.Length; j++)
                    triangles.Add(indicesTemplate[j] + (vertices.Count / 4 - 1) * 4);
            }

            meshFilter.mesh.vertices = vertices.ToArray();
            meshFilter.mesh.uv = uv.ToArray();
            meshFilter.mesh.uv2 = normals.ToArray();
            meshFilter.mesh.triangles = triangles.ToArray();

            meshFilter.mesh.RecalculateBounds();
        }

        meshRenderer.material.EnableKeyword("TWINKLE_ON");

        LoadTextures();
    }

    public void LoadTextures()
    {
        Texture2D texture = TextureProvider.Instance().GetMipMapedTexture("Textures/Stars/Main/");
        meshRenderer.material.mainTexture = texture;
    }

    // Update is called once per frame
    void Update()
    {
        // Renderer.material gives this renderer its own material instance, which receives these
        // values every frame.
        meshRenderer.material.SetFloat("_Scale", scale * Utils.PixelScale(1));
        meshRenderer.material.SetFloat("_Alpha", 1.0f);
        meshRenderer.material.SetColor("_Color", Color.white);
        meshRenderer.material.SetFloat("_MinRadius", 4.0f * Utils.PixelScale(1));
        meshRenderer.material.SetFloat("_MaxRadius", 32.0f * Utils.PixelScale(1));
        meshRenderer.material.SetVector("_CameraPos", Vector3.zero);
        // Real time is folded through MathEx.Remainder and an absolute value, then offset by 1.
        // Its integer part and fraction go to the shader separately.
        float t = (float)Math.Abs(MathEx.Remainder(Time.realtimeSinceStartup * 2d, 20d) - 10d) + 1;
        int texIndex1 = Mathf.FloorToInt(t);
        float part = t - texIndex1;
        meshRenderer.material.SetFloat("_IntTime", texIndex1);
        meshRenderer.material.SetFloat("_FracTime", part);
    }

}
