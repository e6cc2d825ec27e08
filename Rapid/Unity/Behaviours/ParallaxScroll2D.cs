/*
 * Each LateUpdate, moves this object to its follow target's local position times a per-axis scale,
 * clamped per axis between clampMin and clampMax, on the axes FollowX and FollowY enable.
 */
using UnityEngine;

namespace Rapid.Unity.Behaviours
    {
    [AddComponentMenu("Rapid/2D/Parallax Scroll")]
    public class ParallaxScroll2D : MonoExtended
        {
        #region Fields
        [SerializeField] private Transform followTarget;
        [SerializeField] private Vector2 scale;
        [SerializeField] private Vector2 clampMin;
        [SerializeField] private Vector2 clampMax;

        public bool FollowX;
        public bool FollowY;
        #endregion

        protected virtual void LateUpdate ()
            {
            if( !FollowX && !FollowY )
                return;

            Vector3 targetPos = followTarget.localPosition;
            Vector3 pt = transform.localPosition;
            Vector2 newPos = GetParallaxPosition(targetPos);

            // Unfollowed axes and Z keep their current values; for example, target x 10, scale 0.5
            // and clamp -2 to 3 give x 3.
            transform.localPosition = new Vector3(FollowX ? newPos.x : pt.x, FollowY ? newPos.y : pt.y, pt.z);
            }

        private Vector2 GetParallaxPosition (Vector2 target)
            {
            return new Vector2(Mathr.Clamp(target.x*scale.x, clampMin.x, clampMax.x), Mathr.Clamp(target.y*scale.y, clampMin.y, clampMax.y));
            }
        }
    }
