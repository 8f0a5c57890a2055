/*
 * Runs a scrollable wheel whose vertical position scrolls a texture on a single quad. OnBegin
 * stops any motion, and OnMove and OnSlide move sliderPos by the pointer delta while estimating a
 * velocity. After release, Update advances the position every frame according to physicsType,
 * optionally snapping to multiples of discretization. Each change of position or speed is drawn by
 * SetUV, which offsets the first UV set by the position and shifts into a blur column chosen from
 * the speed. Changes are reported through OnChanged. UpdateMesh builds the quad and sets the
 * texture size that SetUV needs.
 */
using Evrerel.MathLib;
using System;
using UnityEngine;


namespace Evrerel.Interface
{
    public class Spinner : SpriteBase
    {
        public enum PhysicsType
        {
            INFINITE_INNERTION,
			SLOWDOWN,
            /// control reacts immidiately only
            NO_INNERTION
        }

        /// <summary>
        /// Deceleration in units per second squared. Update uses it for the decay and
        /// InertionTarget uses it for the stopping distance.
        /// </summary>
        private const double sliderSlowdown = 600.0;
        /// <summary>
        /// Cap on the fling speed estimated in OnSlide.
        /// </summary>
        private const double MaxSpeed = 1000.0;
        /// <summary>
        /// In SLOWDOWN mode, speeds at or below this end free coasting; Update then either creeps
        /// to a snap point or stops.
        /// </summary>
        private const double MinSpeed = 100.0;
        /// <summary>
        /// Speeds at or below this count as stopped in InertionTarget. While creeping to a snap
        /// point, Update sets the speed to exactly this size, which keeps its sign for rounding but
        /// adds no stopping distance.
        /// </summary>
        private const double ZeroSpeed = 0.0039062500;

        public delegate void OnSpinnerDelegate(Spinner who, double pos, double deltaPos);

        public OnSpinnerDelegate OnChanged;
        /// <summary>
        /// Vertical period in pixels after which the scrolled texture repeats; SetUV wraps the
        /// position by it.
        /// </summary>
        public float repeat_height = 80f;

        /// <summary>
        /// Maximum number of uv_width columns to the left of the main frame that SetUV may shift
        /// into as speed grows; 0 disables the shift.
        /// </summary>
        public int uv_blur_levels = 0;
		/// <summary>
		/// Pixel rectangle sampled by the second UV set; unlike the first set, it does not move
		/// with the position.
		/// </summary>
		public float back_uv_width = 48f;
		public float back_uv_height = 640f;
		public float back_uv_left = 0f;
		public float back_uv_top = 0f;
		
		/// <summary>
		/// Pixel insets, multiplied by PixelScale in UpdateMesh, that pull the quad in from the
		/// left and bottom (min) and from the right and top (max).
		/// </summary>
		public Vector2 insetMin = Vector3.zero;
		public Vector2 insetMax = Vector3.zero;
		
        /// size of current texture (need it for uv calculation)
        private float texWidth;
        /// <summary>
        /// Set from ScaledUVSize in UpdateMesh. SetUV divides by texWidth and texHeight, so its UVs
        /// are meaningful only after UpdateMesh has found a non-zero size.
        /// </summary>
        private float texHeight;

        private Vector3[] vertices = new Vector3[4];
        /// <summary>
        /// Two triangles over vertices ordered bottom-left, bottom-right, top-left, top-right.
        /// </summary>
        private int[] triIndices = new int[] { 0, 1, 2, 3, 2, 1 };
        private Vector2[] UVs = new Vector2[4];
        private Vector2[] UV2s = new Vector2[4];

        /// largest position slider can reach
        public double maximalPos = double.PositiveInfinity;
        /// smallest position slider can reach
        public double minimalPos = double.NegativeInfinity;
        
		// control::slider's position dynamics
        public double sliderPos;
		[HideInInspector]
        public double sliderSpeed;
        public PhysicsType physicsType = PhysicsType.SLOWDOWN;
        
		// snap to possible values
        public double discretization = 0.0;

		// time of last touch
        private double releaseTime;
		// previous value to handle stop 
        private double prevSliderSpeed;
        /// <summary>
        /// Overwritten at the end of every Update, so Continue restores the position from the
        /// latest frame, while prevSliderSpeed keeps the value saved by Stop.
        /// </summary>
        private double prevSliderPos;


        public override void OnBegin(Vector2 pos)
        {
            // Touching the wheel halts it at once and snaps it to its inertia target.
            this.Stop();
        }

        public override void OnMove(Vector2 pos, Vector2 deltaPos)
        {
            OnSlide(pos, deltaPos, Time.deltaTime);
        }

        public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
        {
            // The pixel delta is converted to units, and only its y component moves the wheel.
            Vector2 unitDelta = deltaPos / PixelScale;

            /// constrain with degree limits
            double clampedPos = MathEx.clamp(sliderPos + unitDelta.y, minimalPos, maximalPos);
            // The delta actually applied after clamping; it is zero when the wheel is pinned at a
            // limit.
            double appliedDelta = clampedPos - sliderPos;
            sliderPos = clampedPos;

            // Zero movement or zero time keeps the speed from the last slide, unless more than 0.1
            // s has passed since then. Pausing before release therefore drops the fling, while a
            // single motionless frame does not. Example: 12 units in 0.02 s gives 600; 30 units in
            // 0.02 s gives 1500, which is capped to 1000.
            if (appliedDelta != 0.0 && deltaTime != 0f)
            {
                /// speed is limited to avoid overshooting
                sliderSpeed = MathEx.clamp(appliedDelta / deltaTime, -MaxSpeed, MaxSpeed);
            }
            else if (Time.time > releaseTime + 0.1f)
            {
                sliderSpeed = 0.0;
            }

            releaseTime = Time.time;
            SetUV();

            if (OnChanged != null)
            {
                OnChanged(this, sliderPos, appliedDelta);
            }
        }

        public override bool IsScrollable()
        {
            return true;
        }

        /// <summary>
        /// Fills the UV.
        /// </summary>
        static void FillUV(Vector2[] uvs, float uv_left_, float uv_top_, float uv_width_, float uv_height_, float ww, float hh)
        {
            // Converts a pixel rectangle measured from the texture's top-left into normalized UVs
            // with y flipped. Corners come out as bottom-left, bottom-right, top-left, top-right
            // to match the vertex order.
            uvs[0] = new Vector2(uv_left_ / ww, 1.0f - (uv_height_ + uv_top_) / hh);
            uvs[1] = new Vector2((uv_left_ + uv_width_) / ww, 1.0f - (uv_height_ + uv_top_) / hh);
            uvs[2] = new Vector2(uv_left_ / ww, 1.0f - uv_top_ / hh);
            uvs[3] = new Vector2((uv_left_ + uv_width_) / ww, 1.0f - uv_top_ / hh);
        }

        private double InertionTarget()
        {
            double pos = sliderPos;

            // Projects where the wheel would coast to at constant deceleration, v*|v|/(2*600).
            // Example: speed 300 gives 90000/1200 = 75 units ahead, and -300 gives 75 units back.
            // The other physics types start from the current position.
            if (Math.Abs(sliderSpeed) > ZeroSpeed && physicsType == PhysicsType.SLOWDOWN)
            {
                pos = MathEx.clamp(pos + sliderSpeed * Math.Abs(sliderSpeed) / (2.0 * sliderSlowdown), minimalPos, maximalPos);
            }

            if (discretization == 0.0)
            {
                return pos;
            }

            // Within 0.1 of a step from a grid point, the target is that point; otherwise it is
            // the next point in the direction of motion. Example with discretization 10: 40.5
            // gives 40, 49.5 gives 50, and 43 gives 50 for positive speed and 40 otherwise.
            double N = pos / discretization;
            int N0 = (int)Math.Floor(N);
            if (N - N0 < 0.1)
            {
                return N0 * discretization;
            }
            if (N0 + 1 - N < 0.1)
            {
                return (N0 + 1) * discretization;
            }
            int target = sliderSpeed > 0.0 ? N0 + 1 : N0;
            return target * discretization;
        }

		/// zeroing speed and remember value for potential Continue
		public void Stop()
		{
			prevSliderSpeed = sliderSpeed;
			prevSliderPos   = sliderPos;
			sliderSpeed     = 0.0;
			// The speed is zeroed before InertionTarget runs, so the snap adds no stopping
			// distance and, between grid points, goes to the lower one.
			sliderPos = InertionTarget();
			SetUV();

			if (OnChanged != null)
			{
				OnChanged(this, sliderPos, 0.0);
			}
		}

        /// restores speed and pos before potential latest stop
        public void Continue()
        {
            // Restoring the saved speed lets Update resume coasting from it on the next frame.
            sliderSpeed = prevSliderSpeed;
            sliderPos   = prevSliderPos;
            SetUV();
            
            if (OnChanged != null)
            {
                OnChanged(this, sliderPos, 0.0);
            }
        }

        void Update()
        {
            // Physics runs only while the pointer is not scrolling this wheel; during a drag,
            // OnSlide owns the position.
            if (MouseManager.ScrolledControl != this)
            {
                double prevPos = sliderPos;
                double prevSpeed = sliderSpeed;

                if (physicsType == PhysicsType.SLOWDOWN)
                {
                    // Above MinSpeed, the speed decays by 600 per second and the position advances
                    // by the average of the old and new speeds. Example at 60 fps: 900 becomes 890
                    // and the position moves by 895/60, about 14.9.
                    if (Math.Abs(sliderSpeed) > MinSpeed)
                    {
                        sliderSpeed = (
                            Math.Sign(sliderSpeed) 
                            * Math.Max(Math.Abs(sliderSpeed) - sliderSlowdown * Time.deltaTime, 0.0)
                        );

                        /// average speed
                        sliderPos = MathEx.clamp(
                            sliderPos + (0.5 * (sliderSpeed + prevSpeed)) * Time.deltaTime, 
                            minimalPos,
                            maximalPos
                        );
                    }
                    else if (discretization > 0.0)
                    {
                        /// close to zero speed
                        double target = InertionTarget();
                        // Below MinSpeed, the wheel creeps toward the snap point by a tenth of the
                        // remaining distance, kept between 0.5 and MinSpeed times the frame time.
                        // Example at 60 fps: 20 units left gives a step of 1.67, and 3 units left
                        // gives 0.5.
                        double delta = target - sliderPos;
                        /// change only if delta is large enough
                        /// due to floating point precision can show not a zero in some cases when value is actually zero
                        /// so add this additional delta check
                        if ((float)delta != 0)
                        {
                            double sign = Math.Sign(delta);
                            sliderSpeed = sign * ZeroSpeed;
                            // step is proportional to the distance
                            sliderPos = MathEx.clamp(sliderPos + sign * Math.Max(0.5, Math.Min(MinSpeed * Time.deltaTime, Math.Abs(delta) / 10.0)),
                                                    minimalPos,
                                                    maximalPos);

                            /// prevent overshoot
                            if ((prevPos <= target && sliderPos >= target) ||
                                (prevPos >= target && sliderPos <= target))
                            {
                                sliderPos = target;
                                sliderSpeed = 0.0;
                            }
                        }
                        else
                        {
                            sliderPos = target;
                            sliderSpeed = 0.0;
                        }
                    }
                    else
                    {
                        // Without discretization, the wheel simply stops where it is once it drops
                        // below MinSpeed.
                        sliderSpeed = 0.0;
                    }
                }
                else if (physicsType == PhysicsType.NO_INNERTION)
                {
                    sliderSpeed = 0.0; 
                }
                else // INFINITE_INNERTION
                {
                    // Constant speed with no decay; reaching either limit clamps the position and
                    // stops the wheel.
                    sliderPos = prevPos + sliderSpeed * Time.deltaTime;
                    if (sliderPos > maximalPos || sliderPos < minimalPos)
                    {
                        sliderPos = MathEx.clamp(sliderPos, minimalPos, maximalPos);
                        sliderSpeed = 0.0f;
                    }
                }

                // Speed is compared too, because the blur column chosen in SetUV depends on it.
                if (sliderPos != prevPos || sliderSpeed != prevSpeed)
                {
                    SetUV();
                }

                if (OnChanged != null && sliderPos != prevPos)
                {
                    OnChanged(this, sliderPos, sliderPos - prevPos);
                }
            }

            prevSliderPos = sliderPos;
        }

        private void SetUV()
        {
            float adjX = 0.0f;
            if (uv_blur_levels > 0)
            {
                // Speed bands: below -400 picks 4, from -400 up to -100 picks 3, from -100 up to
                // 100 picks 0, from 100 up to 400 picks 1, and 400 or more picks 2. The pick,
                // capped at uv_blur_levels, is the number of uv_width columns the sample moves
                // left. Example: speed 250 with uv_blur_levels 1 moves one column.
                int[] border = new int[] { -400, -100, 100, 400 };
                int[] value = new int[] { 4, 3, 0, 1, 2 };

                int i = 0;
                for (; i < border.Length; ++i)
                {
                    if (sliderSpeed < border[i])
                    {
                        break;
                    }
                }
                adjX = -Math.Min(value[i], uv_blur_levels) * uv_width;
            }

            // The position, rounded by WholePixel, is wrapped by repeat_height and added to
            // uv_top, which scrolls the sampled rectangle vertically.
            float adjY = (float)MathEx.Remainder(this.WholePixel(this.sliderPos), this.repeat_height);
            FillUV(UVs, (uv_left + adjX) * uvScale, (uv_top + adjY) * uvScale, uv_width * uvScale, uv_height * uvScale, texWidth, texHeight);
            FillUV(UV2s, back_uv_left * uvScale, back_uv_top * uvScale, back_uv_width * uvScale, back_uv_height * uvScale, texWidth, texHeight);

            meshFilter.mesh.uv = UVs;
            meshFilter.mesh.uv2 = UV2s;
        }

        public override void UpdateMesh()
        {
            // The texture is read here only to confirm that one is assigned; the sizes come from
            // ScaledUVSize.
            Texture texture = this.meshRenderer.sharedMaterial.mainTexture;
            if (null == texture)
            {
                Debug.Log("spinner:" + this.gameObject.name + " no _MainTex_ texture");
                return;
            }

            var uvSize = ScaledUVSize();
            texWidth = uvSize.x;
            texHeight = uvSize.y;

            if (texWidth == 0 || texHeight == 0)
            {
                Debug.Log("spinner:" + this.gameObject.name + " zero size texture");
                return;
            }


            // Scale to proper size
            float semiWidth = .5f * size.x;
            float semiHeight = .5f * size.y;

            // Insets are given in pixels and scaled by PixelScale, like the other sizes.
            float xLeft = -semiWidth + insetMin.x * PixelScale;
            float xRight = semiWidth - insetMax.x * PixelScale;
            float yBottom = -semiHeight + insetMin.y * PixelScale;
            float yTop = semiHeight - insetMax.y * PixelScale;
            
            //vertices
            vertices[0] = new Vector3(xLeft, yBottom, 0f);
            vertices[1] = new Vector3(xRight, yBottom, 0f);
            vertices[2] = new Vector3(xLeft, yTop, 0f);
            vertices[3] = new Vector3(xRight, yTop, 0f);

            Mesh mesh = meshFilter.mesh;
            mesh.vertices = vertices;
            mesh.triangles = triIndices;
            
            // UVs are refilled here so that a new texture size takes effect together with the new
            // vertices.
            SetUV();
            
            mesh.RecalculateBounds();
        }

    }
}
