/*
 * Clipping panel whose rendered image is drawn through a fade shader that softens the edges, with
 * fade widths given in design units. The clipping camera clears to transparent black, so the area
 * outside the content stays fully transparent.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	/*
	 * A clipping panel with fading at the edges.
	 * Fadings should be set enough depending on resolution.
	 */
	public class FadeClippingPanel : ClippingPanel
	{
		private RenderTexture renderTexture;
		public Shader fadeShader;

		public float topFade;
		public float bottomFade;
		public float leftFade;
		public float rightFade;

		//
		// Properties
		//
		protected new Material material
        {
            get {
                if (m_Material == null && fadeShader != null)
				{
					m_Material = new Material(fadeShader);
                    m_Material.hideFlags = HideFlags.DontSave;

					// Checked once, when the material is created, so a shader without a pair of
					// fade properties leaves that pair unset.
					hasVertical = m_Material.HasProperty("_FadeTop") && m_Material.HasProperty("_FadeBottom");
					hasHorizontal = m_Material.HasProperty("_FadeLeft") && m_Material.HasProperty("_FadeRight");
				}
                return m_Material;
            }
        }

        private Material m_Material;
		private bool hasVertical;
		private bool hasHorizontal;

		public override void Awake()
		{
            base.Awake();
            clippingCamera.backgroundColor = new Color(0, 0, 0, 0);
			clippingCamera.clearFlags = CameraClearFlags.SolidColor;
		}

		//
		// Post-processing
		//
		private void OnRenderImage(RenderTexture src,
		                           RenderTexture dest)
		{
			if (material != null)
			{
				if (hasVertical)
				{
					// Fade widths are converted to fractions of the image: topFade 20 at
					// PixelScale 2 on an 800-pixel-high image gives 0.05.
					material.SetFloat("_FadeTop", topFade * PixelScale / src.height);
					material.SetFloat("_FadeBottom", bottomFade * PixelScale / src.height);
				}
				if (hasHorizontal)
				{
					material.SetFloat("_FadeLeft", leftFade * PixelScale / src.width);
					material.SetFloat("_FadeRight", rightFade * PixelScale / src.width);
				}
				Graphics.Blit(src, dest, material);
			}
			else
			{
				// Without a shader, the image is copied unchanged.
				Graphics.Blit(src, dest);
			}
		}
	}
}
