using UnityEngine;
using UnityEngine.UI;

namespace SafeAreaHelper
{
    /// <summary>
    /// Adjusts once, in Awake, so a later rotation or safe area change is not reapplied to this
    /// element. Each adjustment adds to the current sizeDelta and anchoredPosition, so applying one
    /// twice doubles the offset.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class SafeAreaAdjustor : MonoBehaviour
    {
        // Methods for adjusting the transform position
        public enum AdjustmentType
        {
            /// <summary>
            /// Ignore the safe area components. (Disable the component)
            /// </summary>
            None,

            /// <summary>
            /// Adjust the sizeDelta of the RectTransform so that the RectTransform edges
            /// are now within the safe area components.
            /// 
            /// This may break the current scheme of expected sizeDelta of this element.
            /// </summary>
            Strech,

            /// <summary>
            /// Adjust the position of the RectTransform anchors so that the final size is 
            /// equal to the width/height of the RectTransform, but the edges fall within the safe area components.
            /// 
            /// You or your window manager are responsible for adjusting the anchorMins/anchorMaxes,
            /// because this will not adjust the anchors, but only the sizeDelta based on the anchors.
            /// </summary>
            ShrinkOneSide,

            /// <summary>
            /// Adjust the anchors of the RectTransform so that the final size is
            /// smaller than the width/height of the RectTransform, but the edges fall within
            /// the safe area components.
            /// 
            /// You or your window manager are responsible for adjusting the anchorMins/anchorMaxes,
            /// because this will not adjust the anchors, but only the sizeDelta based on the anchors.
            /// </summary>
            ShrinkBothSides,

            /// <summary>
            /// Adjust the position of the RectTransform, so the RectTransform edges
            /// fall within the safe area components. Does not affect the final size of
            /// the RectTransform.
            /// 
            /// This is usually never useful, as it is the same as "using the window manager",
            /// except with more calculations.
            /// </summary>
            Move
        }

        /// <summary>
        /// When set, both vertical insets use the larger of the two. For example, top 132 and
        /// bottom 102 both become 132.
        /// </summary>
        [SerializeField] bool ForceYSymetricalAdjustment;
        [SerializeField] AdjustmentType VerticalAdjustment;
        
        [SerializeField] bool ForceXSymetricalAdjustment;
        [SerializeField] AdjustmentType HorizontalAdjustment;

        RectTransform MyTransform;
        
        /// <summary>
        /// MyTransform is assigned only past the early return, so the Perform methods rely on being
        /// reached from here.
        /// </summary>
        void Awake()
        {
            // This is a very cheap component so no need to provide a disable mechanism.
            if (!ScreenHelper.IsAnyAdjustmentNeeded)
                return;

            MyTransform = GetComponent<RectTransform>();

            Rect SafeArea = ScreenHelper.SafeArea;

            // An axis is touched only if its type is not None and an inset exists on that axis.
            // The first argument is the top inset because ScreenHelper stores the top inset as
            // yMin.
            if (VerticalAdjustment != AdjustmentType.None)
                if (SafeArea.yMin > 0 || SafeArea.yMax < Screen.height)
                    PerformVerticalAdjustment(SafeArea.yMin, Screen.height - SafeArea.yMax);
            if (HorizontalAdjustment != AdjustmentType.None)
                if (SafeArea.xMin > 0 || SafeArea.xMax < Screen.width)
                    PerformHorizontalAdjustment(SafeArea.xMin, Screen.width - SafeArea.xMax);
        }

        /// <summary>
        /// Top and Bottom are inset sizes in pixels. Top_ and Bottom_ are rough edge positions,
        /// used only to pick the nearer screen edge.
        /// </summary>
        private void PerformVerticalAdjustment(float Top, float Bottom)
        {
			if (ForceYSymetricalAdjustment)
				Top = Bottom = Mathf.Max(Top, Bottom);
				
            // The absolute Top/Bottom positions of the RectTransform

            // Calculate the bottom position
            float Bottom_ = ( // Anchors
                              (MyTransform.anchorMin.y * Screen.height) +
                              // Anchored position
                              MyTransform.anchoredPosition.y
                              // Parent pivot is always zero for simplicity
                            ); // Pivot is always 0.5, no need for calculation

            // Calculate the top position
            float Top_ = ( // Anchors
                           (MyTransform.anchorMax.y * Screen.height) +
                           // Size
                           MyTransform.sizeDelta.y
                           // Parent pivot is always zero for simplicity
                         ); // Pivot is always 0.5, no need for calculation

            // Pivot point "anchor" - How much will the element move
            // if the size is changed
            float PivotPoint = MyTransform.pivot.y;

            // Depending on the adjustment type, we'll do different
            // things with the Bottom and Top positions

            if (VerticalAdjustment == AdjustmentType.Move)
            {
                // This one needs some not-so-simple juice

                // To move an element, either the Top or Bottom *must* be affected
                if (Bottom_ < Screen.height - Top_) // Is the element closer to the bottom?
                    MyTransform.anchoredPosition += new Vector2(0, +Bottom); // SAFE AREA BOTTOM We need to move it UP if closer to bottom
                else
                    MyTransform.anchoredPosition += new Vector2(0, -Top); // SAFE AREA TOP We need to move it DOWN if closer to top
            }
            else if (VerticalAdjustment == AdjustmentType.Strech)
            {
                // Example with pivot 0.5 and top inset 132, element nearer the bottom: height
                // grows by 132 and the element moves up 66.
                Vector2 Size = MyTransform.sizeDelta;

                // Compares the distance from the bottom with the distance from the top; a tie
                // takes the else branch.
                if (Bottom_ < Screen.height - Top_) // Is the element closer to the bottom?
                {
                    // If the element is closer to the bottom, we'll need to push the top up.
                    Size.y += Top;
                    // We also need to move the element to counter the anchoring
                    MyTransform.anchoredPosition += new Vector2(0, Top * PivotPoint);
                }
                else
                {
                    // Else we need to push the bottom down.
                    Size.y += Bottom;
                    // We also need to move the element to counter the anchoring
                    MyTransform.anchoredPosition += new Vector2(0, -Bottom * (1f - PivotPoint));
                }

                MyTransform.sizeDelta = Size;
            }
            else if (VerticalAdjustment == AdjustmentType.ShrinkOneSide)
            {
                // Example for the else branch with top inset 132 and pivot 0.5: height shrinks by
                // 132 and the element moves down 66. The top edge drops 132 and the bottom edge
                // stays put.
                Vector2 Size = MyTransform.sizeDelta;

                if (Bottom_ < Screen.height - Top_) // Is the element closer to the bottom?
                {
                    // Shrink the Bottom edge, since the safe area is higher than the element bottom
                    Size.y -= Bottom;
                    MyTransform.anchoredPosition += new Vector2(0, Bottom * (1f - PivotPoint));

                }
                else
                {
                    // Shrink the Top edge, since the safe area is lower than the element top
                    Size.y -= Top;
                    // We need to move the element to counter the anchoring
                    MyTransform.anchoredPosition += new Vector2(0, -Top * PivotPoint);
                }

                // Apply the size modifications
                MyTransform.sizeDelta = Size;
            }
            else if (VerticalAdjustment == AdjustmentType.ShrinkBothSides)
            {
                // Example with height 1000, top 132, bottom 102 and pivot 0.5: height becomes 766
                // and the element moves by (102 - 132) * 0.5 = -15. The bottom edge rises 102 and
                // the top edge drops 132. Each edge moves by exactly its own inset only when the
                // pivot is 0.5.
                Vector2 Size = MyTransform.sizeDelta;

                // Shrink the total height of the element, so the element top and bottom
                // falls within the safe area component
                Size.y -= (Top + Bottom);
                
                MyTransform.sizeDelta = Size;

                // We need to move the element to counter the anchoring
                MyTransform.anchoredPosition += new Vector2(0, (Bottom - Top) * PivotPoint);

            }
        }
        
        private void PerformHorizontalAdjustment(float Left, float Right)
        {
			// Same as vertical: left 132 and right 0 both become 132.
			if (ForceXSymetricalAdjustment)
				Left = Right = Mathf.Max(Left, Right);
			
            // The absolute Left/Right positions of the RectTransform

            // This is a hack, we're getting the position offset from the parent
            float ParentPositionOffset = MyTransform.localPosition.x - MyTransform.position.x;

            // Calculate the left position
            float Left_ = ( // Anchors
                              (MyTransform.anchorMin.x * Screen.width) +
                              // Anchored position
                              MyTransform.anchoredPosition.x +
                              // Parent pivot
                              ParentPositionOffset
                            ); // Pivot is always 0.5, no need for calculation

            // Calculate the right position
            float Right_ = ( // Anchors
                           (MyTransform.anchorMax.x * Screen.width) +
                           // Size
                           MyTransform.sizeDelta.x +
                           // Parent pivot
                           ParentPositionOffset
                         ); // Pivot is always 0.5, no need for calculation

            // Pivot point "anchor" - How much will the element move
            // if the size is changed
            float PivotPoint = MyTransform.pivot.x;

            // Depending on the adjustment type, we'll do different
            // things with the Left and Right positions

            if (HorizontalAdjustment == AdjustmentType.Move)
            {
                // This one needs some not-so-simple juice

                // To move an element, either the Left or Right *must* be affected
                if (Left_ < Screen.width - Right_) // Is the element closer to the left?
                    MyTransform.anchoredPosition += new Vector2(+Left, 0); // SAFE AREA LEFT We need to move it RIGHT if closer to left
                else
                    MyTransform.anchoredPosition += new Vector2(-Right, 0); // SAFE AREA RIGHT We need to move it LEFT if closer to right
            }
            else if (HorizontalAdjustment == AdjustmentType.Strech)
            {
                Vector2 Size = MyTransform.sizeDelta;

                // Example with left inset 132 and pivot 0.5, element nearer the left: width grows
                // by 132 and the element moves right 66. The left edge stays put and the right
                // edge moves out 132.
                if (Left_ < Screen.width - Right_) // Is the element closer to the left?
                {
                    // If the element is closer to the left, we'll need to push the right edge out.
                    Size.x += Left;
                    // We also need to move the element to counter the anchoring
                    MyTransform.anchoredPosition += new Vector2(Left * PivotPoint, 0);
                }
                else
                {
                    // Else we need to push the left edge out.
                    Size.x += Right;
                    // We also need to move the element to counter the anchoring
                    MyTransform.anchoredPosition += new Vector2(-Right * PivotPoint, 0);
                }

                MyTransform.sizeDelta = Size;
            }
            else if (HorizontalAdjustment == AdjustmentType.ShrinkOneSide)
            {
                Vector2 Size = MyTransform.sizeDelta;

                // Example with left inset 132 and pivot 0.5: width shrinks by 132 and the element
                // moves right 66. The left edge moves in 132 and the right edge stays put.
                if (Left_ < Screen.width - Right_) // Is the element closer to the left?
                {
                    // Shrink the left edge, since the safe area is more to the right than the element left
                    Size.x -= Left;
                    MyTransform.anchoredPosition += new Vector2(Left * PivotPoint, 0);
                }
                else
                {
                    // Shrink the right edge, since the safe area is more to the left than the element right
                    Size.x -= Right;
                    // We need to move the element to counter the anchoring
                    MyTransform.anchoredPosition += new Vector2(-Right * PivotPoint, 0);
                }

                // Apply the size modifications
                MyTransform.sizeDelta = Size;
            }
            else if (HorizontalAdjustment == AdjustmentType.ShrinkBothSides)
            {
                // Example with width 1125, left 132, right 0 and pivot 0.5: width becomes 993 and
                // the element moves right 66. The left edge moves in 132 and the right edge stays
                // put.
                Vector2 Size = MyTransform.sizeDelta;

                // Shrink the total width of the element, so the element left and right
                // falls within the safe area component
                Size.x -= (Left + Right);
                // We need to move the element to counter the anchoring
                MyTransform.anchoredPosition += new Vector2((Left - Right) * PivotPoint, 0);
                MyTransform.sizeDelta = Size;

            }
        }


    }
}
