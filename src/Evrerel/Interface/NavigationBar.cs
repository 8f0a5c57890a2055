/*
 * Builds a bar from up to three prefabs, which ForceInit instantiates once as children. On each
 * layout the left control is pinned to the min side and the right one to the max side. The centre
 * control is stretched between them. Side widths are converted into this bar's pixel scale. The
 * centre borders are rebuilt from margins captured at init, so repeated layouts do not add up.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    /*
    * Prefab composed of ordinary controls
    * Stretch each control from the anchor to 
    * prevent overlapping of the neighbor control
    */
    public class NavigationBar : Control
    {	
        #region Internal Properties
        public GameObject leftObject = null;
        public GameObject centerObject = null;
        public GameObject rightObject = null;

        private Control LeftControl = null;
        private Control CenterControl = null;
        /// <summary>
        /// Set when the centre instance is a SpriteText; OnLayout then gives it equal borders on
        /// both sides.
        /// </summary>
        private bool    isCenterText = false;
        private Control RightControl = null;
        /// <summary>
        /// Centre margins as authored in the prefab; OnLayout adds the side widths to these rather
        /// than to the current borders, which it overwrites.
        /// </summary>
        private Vector2 originalCenterMinBorder = Vector2.zero;
        private Vector2 originalCenterMaxBorder = Vector2.zero;

        private bool initDone = false;
        #endregion
        #region Public Methods

        public NavigationBar()
            : base()
        {

        }

        public override void Awake()
        {
            base.Awake();

            ForceInit();
        }

        /// <summary>
        /// Public so callers can build the children before Awake runs; initDone turns later calls,
        /// including the one from Awake, into no-ops.
        /// </summary>
        public void ForceInit() 
        {
            if (initDone)
                return;

            if (leftObject != null)
            {
                LeftControl = Control.Instantiate(leftObject).GetComponent<Control>();
                // Unity's Instantiate appends "(Clone)" to the name; stripping it leaves the child
                // named as its prefab.
                LeftControl.name = LeftControl.name.Replace("(Clone)", string.Empty);
                LeftControl.transform.parent = transform;
                LeftControl.transform.localPosition = LeftControl.transform.position;

            }

            if (centerObject != null)
            {
                CenterControl = Control.Instantiate(centerObject).GetComponent<Control>();
                CenterControl.name = CenterControl.name.Replace("(Clone)", string.Empty);
                CenterControl.transform.parent = transform;
                CenterControl.transform.localPosition = CenterControl.transform.position;

                isCenterText = (CenterControl as SpriteText) != null;
                originalCenterMinBorder = CenterControl.BorderMin;
                originalCenterMaxBorder = CenterControl.BorderMax;
            }

            if(rightObject != null)
            {
                RightControl = Control.Instantiate(rightObject).GetComponent<Control>();
                RightControl.name = RightControl.name.Replace("(Clone)", string.Empty);
                RightControl.transform.parent = transform;
                RightControl.transform.localPosition = RightControl.transform.position;
            }

            initDone = true;

        }
        public override void OnLayout()
        {
            // set sizes from components, controls, text (left and right are autosized by default)
            float leftSize = 0, rightSize = 0;

            if (LeftControl != null)
            {
                LeftControl.Anchor[0] = anchor.MIN_SIDE;
                Vector2 size = LeftControl.get_sufficient_size(true, true);
                // Width taken by the left control in this bar's units: content width plus its
                // outer left margin, rescaled from the child's pixel scale. For example, width 30
                // and margin 10 at child scale 2 inside a bar at scale 1 give 80.
                leftSize = (size.x + LeftControl.BorderMin.x) * LeftControl.PixelScale / PixelScale;
                
            }
            
            if (RightControl != null)
            {
                RightControl.Anchor[0] = anchor.MAX_SIDE;
                Vector2 size = RightControl.get_sufficient_size(true, true);
                // Same conversion for the right control, using its outer right margin.
                rightSize = (size.x + RightControl.BorderMax.x) * RightControl.PixelScale / PixelScale;
                
            }

            // resize and align
            if (CenterControl != null)
            {
                CenterControl.Anchor[0] = anchor.BOTH_SIDE;

                if (isCenterText)
                { // center text must be centered
                    // Both borders take the larger side so the text stays centred on the bar. For
                    // example, leftSize 40, rightSize 80 and authored margins of 5 give 85 on each
                    // side; a non-text centre would get 45 and 85.
                    float sum = Mathf.Max(leftSize + originalCenterMinBorder.x, rightSize + originalCenterMaxBorder.x);
                    CenterControl.BorderMin.x = sum;
                    CenterControl.BorderMax.x = sum;
                }
                else
                {
                    CenterControl.BorderMin.x = leftSize + originalCenterMinBorder.x;
                    CenterControl.BorderMax.x = rightSize + originalCenterMaxBorder.x;
                }
            }
            
           
        }
        #endregion
    }

}
