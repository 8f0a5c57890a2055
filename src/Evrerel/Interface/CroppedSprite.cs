/*
 * Fits a texture into the control's size by choosing which centred region of it the child Sprite's
 * UV rectangle shows and by resizing that sprite, with the rule picked by CropMode. OnLayout marks
 * a crop as needed when the size or mode changes, and SetTexture marks it after a new texture. The
 * crop runs only once the renderer's material has a texture and stays pending until then.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class CroppedSprite : Control
	{
		public CropMode CropMode = CropMode.CropAll;
		CropMode LastCropMode;
		private Vector2 _prevSize = Vector2.zero;
		private float _tWidth;
		private float _tHeight;
		private string _textureFolder;
		private string _textureName;
		private Sprite _sprite;
		private Renderer _spriteRenderer;
		private bool cropRequired = true;

		public override void Awake()
		{
            base.Awake();
			_sprite = GetChild<Sprite>("Sprite");
            _sprite.uv_size = new Vector2(1, 1);
        }
				
		public override void OnLayout()
		{
			if (_prevSize != size || CropMode != LastCropMode)
			{
				cropRequired = true;
				_prevSize = size;
			}

			if (cropRequired && PrepareTextureSize())
			{
				Crop();

				cropRequired = false;
                LastCropMode = CropMode;

            }
		}

		/** prepare texture size for further cropping */
		private bool PrepareTextureSize()
		{
			if (null == _spriteRenderer)
			{
				_spriteRenderer = _sprite.GetComponent<Renderer>();
			}
			var texture = _spriteRenderer.material.mainTexture;
			if (texture != null)
			{
				_tWidth = texture.width;
				_tHeight = texture.height;
				return true;
			}

			return false;
		}

		/** set texture */
		public bool SetTexture(string folder, string name)
		{
			cropRequired = true;
			return (_sprite.SetTexture(folder, name));
		}


		/** crop sprite uv_left and uv_top to scale sprite to its size */
		private void Crop()
		{
			//crop uv and size around the center
			var ar = 0.0f;
			var ah = 0.0f;
			var or = 0.0f;
			var oh = 0.0f;
			switch (CropMode)
			{
			case CropMode.CropAll:
				{
					ar = Mathf.Min(_tWidth, size.x);
					ah = Mathf.Min(_tHeight, size.y);
					or = ar / PixelScale;
					oh = ah / PixelScale;
                
                    break;
				}
			case CropMode.CropY:
				{
					// Keeps the full width and trims the height to the aspect ratio: size 200 by
					// 100 at PixelScale 1 on a 100 by 100 texture gives a 200 by 100 sprite
					// showing the middle half of the texture's height, with uv_top 0.25 and
					// uv_height 0.5.
					var w = size.x / PixelScale;
					var h = size.y / PixelScale;
					var asr = _tWidth / _tHeight;
					or = w;
					oh = Mathf.Min(h, w / asr);
					ah = oh / or * _tWidth;
					//start with full width
					ar = _tWidth;
					
					break;
				}
			case CropMode.CropX:
				{
					var w = size.x / PixelScale;
					var h = size.y / PixelScale;
					var asr = _tWidth / _tHeight;
					oh = h;
					or = Mathf.Min(w, h * asr);
					ar = or / h * _tHeight;
					//start with full height
					ah = _tHeight;
					
					break;
				}
			case CropMode.StoreBanner:
			case CropMode.HorizontalBanner:
				{
					var w = size.x / PixelScale;
					var h = size.y / PixelScale;
					oh = h;
					or = w;
					// Scales by the larger ratio so the texture covers the whole area, and the
					// excess is trimmed equally from both sides.
					var k = Mathf.Max(h / _tHeight, w / _tWidth);
					ah = h / k;
					ar = w / k;
									
					break;
				}
			}

			_sprite.uv_top = (_tHeight - ah) / (2 * _tHeight);
			_sprite.uv_height = ah / _tHeight;
			_sprite.uv_left = (_tWidth - ar) / (2 * _tWidth);
			_sprite.uv_width = ar / _tWidth;
			_sprite.DesignSize = new Vector2(or, oh);
						
		}

        public Vector2 ImageSize
        {
            get
            {
                return _sprite.DesignSize;
            }
        }
	}
}
