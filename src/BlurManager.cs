/*
 * Camera component that, after rendering, copies screenTexture into the camera's target texture
 * and overlays blurred copies of the requested rectangles. Assigning bluredRects starts or ends
 * blurring through events, or by setting begin directly when no listener is attached. OnPostRender
 * reruns the full blur when needRedraw is set or the rectangles changed, and otherwise redraws
 * from the retained buffers. Each blur crops a padded region, shrinks it by downsample, runs blur
 * passes and draws it back with the padding trimmed and intensity as alpha.
 */
using UnityEngine;

public class BlurManager : MonoBehaviour
{
  	/// <summary>
  	/// A pixel rectangle plus the alpha of its blurred overlay, 1 by default.
  	/// </summary>
  	public struct BluredRect
	{
		public float 	x;
		public float 	y;
		public float 	width;
		public float 	height;
		public float 	intensity;

		public BluredRect(float x, float y, float width, float height)
		{
			this.x 			= x;
			this.y 			= y;
			this.width 		= width;
			this.height 	= height;
			this.intensity 	= 1f;
		}

		public BluredRect(float x, float y, float width, float height, float intensity):
			this(x, y, width, height)
		{
			this.intensity = intensity;
		}
		
		/// <summary>
		/// Exact float comparison of all five fields, used to detect unchanged rectangles.
		/// </summary>
		public bool Equals(BluredRect rect)
		{
			return x == rect.x && y == rect.y && width == rect.width && height == rect.height && intensity == rect.intensity;
		}

		/// <summary>
		/// Drops intensity, so Blur and BlurLast take it as a separate argument.
		/// </summary>
		public static implicit operator Rect(BluredRect r)
		{
			return new Rect (r.x, r.y, r.width, r.height);
		}
	}

	/// <summary>
	/// SimpleBlur uses FourTapCone; StandardGauss uses shader passes 1 and 2, SgxGauss passes 3 and
	/// 4.
	/// </summary>
	public enum BlurType
	{
        StandardGauss = 0,
        SgxGauss = 1,
        SimpleBlur = 2,
    }

	public delegate void BlurManagerDelegate(BlurManager who);

	/// <summary>
	/// When a listener is attached, the setter leaves begin unchanged and the listener decides when
	/// blurring starts or stops.
	/// </summary>
	public event BlurManagerDelegate onBeginBlur;
	public event BlurManagerDelegate onEndBlur;

    public BlurType blurType = BlurType.SgxGauss;
    public Shader blurShader = null;
    public Shader screenShader = null;
	
	[Range(0, 10)] 	public int blurIterations = 3;
	[Range(1, 8)] 	public int downsample = 2;
	/// <summary>
	/// Also sets the padding: 2 * blurSize pixels on every side of a rectangle.
	/// </summary>
	public float blurSize = 3.0f;
	public float blurSpread = 0.6f;
    public bool needRedraw = true;


	Material m_BlurMaterial = null;

	protected Material blurMaterial {
		get {
			if (m_BlurMaterial == null)
			{
				m_BlurMaterial = new Material (blurShader);
			}
			return m_BlurMaterial;
		}
	}

	
	BluredRect[] lastBluredRects;
	/// <summary>
	/// Blurred textures kept between frames, one a rectangle (buffer is the one being made);
	/// released and cleared once begin turns false.
	/// </summary>
	RenderTexture buffer;
	RenderTexture[] buffers = new RenderTexture[0];
	Material m_ScreenMaterial = null;
	protected Material screenMaterial {
		get {
			if (m_ScreenMaterial == null)
			{
				m_ScreenMaterial = new Material (screenShader);
			}
			return m_ScreenMaterial;
		}
	}
	
    BluredRect[] m_bluredRects = null;
	public RenderTexture screenTexture;

    public bool begin = false;

	/// <summary>
	/// While true, new rectangles are rejected and OnPostRender draws nothing.
	/// </summary>
	public bool busy = false;

	public BluredRect[] bluredRects {
		get {
			return m_bluredRects;
		}
		set {
			if(busy) return;

			m_bluredRects = value;

			// Start is signalled only for a non-empty array while not already begun.
			if(m_bluredRects != null && m_bluredRects.Length > 0 && !begin)
			{
				if(onBeginBlur != null)
				{
					onBeginBlur(this);
				}
				else 
				{
					begin = true;
				}
			}

			// A null or empty array signals the end, but only if blurring had begun.
			if(m_bluredRects == null || m_bluredRects.Length == 0)
			{
				if(begin)
				{
					if(onEndBlur != null)
					{
						onEndBlur(this);
					}
					else
					{
						begin = false;
					}
				}
			}
		}
	}

	void Start()
	{
	}
    
    public void FourTapCone (RenderTexture source, RenderTexture dest, int iteration)
    {
        // Tap offset grows per iteration: with blurSpread 0.6, iteration 0 gives 0.5 and iteration
        // 2 gives 1.7.
        float off = 0.5f + iteration * blurSpread;
        Graphics.BlitMultiTap(source, dest, blurMaterial,
                              new Vector2(-off, -off),
                              new Vector2(-off,  off),
                              new Vector2( off,  off),
                              new Vector2( off, -off)
                              );
    }

    void OnPostRender()
    {
        // When inactive, frees the buffer and forces a full redraw on the next start.
        if(!begin) 
        {
            if(buffers.Length > 0) 
            {
                foreach (var b in buffers) RenderTexture.ReleaseTemporary(b);
                buffers = new RenderTexture[0];
                buffer = null;
                lastBluredRects = null;
                needRedraw = true;
            }
            return;
        }
        
        if(busy) return;
        if(m_bluredRects == null || m_bluredRects.Length == 0) return;
        if(needRedraw || !CheckLastBlur(m_bluredRects))
        {
            DrawBlur();
        }
		else
		{
			DrawLastBlur();
		}
    }

	void DrawLastBlur()
	{
		// Uses the target texture of the camera on this object; the screen copy goes first so the
		// overlays cover it.
		var bg = gameObject.GetComponent<Camera> ().targetTexture;
		Graphics.Blit (screenTexture, bg);
		
		for(int i = 0; i != m_bluredRects.Length; ++i) {
			buffer = buffers[i];
			BlurLast (screenTexture, bg, m_bluredRects[i], m_bluredRects[i].intensity);
		}
	}

    void DrawBlur()
    {
		var bg = gameObject.GetComponent<Camera> ().targetTexture;
		Graphics.Blit (screenTexture, bg);
		
		foreach (var b in buffers) RenderTexture.ReleaseTemporary(b);
		buffers = new RenderTexture[m_bluredRects.Length];
		for(int i = 0; i != buffers.Length; ++i) {
			buffer = null;
			Blur (screenTexture, bg, m_bluredRects[i], m_bluredRects[i].intensity);
			buffers[i] = buffer;
        }

        lastBluredRects = m_bluredRects;
    }

    bool CheckLastBlur(BluredRect[] rects) 
    {
        // A null history or different count counts as changed.
        if(lastBluredRects == null || lastBluredRects.Length != rects.Length) 
            return false;

        for(int i = 0; i != rects.Length; ++i) 
        {
            if(!rects[i].Equals(lastBluredRects[i]))
                return false;
        }

        return true;
    }

	private void BlurLast(RenderTexture source, RenderTexture destination, Rect blurRect, float intensity)
	{
		float sourceWidth = source.width;
		float sourceHeight = source.height;

		// Rounded the same way as in Blur so the crop matches the retained buffer.
		blurRect.x 			= Mathf.Round(blurRect.x);
		blurRect.y 			= Mathf.Round(blurRect.y);
		blurRect.width 		= Mathf.Round(blurRect.width);
		blurRect.height 	= Mathf.Round(blurRect.height);

		float blurAddSpace = blurSize * 2;
		// E.g. blurSize 3 gives 6 pixels of padding; a 100x50 rect becomes 112x62, and downsample
		// 2 gives a 56x31 buffer.
		Rect blurAddRect 	= new Rect(blurRect.x - blurAddSpace, blurRect.y - blurAddSpace, blurRect.width + 2 * blurAddSpace, blurRect.height + 2 * blurAddSpace);
		float blurWidth = blurAddRect.width / downsample;
		float blurHeight = blurAddRect.height / downsample;
		int roundedWidth = (int) Mathf.Ceil(blurWidth);
		int roundedHeight = (int) Mathf.Ceil(blurHeight);

        // Padding in buffer pixels, 6 / 2 = 3 here; the source rect trims 3/56 from each side
        // horizontally and 3/31 vertically.
        float normalize = blurAddSpace / downsample;



        RenderTexture.active = destination;
        GL.PushMatrix();
        // Pixel coordinates with a top-left origin, matching BluredRect.
        GL.LoadPixelMatrix(0, sourceWidth, sourceHeight, 0);

		screenMaterial.color = new Color (1, 1, 1, intensity);

		Graphics.DrawTexture (blurRect, buffer, new Rect (normalize / roundedWidth, normalize / roundedHeight, 1 - 2 * normalize / roundedWidth, 1 - 2 * normalize / roundedHeight), 0, 0, 0, 0, screenMaterial);
			
        GL.PopMatrix ();
        RenderTexture.active = null;
    }

    private void Blur(RenderTexture source, RenderTexture destination, Rect blurRect, float intensity) 
    {
        // We are using downsamples samples, so pixel step is multiple of downsamples amount
        float texelSize = 1.0f / (1.0f * downsample);
        
        float sourceWidth = source.width;
        float sourceHeight = source.height;

		float blurAddSpace = blurSize * 2;

		blurRect.x 			= Mathf.Round(blurRect.x);
		blurRect.y 			= Mathf.Round(blurRect.y);
		blurRect.width 		= Mathf.Round(blurRect.width);
		blurRect.height 	= Mathf.Round(blurRect.height);

		Rect blurAddRect 	= new Rect(blurRect.x - blurAddSpace, blurRect.y - blurAddSpace, blurRect.width + 2 * blurAddSpace, blurRect.height + 2 * blurAddSpace);
		float blurWidth 	= blurAddRect.width / downsample;
		float blurHeight 	= blurAddRect.height / downsample;
		int roundedWidth 	= (int) Mathf.Ceil(blurWidth);
		int roundedHeight 	= (int) Mathf.Ceil(blurHeight);

        RenderTextureFormat renderTextureFormat = RenderTextureFormat.Default;
        
        // Any previous buffer is returned to the pool before a new one sized to this rectangle is
        // taken.
        if(buffer != null) RenderTexture.ReleaseTemporary(buffer);
        buffer = RenderTexture.GetTemporary(roundedWidth, roundedHeight, 0, renderTextureFormat);
        buffer.filterMode = FilterMode.Bilinear;
        RenderTexture.active = buffer;
        GL.PushMatrix();
        GL.LoadPixelMatrix( 0, roundedWidth, roundedHeight, 0);

		// Normalized texture coordinates with y flipped, since textures are sampled from the
		// bottom.
		Rect r = new Rect(blurAddRect.x / sourceWidth,
		                  (sourceHeight - blurAddRect.y - blurAddRect.height) / sourceHeight,
		                  blurAddRect.width / sourceWidth,
		                  blurAddRect.height / sourceHeight);
        Graphics.DrawTexture (new Rect(0, 0, roundedWidth, roundedHeight), source, r, 0, 0, 0, 0, blurMaterial);

        GL.PopMatrix ();
        RenderTexture.active = null;
        
        // Blur the small texture
        if(blurType == BlurType.SimpleBlur)
        {
            for(int i = 0; i < blurIterations; ++i)
            {
                // Each iteration widens the kernel by one more unit on top of blurSize *
                // texelSize.
                float iterationOffs = (i*1.0f);
                blurMaterial.SetVector ("_Parameter", new Vector4 ((blurSize * texelSize) + iterationOffs, (-blurSize * texelSize) - iterationOffs, 0.0f, 0.0f));
				RenderTexture buffer2 = RenderTexture.GetTemporary(roundedWidth, roundedHeight, 0, renderTextureFormat);
                
                FourTapCone (buffer, buffer2, i);
                RenderTexture.ReleaseTemporary (buffer);
                buffer = buffer2;
            }
        }
        else
        {
	        // Pass indices shift by 2 for SgxGauss.
	        int pass = (blurType == BlurType.StandardGauss) ? 0 : 2;
	        for(int i = 0; i < blurIterations; ++i)
	        {
                float iterationOffs = (i*1.0f);
                blurMaterial.SetVector ("_Parameter", new Vector4 ((blurSize * texelSize) + iterationOffs, (-blurSize * texelSize) - iterationOffs, 0.0f, 0.0f));
                
                // vertical blur
				RenderTexture buffer2 = RenderTexture.GetTemporary (roundedWidth, roundedHeight, 0, renderTextureFormat);
	            buffer2.filterMode = FilterMode.Bilinear;
                // Each pass ping-pongs into a fresh temporary texture and returns the old one, so
                // buffer always holds the latest result.
                Graphics.Blit (buffer, buffer2, blurMaterial, 1 + pass);
                RenderTexture.ReleaseTemporary (buffer);
                buffer = buffer2;
                
                // horizontal blur
				buffer2 = RenderTexture.GetTemporary (roundedWidth, roundedHeight, 0, renderTextureFormat);
	            buffer2.filterMode = FilterMode.Bilinear;
                Graphics.Blit (buffer, buffer2, blurMaterial, 2 + pass);
                RenderTexture.ReleaseTemporary (buffer);
                buffer = buffer2;
	        }
        }
        

        // Blit the resulting texture to screen
        RenderTexture.active = destination;
        GL.PushMatrix();
        GL.LoadPixelMatrix(0, sourceWidth, sourceHeight, 0);

		screenMaterial.color = new Color (1, 1, 1, intensity);

        float normalize = (blurSize * 2) / downsample;
		// Same padding trim as BlurLast, so only the original rectangle is covered, drawn with
		// intensity as alpha.
		Graphics.DrawTexture (blurRect, buffer, new Rect (normalize / roundedWidth, normalize / roundedHeight, 1 - 2 * normalize / roundedWidth, 1 - 2 * normalize / roundedHeight), 0, 0, 0, 0, screenMaterial);
			
        GL.PopMatrix ();
        RenderTexture.active = null;
    }
}
