/*
 * Keeps this object's world position tied to a grid cell held in _point. LateUpdate, GetPosition
 * and the Point setter all go through Snap, which calls ForceSnap only when something changed
 * since the last snap: with ForceToGrid the stored cell is compared, otherwise the transform's x
 * and y. In the editor, OnDrawGizmosSelected copies the inspector X and Y into the cell, snaps,
 * and copies the result back.
 */
using UnityEngine;

namespace Rapid.Unity.Behaviours
    {
    [AddComponentMenu("Rapid/2D/Grid Snap")]
    public class GridSnap2 : RapidBehaviour
        {
        #region Fields
        private Point2 _point;
        private Vector2 _snapPos;
        /// <summary>
        /// Starts at int.MinValue so the first Snap with ForceToGrid sees a change, unless the cell
        /// itself sits at that corner.
        /// </summary>
        private Point2 _oldPoint = new Point2(int.MinValue, int.MinValue);
        private Vector2 _oldPos = Vector2.zero;
        private bool _isXYChanged = true;

        [SerializeField] protected bool ForceToGrid = true;
        [SerializeField] protected int X = 0;
        [SerializeField] protected int Y = 0;
        #endregion

        #region - - - Interface Properties - - -
        public Point2 Point
        {
        get{ return _point; }
        set
            {
            _point = value;
            Snap();
            }
        }
        #endregion

        #region - - - Internal - - -
        /// <summary>
        /// Snap the current container to the nearest unit.
        /// </summary>
        public void SnapToGrid ()
            {
            _snapPos = transform.position;
            _snapPos.Snap();
            _point = new Point2(_snapPos.x, _snapPos.y);
            }
        /// <summary>
        /// Update the current x,y fields from the position of this container.
        /// </summary>
        public void UpdateXY ()
            {
            Vector3 pos = transform.position;
            _point = new Point2(pos.x, pos.y);
            }
        /// <summary>
        /// Update the position to match x,y.
        /// </summary>
        public void Snap ()
            {
            // With ForceToGrid the cell drives the position; otherwise the position drives the
            // cell, so only a transform move counts as a change.
            if( ForceToGrid )
                _isXYChanged = _point != _oldPoint;
            else
                _isXYChanged = transform.position.x != _oldPos.x || transform.position.y != _oldPos.y;

            if( _isXYChanged )
                {
                ForceSnap();
                _oldPoint = _point;
                // Recorded after ForceSnap, so the next comparison is against the snapped
                // position.
                _oldPos = transform.position;
                }
            }

        public void ForceSnap ()
            {
            // ForceToGrid places the object at the cell's centre; otherwise the current position
            // is snapped and the cell is recomputed from it.
            if( ForceToGrid )
                _snapPos = _point.Center();
            else
                SnapToGrid();
            transform.SetPosition(_snapPos);
            }

        public Vector2 GetPosition ()
            {
            Snap();
            return transform.position;
            }
        #endregion

        protected virtual void LateUpdate ()
            {
            Snap();
            }

        protected override void Awake ()
            {
            // Only seeds the cell from the serialized fields; the transform moves on the next
            // Snap.
            _point.x = X; _point.y = Y;
            }

        void OnDrawGizmosSelected ()
            {
            // Always snap the inspector fields if it changes
            if( Application.isPlaying || !enabled )
                {
                X = _point.x;
                Y = _point.y;
                return;
                }

            _point.x = X;
            _point.y = Y;
            Snap();
            X = _point.x;
            Y = _point.y;
            }
        }
    }
