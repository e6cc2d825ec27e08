/*
 * Scrolls a row or column of child controls along one axis by moving its own transform, driven by
 * a held pointer and by a per-frame velocity. Drag turns pointer movement into _scrollPos and
 * _scrollVelocity. Once the pointer is let go, Update damps the velocity, pulls the list back past
 * either end, snaps it to element slots and reports OnSnap to the receiver. RealPosition turns
 * _scrollPos into the transform's local position. SetPosition puts each child at its index times
 * the element size, shifted by _loopPosition when LoopContent wraps the content round. Release
 * passes a tap to the children only while _moved is false, which Drag sets once movement passes
 * the threshold.
 */
using System.Collections.Generic;
using Rapid.Unity;
using UnityEngine;
using Rapid;
using Vector2 = UnityEngine.Vector2;
using Rapid.Sprites;

namespace Rapid.Unity.Gui
{
	[AddComponentMenu("Rapid/Gui/Scroll List")]
	public class ScrollList : Control, IDragable
	{
		[SerializeField] protected bool _horizontal;
		[SerializeField] protected bool _invertDirection;
		/// <summary>
		/// Slot size per axis. Only the component on the scroll axis is used, as Spacing and in
		/// SetPosition.
		/// </summary>
		[SerializeField] protected Vector2 _elementSize = Vector2.one;
		/// <summary>
		/// Local corners of the visible range. UpdateBounds turns them into _boundsMin and
		/// _boundsMax.
		/// </summary>
		[SerializeField] protected Vector2 _min;
		[SerializeField] protected Vector2 _max;
		/// <summary>
		/// Added to the computed bound. That bound is zero or less, so a negative value lengthens
		/// the scroll range.
		/// </summary>
		public float ScrollBoundExtend;
		public float ScrollDamping = 10f;
		/// <summary>
		/// Share of the overshoot that is shown, and of drag movement that is kept past an end.
		/// Example: 0.5 and an overshoot of 3 show the list 1.5 past the end.
		/// </summary>
		public float ScrollScaleWhenOutOfBounds = 0.5f;

		public bool SimpleFlick;
		public bool Snap;
		public float ScrollBack = 0.1f;
		public float ScrollBackAcceleration = 10;
		public float ScrollInertia = 0.1f;

		public float SnapAcceleration = 5f;
		public float SnapThreshold = 0.1f;
		public float SnapLowThreshold = 0.05f;
		public float MinimumDragThreshold = 0.1f;

		/// <summary>
		/// Only the axis component is used. It shifts RealPosition and the point where LoopWrapAll
		/// wraps.
		/// </summary>
		[SerializeField] protected Vector2 _offset;

		public bool LoopContent = false;
		public float LoopOffset = 0f;
		/// <summary>
		/// Number of slots by which every child is shifted in loop mode. SetPosition adds it to the
		/// index before wrapping.
		/// </summary>
		int _loopPosition;

		public bool ScaleElementsFromCenter;
		public float ScaleElementsAmount = 0.25f;
		public float MinElementScale = 0.5f;
		public bool ScaleElementsInverse = false;

		float _scrollBound;
		/// <summary>
		/// Distance per frame: Update adds it to _scrollPos once per frame without scaling it by
		/// time.
		/// </summary>
		protected float _scrollVelocity;
		protected float _scrollPos;
		/// <summary>
		/// Sum of drag movement along the axis since StartDrag, compared with MinimumDragThreshold.
		/// </summary>
		protected float _measuredDelta;

		public bool Horizontal { 
			get
			{
				return _horizontal;
			}
			set{ 
				_horizontal = value;
				// Moves the transform to the new axis at once. Children keep their slots until
				// RepositionControls runs.
				UpdatePosition();
			}
		}

		public bool IsDragging
		{
			get {
				// True as soon as a pointer is assigned, before movement passes the drag
				// threshold.
				return _assignedInput.IsAssigned; 
			}
		}

		public float Spacing
		{
			get
			{
				return !_horizontal ? _elementSize.y : _elementSize.x;
			}
		}

		public float Offset
		{
			get
			{
				return !_horizontal ? _offset.y : _offset.x;
			}
		}

		float ScrollPosition
		{
			// Only part of an overshoot is shown. Example: _scrollPos 3 past the zero end, with a
			// scale of 0.5, gives 1.5.
			get{ return _scrollPos - GetOutOfBounds() * ScrollScaleWhenOutOfBounds; }
		}

		public float ScrollVelocity
		{
			get { return _scrollVelocity; }
		}

		public float RealPosition
		{
			get { return ScrollPosition + GetPos(_boundsMin) + Offset; }
		}

		float AbsVelocity
		{
			// The floor of MinimumDragThreshold keeps the seek rates in Update above zero while
			// the list is nearly still.
			get{ return Mathr.Max( Mathr.Abs (_scrollVelocity), MinimumDragThreshold);}
		}

		public bool IsOutOfBounds
		{
			get{ return Mathr.Abs( GetOutOfBounds() ) > 0; }
		}

		public float ScrollBound
		{
			get{ return _scrollBound + ScrollBoundExtend; }
		}

		float ScrollDelta
		{
			get{ return _horizontal ? _assignedInput.Delta.x : _assignedInput.Delta.y;}
		}

		float ScrollPercent
		{
			get{ return Mathr.Abs(RealPosition / ScrollBound);}
		}

		public Vector2 ScrollBound2
		{
			get{ return GetPos2 (ScrollBound);}
		}

		public Vector2 AbsolutePosition2
		{
			get{ return GetPos2 (RealPosition);}
		}
		public Vector2 ScrollPosition2
		{
			get{ return GetPos2 (ScrollPosition);}
		}

		public Vector2 OutOfBounds2
		{
			get{ return GetPos2 (GetOutOfBounds());}
		}

		public float BoundSize
		{
			get{ return GetPos (_boundsMax - _boundsMin); }
		}

		protected Vector2 _boundsMin = Vector2.zero;
		protected Vector2 _boundsMax = Vector2.zero;

		public override Vector2 BoundsMin
		{
			get{ return _boundsMin; }
		}
		public override Vector2 BoundsMax
		{
			get{ return _boundsMax; }
		}

		public int SnappedIndex
		{
			get
			{
				if(_containedControls.Count == 0)
					return -1;
				if(_containedControls.Count == 1)
					return 0;
				// Looping: the first control whose c.Position2 on the axis lies within half a
				// Spacing of 0 is taken; if none does, the last one is.
				if(LoopContent)
				{
					float spacing = Mathr.Abs( Spacing * 0.5f );
					for(int i = 0, n = _containedControls.Count; i < n; ++i)
					{
						Control c = _containedControls[i];

						float p = GetPos (c.Position2);
						if(Mathr.Abs(p) <= spacing)
						{
							return i;
						}
					}
					return _containedControls.Count - 1;
				}else
				{
					// Otherwise the scroll fraction is mapped onto the index range and shifted by
					// _loopPosition through Mathr.CircularWrap. Example: 5 controls and a fraction
					// of 0.5 give index 2.
					int last = _containedControls.Count - 1;
					int i = Mathr.RoundInt( Mathr.Clamp01(ScrollPercent) * last) + _loopPosition;
					Mathr.CircularWrap( ref i, 0, last);
					return i;
				}
			}
		}

		public Control SnappedElement
		{
			get
			{
				if( _containedControls.Count > 0 )
				{					
					if(_containedControls.Count == 1)
						return _containedControls[0];
					return _containedControls[SnappedIndex];
				}
				return null;
			}
		}

		[SerializeField] protected List<Control> _containedControls = new List<Control>();

		/// <summary>
		/// Returns direction from zero distance to object or zero if not out of bounds
		/// </summary>
		public float GetOutOfBounds()
		{
			// Inverted, the valid range runs from 0 up to -ScrollBound. Example: with ScrollBound
			// -10, position -1 gives -1 and position 12 gives 2.
			if(_invertDirection)
				return _scrollPos < 0 ? _scrollPos : _scrollPos < -ScrollBound ? 0
						: Mathr.Abs(_scrollPos + ScrollBound);
			// The valid range runs from ScrollBound up to 0, and the sign tells which end was
			// passed. Example: with ScrollBound -10, position 3 gives 3, position -4 gives 0 and
			// position -12 gives -2.
			return _scrollPos > 0 ? _scrollPos : _scrollPos > ScrollBound ? 0
						: -Mathr.Abs(ScrollBound - _scrollPos);
		}

		internal Vector2 TransformLocal(Vector2 p)
		{
			// Without a parent the point is returned unchanged; otherwise it goes through the
			// parent's TransformPoint.
			return transform.parent == null ? p : (Vector2)(transform.parent.TransformPoint(p));
		}

		public Vector2 GetPos2(float pos)
		{
			return new Vector2(!_horizontal ? 0 : pos, !_horizontal ? pos : 0);
		}

		public float GetPos(Vector2 pos)
		{
			return !_horizontal ? pos.y : pos.x;
		}

		public float GetInverted(float v)
		{
			return _invertDirection ? -v : v;
		}

		protected virtual void Start()
		{
			// Bounds come first because ScrollBound and RealPosition depend on them. Serialized
			// controls are then parented and forwarded as Add does, and looping is applied before
			// the slots are set.
			UpdateBounds();
			foreach(Control c in _containedControls)
			{
				OnAdd(c);
			}
			if(LoopContent)
			{
				LoopWrapAll();
			}
			RepositionControls();
		}

		protected virtual void Update()
		{
			// A zero or negative time step skips the frame, so no state changes.
			float delta = RTime.SmoothDelta;
			if(delta <= 0f)
				return;

			// Every frame, held or not, velocity is passed to Mathr.SeekLinear toward 0 with step
			// ScrollDamping * delta.
			Mathr.SeekLinear(ref _scrollVelocity, 0, ScrollDamping * delta);
			if( _assignedInput.IsAssigned )
			{
				// Drag only moves the list itself, so looping and element scales are refreshed
				// here.
				Drag();
				if(LoopContent)
				{
					LoopWrapAll();
				}
				if(ScaleElementsFromCenter)
				{
					RepositionControls();
				}
			}else
			{
				// After release, pulling back past an end comes before snapping. A looping list is
				// never pulled back.
				float outOfBounds = GetOutOfBounds();
				float outAbs = Mathr.Abs(outOfBounds);
				if( ( !LoopContent) &&
					outAbs > 0)
				{
					// The pull is at least MinimumDragThreshold in size, so the list still returns
					// when it is only slightly past an end. Example: overshoot 2, ScrollBack 0.1
					// and delta 0.02 give a target velocity of -0.004.
					float pull = outOfBounds > 0 ? Mathr.Max( outOfBounds, MinimumDragThreshold)
									: Mathr.Min(outOfBounds, -MinimumDragThreshold);
					float targetVelocity = -pull * ScrollBack * delta;
					Mathr.SeekLinear(ref _scrollVelocity, targetVelocity, ScrollBackAcceleration * AbsVelocity *delta);
					// State 3 marks a pull-back. With Snap on, OnSnap is sent on the first frame
					// back in range.
					_snapping = 3;
				}else if(Snap)
				{
					// State 1, left by Drag, waits until the speed falls to SnapThreshold and then
					// picks a target.
					if(_snapping == 1)
					{
						float vel = Mathr.Abs(_scrollVelocity);
						if(vel <= SnapThreshold )
						{
							_snapping = 2;
							// The target is _scrollPos snapped to Spacing by Mathr.Snap. A speed
							// still above SnapLowThreshold carries it one Spacing further in the
							// direction of motion. Example: with thresholds 0.1 and 0.05, a speed
							// of 0.08 moves one slot ahead, and a speed of 0.03 does not.
							_snapNearest = Mathr.Snap(_scrollPos, Spacing);
							if(vel > SnapLowThreshold)
							{
								_snapNearest += Spacing * Mathr.Sign(_scrollVelocity);
							}
						}
					}
					if( _snapping == 2 )
					{
						// State 2 steers velocity toward a share of the remaining distance, scaled
						// by ScrollBack and delta, so the approach slows near the target.
						float dif = (_snapNearest - _scrollPos)* ScrollBack * delta;
						Mathr.SeekLinear(ref _scrollVelocity, dif, SnapAcceleration * AbsVelocity * delta);
						// Within SnapThreshold the target is taken exactly, velocity is zeroed and
						// OnSnap goes to the receiver, if any.
						if(Mathr.Approximately( _scrollPos, _snapNearest, SnapThreshold))
						{ 
							_scrollPos = _snapNearest;
							_snapping = 0;
							if(_reciever != null)
							{
								_reciever.OnSnap(this);
							}
							_scrollVelocity = 0;
						}
					}else if(_snapping == 3)
					{
						_snapping = 0;
						if(_reciever != null)
						{
							_reciever.OnSnap(this);
						}
					}
				}
				// Looping, the transform and element scales are only updated while velocity is
				// non-zero.
				if(!Mathr.IsZero(_scrollVelocity))
				{
					_scrollPos += _scrollVelocity;
					if(LoopContent)
					{
						LoopWrapAll();
					}
					UpdatePosition();
					if(ScaleElementsFromCenter)
					{
						RepositionControls();
					}
				}
			}
		}

		/// <summary>
		/// _snapping states: 0 idle, 1 after a drag moved the list, 2 moving to _snapNearest, 3
		/// pulled back from an end. LoopWrapAll shifts _snapNearest together with _scrollPos.
		/// </summary>
		byte _snapping = 0;
		float _snapNearest = 0f;

		public virtual void Drag()
		{
			// A pointer that has reached Released ends the drag through Release.
			if(!_assignedInput.IsActive)
			{
				Release(_assignedInput);
				return;
			}
			// Update must run before ScrollDelta is read, because the delta is the movement since
			// the previous Update.
			_assignedInput.Update();
			float delta = ScrollDelta;
			_measuredDelta += delta;

			// Flick mode moves nothing until the summed movement passes the threshold. Then the
			// target is one Spacing from the drag's start slot, in the drag direction, and
			// velocity gets a kick of 5% of that step. Example: Spacing 2 gives the start ± 2 and
			// a kick of ±0.1.
			if(SimpleFlick && Snap)
			{
				if(Mathr.Abs(_measuredDelta) > MinimumDragThreshold)
				{
					_snapping = 2;
					_snapNearest = _measuredDelta > 0 ? _startDragPos + Spacing
							: _startDragPos - Spacing;
					_scrollVelocity += (_snapNearest - _startDragPos) * 0.05f;
					
					// The pointer is detached and set to NoInteraction, which ends the gesture.
					// Later frames then run the released branch of Update toward _snapNearest.
					_assignedInput.Pointer.AssignedObject = null;
					_assignedInput.Pointer.State = Rapid.Input.InputPointer.NoInteraction;
					_assignedInput.Pointer= null;
					_assignedInput.Reset();
				}
				return;
			}

			// Movement below the threshold does not scroll. Past it, the pointer enters Holding
			// and _moved stops Release from passing a tap to the children.
			if(!_assignedInput.IsDragging && Mathr.Abs(_measuredDelta) > MinimumDragThreshold)
			{
				_assignedInput.SetState(Rapid.Input.PointerState.Holding);
				_moved = true;
			}else if(!_assignedInput.IsDragging)
			{
				return;
			}

			// Velocity takes this frame's delta when the delta is larger. Otherwise it is blended
			// toward the delta by ScrollInertia * SmoothDelta, so a fast flick keeps its speed.
			if(Mathr.Abs( delta ) > Mathr.Abs( _scrollVelocity ))
			{
				_scrollVelocity = delta;
			}else
			{
				_scrollVelocity = Mathr.Lerp(ScrollInertia * RTime.SmoothDelta, _scrollVelocity, delta);
			}
			// Past an end, drag movement is scaled by ScrollScaleWhenOutOfBounds. A looping list
			// always takes the full delta.
			if(LoopContent)
			{
				_scrollPos += delta;
			}else
			{
				_scrollPos += IsOutOfBounds ? delta * ScrollScaleWhenOutOfBounds : delta;
			}

			UpdatePosition();
			// State 1 lets Update choose a snap target once the released list slows down.
			_snapping = 1;
		}

		public override void UpdateBounds ()
		{
			// UpdateScrollBound must follow, because BoundSize depends on these bounds.
			_boundsMin = TransformLocal( _min );
			_boundsMax = TransformLocal( _max );
			UpdateScrollBound();
		}

		public virtual void UpdateScrollBound()
		{
			// The bound is the content length minus the visible size, negated, or 0 when the
			// content fits. Example: Spacing 2 and 4 controls give 10. BoundSize 6 then gives -4,
			// and BoundSize 12 gives 0.
			_scrollBound = - Mathr.Max(Mathf.Abs( Spacing * (_containedControls.Count + 1)) - Mathf.Abs(BoundSize),  0);
		}

		/// <summary>
		/// Update position of layer
		/// </summary>
		void UpdatePosition()
		{
			Vector3 p = transform.localPosition;
			float realPosition = RealPosition;

			if(_horizontal)
			{
				p.x = realPosition;
			}else
			{
				p.y = realPosition;
			}
			// Editor-only markers: magenta at the overshoot, blue at the scroll bound, cyan at the
			// new position.
			if(Application.isEditor)
			{
				Drawing.DebugDrawCircle(OutOfBounds2, BoundSize * 0.03f, Color.magenta); 
				Drawing.DebugDrawCircle(ScrollBound2, BoundSize * 0.025f, Color.blue); 
				Drawing.DebugDrawCircle(p, BoundSize * 0.02f, Color.cyan);
			}
			transform.localPosition = p;
		}

		public override void Release(Rapid.Input.InputPointer pointer)
		{
			// The given InputPointer is not used; the list's own WorldPointer is released.
			Release(_assignedInput);
		}
		public override void Release (WorldPointer pointer)
		{
			// A press that never crossed the drag threshold counts as a tap. The pointer is set to
			// Pushed and each contained control gets the release.
			if( !_moved )
			{
				pointer.SetState( Rapid.Input.PointerState.Pushed );
				foreach(Control c in _containedControls)
				{
					c.Release( pointer );
				}
			}
			_moved = false;
			base.Release (pointer);
			// Dropping the pointer after the base release makes IsDragging false.
			_assignedInput.Reset();
		}

		bool _moved = false;

		public override void OnInput ()
		{
			// Clearing _moved and the delta before StartDrag keeps movement from before this press
			// out of the first Drag.
			_moved = false;
			_assignedInput.ResetDelta();
			StartDrag(  );
			base.OnInput ();
		}

		public virtual void StartDrag()
		{
			// The start is snapped to Spacing, so flick targets lie whole slots away from a slot.
			_startDragPos = Mathr.Snap(_scrollPos, Spacing);
			_scrollVelocity = 0;
			_measuredDelta = 0f;
			_assignedInput.SetState(Rapid.Input.PointerState.Pushed);
		}
		public virtual void ReleaseDrag()
		{
			Release( _assignedInput );
		}

		public virtual void Clear()
		{
			// The controls keep their parent and position; only the list and the bound are reset.
			_containedControls.Clear();
			_scrollBound = 0;
		}

		float _startDragPos = 0f;

		/// <summary>
		/// Add a control to layer
		/// </summary>
		public virtual void Add(Control control)
		{
			// OnAdd parents the control and forwards its input here (Start does the same for the
			// serialized controls), before its slot is set in the list's space.
			_containedControls.Add( control );
			OnAdd( control );
			// The new control takes the last slot, and the range is then recomputed for the larger
			// count.
			SetPosition( control.transform, _containedControls.Count - 1);
			
			UpdateScrollBound();
		}
		protected virtual void OnAdd(Control control)
		{
			control.InputForwarder = this;
			control.transform.parent = transform;
		}
		/// <summary>
		/// Remove a control from layer
		/// </summary>
		public virtual void Remove(Control control)
		{
			bool isFound = false;
			Control contained = null;
			// Only the first match is removed. Stepping i back and reading the previous element
			// keeps the loop from skipping the element that moved into the removed index, so every
			// later control gets its new slot. A control that is not found leaves all slots
			// unchanged.
			for(int i = 0; i < _containedControls.Count; i++)
			{
				contained = _containedControls[i];
				if(!isFound && control == contained)
				{
					_containedControls.RemoveAt(i);
					i--;
					isFound = true;
					if(i < 0 || i >= _containedControls.Count)
						continue;
					contained = _containedControls[i];
				}
				SetPosition( contained.transform, i);
			}
			UpdateScrollBound();
		}

		/// <summary>
		/// Update position of element at index
		/// </summary>
		void SetPosition(Transform t, int index)
		{
			Vector3 p = t.localPosition;
			// In loop mode the index is shifted by _loopPosition and wrapped by the count.
			// Example: 5 controls, _loopPosition 3 and index 4 give slot 2, so an element size of
			// 10 puts the control at 20.
			int i = LoopContent ? WrapLooped(index + _loopPosition) : index;
			if(_horizontal)
			{
				p.x = _elementSize.x * ( i );
			}else
			{
				p.y = _elementSize.y * ( i );
			}
			t.localPosition = p;
		}

		int WrapLooped(int index)
		{
			return index % _containedControls.Count;
		}

		public void LoopWrapAll()
		{
			float position = _scrollPos + Offset + LoopOffset;
			// Whole spacings are moved from _scrollPos into the loop position. Example: spacing 2
			// and position 3.2 give 2 steps, and _scrollPos drops by 4.
			int steps = Mathr.RoundInt( position / Spacing );
			if(steps == 0)
			{
				return;
			}
			// Spacing equals the element size on the axis, so the list moves back by exactly as
			// much as each unwrapped slot moves forward, and those elements stay where they
			// appear.
			_loopPosition += steps;
			Mathr.CircularWrap(ref _loopPosition, 0, _containedControls.Count);
			
			float delta = steps * Spacing;

			_scrollPos -= delta;
			// A snap in progress keeps its target element.
			_snapNearest -= delta;

			UpdatePosition();
			RepositionControls();
		}

		public float GetDistanceCenter(float worldPosition)
		{
			return Mathr.Abs( worldPosition - GetOutOfBounds() );
		}

		public void RepositionControls()
		{
			// The inverse of half the bound size on the axis scales distances against the edge of
			// the range.
			float oneOverHalfExtent = 1f / GetPos(( BoundsMax - BoundsMin ) * 0.5f);
			float outOfBounds = GetOutOfBounds();
			for(int i = 0, n = _containedControls.Count; i < n; ++i)
			{
				Transform t = _containedControls[i].transform;
				SetPosition( t, i );

				if(ScaleElementsFromCenter)
				{
					float position = GetPos(t.position);
					// The distance from the element's world position on the axis to
					// GetOutOfBounds, which is 0 while in range, is scaled and clamped. Example:
					// half extent 5, an element at 4 and an amount of 0.25 give 0.2. That value is
					// the Mathr.Lerp factor from 1 toward MinElementScale, or the reverse when
					// ScaleElementsInverse is set.
					float dist = oneOverHalfExtent * Mathr.Abs(outOfBounds - position);
					dist = Mathr.Clamp01(dist * ScaleElementsAmount);
					float scale = ScaleElementsInverse ? Mathr.Lerp(dist, MinElementScale, 1f):
							Mathr.Lerp(dist, 1f, MinElementScale);
					_containedControls[i].transform.localScale = new Vector3(scale, scale, 1f);
				}
			}
		}

		protected override void OnDrawGizmosSelected ()
		{
			base.OnDrawGizmosSelected ();
			// Bounds are recomputed so the red gizmo follows edits to _min and _max.
			UpdateBounds ();
			Drawing.DebugDrawCircle(ScrollBound2, BoundSize * 0.04f, Color.red); 
		}
	}
}
