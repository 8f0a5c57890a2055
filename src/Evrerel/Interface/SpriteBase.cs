using System;
using System.Globalization;
using UnityEngine;

namespace Evrerel.Interface
{
    /// base class for any sprite
    public abstract class SpriteBase : Colored
    {
        public delegate Color GetFinalColor();

        /// uv coordinates for spritesheets
        public float uv_left;
        public float uv_top;
        public float uv_width;
        public float uv_height;
        public Vector2 uv_size = Vector2.zero;

        /// optional material to assign
        public Material material;
        public Texture optionalTexture;
        public string textureName;
        public string textureFolder;

        /// texture will be chosen from 'textureName x N, currentPixelScale >= N' or 'textureName+"@"+N'
        protected MeshFilter meshFilter;
        protected MeshRenderer meshRenderer;

		protected float uvScale = 1.0f;

        protected Vector2 prevWorldSize = Vector2.zero;
        protected Vector2 prevBaseSize = Vector2.zero;

        //if sharedMaterial will work for this class' supertypes
        protected bool sharedMaterialAvailable = true;

        // delegate to get external final color
        public GetFinalColor GetSpriteFinalColorDelegate;

        // flags to remember dirty data
        private bool textureDirty;
        private bool materialDirty;



        protected SpriteBase() { }

        public override void Awake()
        {
            base.Awake();

            if (this.material != null)
            {
                this.SetMaterial(this.material);
            }

            // Inspector fields come through as empty strings; null marks "no named texture" for
            // OnLayout's reload check.
            if (this.textureFolder == string.Empty)
            {
                this.textureFolder = null;
            }

            if (this.textureName == string.Empty)
            {
                this.textureName = null;
            }

            if (this.optionalTexture != null)
            {
                this.SetTexture(this.optionalTexture);
            }
        }

        /// <summary>
        /// creates mesh filter and mesh renderer if needed
        /// </summary>
        protected void CheckMesh()
        {
            if (this.meshFilter == null)
            {
                meshFilter = this.gameObject.GetComponent<MeshFilter>();
                if (this.meshFilter == null)
                {
                    meshFilter = this.gameObject.AddComponent<MeshFilter>();
                }
            }

            if (this.meshFilter.mesh == null)
            {
                this.meshFilter.mesh = new Mesh();
            }

            if (this.meshRenderer == null)
            {
                this.meshRenderer = this.gameObject.GetComponent<MeshRenderer>();
                if (this.meshRenderer == null)
                {
                    this.meshRenderer = this.gameObject.AddComponent<MeshRenderer>();
                }
            }
        }

        /// <summary>
        /// Updates colors of all mesh vertices
        /// </summary>
        public void UpdateColors()
        {
            Color color = GetSpriteFinalColorDelegate != null ? GetSpriteFinalColorDelegate() : ColorWithFinalAlpha;
            finalColor = color;

            if (meshFilter == null || meshFilter.mesh == null)
            {
                return;
            }

            Color[] colors = new Color[meshFilter.mesh.vertexCount];
            for (int j = 0; j != colors.Length; j++)
            {
                colors[j] = finalColor;
            }

            meshFilter.mesh.colors = colors;
        }

        /// <summary>
        /// Sets the texture.
        /// </summary>
        /// <param name="folder">folder to search for sprite
        /// <see cref="System.String"/>
        /// </param>
        /// <param name="name">sprite name
        /// <see cref="System.String"/>
        /// </param>
        /// <returns>
        /// <see cref="System.Boolean"/>
        /// </returns>
        public bool SetTexture(string folder, string name)
        {
            // Once a texture is set per-instance, the material is no longer shared, so later
            // changes go to the instance copy and do not touch other sprites.
            this.sharedMaterialAvailable = false;
            CheckMesh();
            // Scaled as the parent, PixelScale may not be known yet, so the work is only marked
            // dirty and done at the next OnLayout; the call returns false.
            if (this.relativeScale == RelativeScale.as_parent)
            {
                this.SetTextureAsync(folder, name);
                return false;
            }
            else
            {
                return this.SetTextureSync(folder, name);
            }
        }

        private bool SetTextureSync(string folder, string name)
        {
            this.sharedMaterialAvailable = false;

            CheckMesh();

            //for various reasons code adds material in later searches, make assignment only when needed
            if (this.meshRenderer.material == null)
                this.meshRenderer.material = material;

            if (this.meshRenderer.material != null)
            {
                var chosenTexture = (Texture)AppropriateResource(name, folder, PixelScale, ref this.uvScale);
                this.optionalTexture = chosenTexture;
                if (chosenTexture != null)
                {
                    this.meshRenderer.material.mainTexture = chosenTexture;
                    this.UpdateMesh();
                    this.UpdateColors();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the texture.
        /// </summary>
        /// <param name="texture">texture to use. Can be null for empty sprite</param>
        public bool SetTexture(Texture texture)
        {
            this.sharedMaterialAvailable = false;

            this.optionalTexture = texture;

            CheckMesh();

            if (this.relativeScale == RelativeScale.as_parent)
            {
                this.SetTextureAsync(texture);
                return false;
            }
            else
            {
                return SetTextureSync(texture);
            }
        }

        bool SetTextureSync(Texture texture)
        {
            this.sharedMaterialAvailable = false;

            this.CheckMesh();

            //for various reasons code adds material in later searches, make assignment only when needed
            if (this.meshRenderer.material == null)
                this.meshRenderer.material = AppropriateInterfaceMaterial(material, PixelScale, ref this.uvScale);

            if (this.meshRenderer.material != null)
            {
                var chosenTexture = AppropriateInterfaceTexture(texture, PixelScale, ref this.uvScale);
                if (chosenTexture != null || texture == null)
                {
                    this.meshRenderer.material.mainTexture = chosenTexture;
                    this.UpdateMesh();
                    this.UpdateColors();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the material.
        /// </summary>
        /// <param name="material">material to use. Can be null for empty sprite</param>
        public bool SetMaterial(Material material)
        {
            this.material = material;
            if (this.relativeScale == RelativeScale.as_parent)
            {
                SetMaterialAsync(material);
                return false;
            }
            else
            {
                return SetMaterialSync(material);
            }
        }
        bool SetMaterialSync(Material material)
        {
            this.CheckMesh();
            var chosenMaterial = AppropriateInterfaceMaterial(material, PixelScale, ref this.uvScale);
            if (chosenMaterial != null || material == null)
            {
                // With no texture pending, a material swap alone clears the texture-dirty flag set
                // by SetMaterialAsync.
                if (optionalTexture == null)
                {
                    textureDirty = false;
                }
                if (sharedMaterialAvailable)
                {
                    this.meshRenderer.sharedMaterial = chosenMaterial;
                }
                else
                {
                    this.meshRenderer.material = chosenMaterial;
                }
                this.UpdateMesh();
                this.UpdateColors();

                return true;
            }

            return false;
        }

        void SetTextureAsync(string folder, string name)
        {
            this.textureDirty = true;
            this.textureName = name;
            this.textureFolder = folder;
            this.optionalTexture = null;
        }
        void SetTextureAsync(Texture texture)
        {
            this.textureDirty = true;
            this.optionalTexture = texture;
        }
        void SetMaterialAsync(Material material)
        {
            this.materialDirty = true;
            this.textureDirty  = true;
            this.material = material;
        }



      
        /// <summary>
        /// Returns the most appropriate resource from 'Folder/ origin (@ currentPixelScale)'
        /// </summary>
        /// <param name="origin">base resource to find</param>
        /// <param name="folder">folder where resource is placed, one of Textures/Interface or Texture/Interface/2x</param>
        /// <param name="currentPixelScale">current pixel scale from camera</param>
        /// <param name="scale">(out) scale of resource relative an original</param>
        /// <returns></returns>
        static UnityEngine.Object AppropriateResource(UnityEngine.Object origin, string folder, float currentPixelScale, ref float scale)
        {
            // Names shorter than 2 characters cannot carry a "@1" suffix, so they are returned
            // unchanged.
            if (origin == null || origin.name == null || origin.name.Length < 2)
                return origin;

            var desiredScale = currentPixelScale;
           
            // At density 1 or less the original asset is already the best match.
            if (desiredScale <= 1)
                return origin;

            var prefix = origin.name.Substring(0, origin.name.Length - 2);
            var suffix = origin.name.Substring(origin.name.Length - 2, 2);
            // Only assets named "...@1" take part in density lookup. For example, "btn@1" at scale
            // 2 loads "Folder/btn@2".
            if (suffix == "@1")
            {
                var resource = AppropriateResource(prefix, folder, currentPixelScale, ref scale);
                if (resource)
                {
                    return resource;
                }
            }
            return origin;
        }

        /// <summary>
        /// Returns the most appropriate resource from 'Folder/ prefix@currentPixelScale'
        /// </summary>
        /// <param name="prefix">resource name to find</param>
        /// <param name="folder">Resources subfolder where resource is placed, one of Textures/Interface or Textures/Interface/2x</param>
        /// <param name="currentPixelScale">current pixel scale from camera</param>
        /// <param name="scale">(out) scale of resource relative an original</param>
        /// <returns></returns>
        public static UnityEngine.Object AppropriateResource(string prefix, string folder, float currentPixelScale, ref float scale)
        {
            if (prefix == null)
                return null;

            var desiredScale = currentPixelScale;
            // InvariantCulture keeps "1.5" from becoming "1,5" on locales that use a decimal
            // comma.
            var desiredResource = Resources.Load(folder + "/" + prefix + "@" + desiredScale.ToString(CultureInfo.InvariantCulture));

            if (desiredResource != null)
            {
                scale = desiredScale;
                return desiredResource;
            }
            else
            {
                scale = 1;
                // Scans 1, 1.5, 2 … up to just under twice the desired scale, keeping the last hit
                // and stopping at the first at or above the desired scale. For example, desired 3
                // with only @2 and @4 present gives @4. If nothing is found, it returns null with
                // scale 1.
                for (float scaleIter = 1.0f; scaleIter < desiredScale * 2; scaleIter += 0.5f)
                {
                    var resource = Resources.Load(folder + "/" + prefix + "@" + scaleIter.ToString(CultureInfo.InvariantCulture));
                    if (resource != null)
                    {
                        scale = scaleIter;
                        desiredResource = resource;
                        if (scaleIter >= desiredScale)
                        {
                            break;
                        }
                    }
                }
            }

            return desiredResource;
        }

        /// <summary>
        /// Returns the most appropriate interface material ('Materials/Interface/2x/' @ PixelScale or 'Materials/Interface/origin')
        /// </summary>
        /// <param name="origin">base material</param>
        /// <param name="currentPixelScale">current PixelScale</param>
        /// <param name="scale">(out) created MaterialScale of the material</param>
        /// <returns></returns>
        public static Material AppropriateInterfaceMaterial(UnityEngine.Material origin, float currentPixelScale, ref float scale)
        {
            return (Material)AppropriateResource(origin, "Materials/Interface", currentPixelScale, ref scale);
        }


        /// <summary>
        /// Returns the most appropriate interface texture ('Textures/Interface/2x/' @ PixelScale or 'Textures/Interface/origin')
        /// </summary>
        /// <param name="origin">base texture</param>
        /// <param name="currentPixelScale">current PixelScale</param>
        /// <param name="scale">(out) scale of the material</param>
        /// <returns></returns>
        public static Texture AppropriateInterfaceTexture(Texture origin, float currentPixelScale, ref float scale)
        {
            return (Texture)AppropriateResource(origin, "Textures/Interface", currentPixelScale, ref scale);
        }

        private Material ActualMaterial()
        {
            if (this.meshRenderer == null)
                return null;

            return this.sharedMaterialAvailable ? this.meshRenderer.sharedMaterial : this.meshRenderer.material;
        }

        /// <summary>
        /// Gets the size of the scaled UVs.
        /// </summary>
        /// <returns>
        /// A <see cref="Vector2"/>
        /// </returns>
        public virtual Vector2 ScaledUVSize()
        {
            Vector2 localUVSize = uv_size;

            //for optimization purposes sizes of 0,0 means size is unncessary and texture size will be used
            //do not mess with empty textures and compute size because of reasons
            if (localUVSize == Vector2.zero)
            {
                var material = ActualMaterial();
                if (material != null && material.mainTexture != null)
                    return new Vector2(material.mainTexture.width, material.mainTexture.height);
            }

            // Explicit uv_size is in design pixels, so it is multiplied up to the loaded texture's
            // pixels.
            return localUVSize * uvScale;
        }



        public abstract void UpdateMesh();


		public override void OnLayout()
		{
			//take care of changed settings in runtime
			if(optionalTexture == null && textureName != null && textureFolder != null)
			{
				this.textureDirty = true;
				optionalTexture = (Texture)AppropriateResource(textureName, textureFolder, PixelScale, ref this.uvScale);
			}
	
            //update class' dirty texture or material
            if (materialDirty)
            {
                // Flags stay set on failure, so loading is retried on each layout.
                materialDirty = !SetMaterialSync(material);
            }

            if (textureDirty)
            {
                textureDirty = !SetTextureSync(optionalTexture);
            }

            Vector2 baseSize = ScaledUVSize();
			
			// Mesh rebuild only on size or texture-size change; otherwise only vertex colors are
			// refreshed, and only when the final color changed.
			if (prevWorldSize != size || prevBaseSize != baseSize)
			{
				prevWorldSize = size;
				prevBaseSize = baseSize;
				
                UpdateMesh();
                UpdateColors();
			}
			else
			{
                Color newColor = GetSpriteFinalColorDelegate != null ? GetSpriteFinalColorDelegate() : ColorWithFinalAlpha;
                bool isAlphaDifferent = finalColor != newColor;
				if (isAlphaDifferent)
				{
					UpdateColors();
				}
			}
 		}



        private Color ColorWithFinalAlpha
        {
            get
            {
                return new Color(color.r, color.g, color.b, color.a * this.FinalAlpha);
            }
        }
    }
}
