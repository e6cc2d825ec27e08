/*
 * Extension methods that read a RectangleAnchor2 as the point of a rectangle that a position
 * marks: side tests, horizontal mirroring, signed offsets and edge coordinates. The math takes y
 * as growing upward, since top anchors give positive Y offsets and put the rectangle below the
 * point. Each method is an independent switch, so they combine in any order, and anchors a switch
 * does not name fall to its default.
 */
namespace Rapid
{
    public static class AnchorHelper
    {
        /// <summary>
        /// Only TopLeft, Left and BottomLeft return true; the listed Top, TopRight and Right cases
        /// share the default's false, as does every anchor not named.
        /// </summary>
        public static bool IsLeft( this RectangleAnchor2 anchor ) {
            switch ( anchor ) {
                case RectangleAnchor2.TopLeft:
                case RectangleAnchor2.Left:
                case RectangleAnchor2.BottomLeft:
                    return true;
                case RectangleAnchor2.Top:
                case RectangleAnchor2.TopRight:
                case RectangleAnchor2.Right:
                default:
                    return false;
            }
        }

        public static bool IsRight( this RectangleAnchor2 anchor ) {
            switch ( anchor ) {
                case RectangleAnchor2.TopRight:
                case RectangleAnchor2.Right:
                case RectangleAnchor2.BottomRight:
                    return true;
                case RectangleAnchor2.Left:
                case RectangleAnchor2.BottomLeft:
                case RectangleAnchor2.Bottom:
                default:
                    return false;
            }
        }

        public static bool IsTop( this RectangleAnchor2 anchor ) {
            switch ( anchor ) {
                case RectangleAnchor2.TopLeft:
                case RectangleAnchor2.Top:
                case RectangleAnchor2.TopRight:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsBottom( this RectangleAnchor2 anchor ) {
            switch ( anchor ) {
                case RectangleAnchor2.BottomLeft:
                case RectangleAnchor2.Bottom:
                case RectangleAnchor2.BottomRight:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Mirrors across the vertical axis by swapping left and right within each row, so
        /// BottomLeft becomes BottomRight; anchors with no horizontal side reach the default and
        /// come back unchanged, and flipping twice restores the input.
        /// </summary>
        public static RectangleAnchor2 GetFlippedHorizontal( this RectangleAnchor2 anchor ) {
            switch ( anchor ) {
                case RectangleAnchor2.BottomLeft:
                    return RectangleAnchor2.BottomRight;
                case RectangleAnchor2.BottomRight:
                    return RectangleAnchor2.BottomLeft;
                case RectangleAnchor2.Left:
                    return RectangleAnchor2.Right;
                case RectangleAnchor2.Right:
                    return RectangleAnchor2.Left;
                case RectangleAnchor2.TopLeft:
                    return RectangleAnchor2.TopRight;
                case RectangleAnchor2.TopRight:
                    return RectangleAnchor2.TopLeft;
                default:
                    return anchor;
            }
        }

        /// <summary>
        /// Returns x signed toward the anchor's horizontal side: left anchors give -x, right
        /// anchors give x and all others give 0, so GetOffsetX(Left, 5) is -5.
        /// </summary>
        public static float GetOffsetX( this RectangleAnchor2 anchor, float x ) {
            switch ( anchor ) {
                case RectangleAnchor2.TopLeft:
                case RectangleAnchor2.Left:
                case RectangleAnchor2.BottomLeft:
                    return -x;
                case RectangleAnchor2.TopRight:
                case RectangleAnchor2.Right:
                case RectangleAnchor2.BottomRight:
                    return x;
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// Vertical counterpart of GetOffsetX with y up: bottom anchors negate y, top anchors keep
        /// it and the middle row returns 0, so GetOffsetY(Top, 3) is 3.
        /// </summary>
        public static float GetOffsetY( this RectangleAnchor2 anchor, float y ) {
            switch ( anchor ) {
                case RectangleAnchor2.BottomLeft:
                case RectangleAnchor2.Bottom:
                case RectangleAnchor2.BottomRight:
                    return -y;
                case RectangleAnchor2.TopLeft:
                case RectangleAnchor2.Top:
                case RectangleAnchor2.TopRight:
                    return y;
                case RectangleAnchor2.Left:
                case RectangleAnchor2.Right:
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// Turns an anchor point (x, y) and a size into edge coordinates, widening a zero-size
        /// rectangle at the point in each axis independently.
        /// </summary>
        public static void GetRectMinMax(
            this RectangleAnchor2 anchor, float x, float y, 
            float width, float height, 
            out float left, out float right, out float bottom, out float top
            ) {
            // Starting every edge at the point means an anchor that a switch does not list leaves
            // that axis collapsed onto x or y.
            left = right = x;
            bottom = top = y;
            switch ( anchor ) {
                // Horizontally centred anchors split the width evenly: x = 10 with width 4 gives
                // left 8 and right 12.
                case RectangleAnchor2.Center:
                case RectangleAnchor2.Top:
                case RectangleAnchor2.Bottom:
                    float halfWidth = width * 0.5f;
                    left = x - halfWidth;
                    right = x + halfWidth;
                    break;
                case RectangleAnchor2.TopLeft:
                case RectangleAnchor2.Left:
                case RectangleAnchor2.BottomLeft:
                    right = x + width;
                    break;
                case RectangleAnchor2.TopRight:
                case RectangleAnchor2.Right:
                case RectangleAnchor2.BottomRight:
                    left = x - width;
                    break;
            }
            // The second switch sets the vertical edges on its own, so a corner anchor takes one
            // case from each switch; TopLeft at (10, 20) with size 4 by 6 yields left 10, right
            // 14, bottom 14, top 20.
            switch ( anchor ) {
                case RectangleAnchor2.Center:
                case RectangleAnchor2.Left:
                case RectangleAnchor2.Right:
                    float halfHeight = height * 0.5f;
                    bottom = y - halfHeight;
                    top = y + halfHeight;
                    break;
                case RectangleAnchor2.BottomLeft:
                case RectangleAnchor2.Bottom:
                case RectangleAnchor2.BottomRight:
                    top = y + height;
                    break;
                case RectangleAnchor2.TopLeft:
                case RectangleAnchor2.Top:
                case RectangleAnchor2.TopRight:
                    bottom = y - height;
                    break;
            }
        }
    }
}
