namespace Rapid.Sprites
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Rapid;
	using Rapid.Collections;
	using Rapid.Xml;
	using UnityEngine;
	
	/// <summary>
	/// Contains a sequence of frames and loop information.
	/// </summary>
	public sealed class SpriteAnimation : IEnumerable<SpriteFrameReference>, IResource
	{
		/// <summary>
		/// The resource's ID.
		/// </summary>
		private string _resourceId = "";
		/// <summary>
		/// The friendlt name of the animation.
		/// </summary>
		private string _name = "";
		/// <summary>
		/// The owning sheet. This animation is in read-only mode.
		/// </summary>
		private ISpriteSheet _sheet = null;
		/// <summary>
		/// The loop count, -X for infinite.
		/// </summary>
		private int _loopCycles = -1;
		/// <summary>
		/// The loop mode.
		/// </summary>
		private LoopMode _loopMode = LoopMode.Normal;
		/// <summary>
		/// The frame to start looping on. This is used only when LoopMode is set to Continue.
		/// </summary>
		private int _loopStart = 0;
		/// <summary>
		/// The next animation on the read-only sheet.
		/// </summary>
		private SpriteAnimation _nextAnimation = null;
		/// <summary>
		/// Stored animation frames and lengths.
		/// </summary>
		private List<SpriteFrameReference> _frames = null;
		/// <summary>
		/// Stores offsets for each position.
		/// </summary>
		private List<Vector2> _offsets = null;
		/// <summary>
		/// Contains the number of millisconds each frame should be rendered.
		/// </summary>
		private List<float> _frameLengths = null;
		/// <summary>
		/// Total length of the animation.
		/// </summary>
		private float _totalLength = 0;
		/// <summary>
		/// Inverted for speed.
		/// </summary>
		private float _totalLengthInverse = 0;

		public SpriteAnimation()
		{
		}
		
		/// <summary>
		/// Loads an animation from XML.
		/// </summary>
		/// <param name="fromNode">Animation node.</param>
		/// <param name="sheet">Owning sheet.</param>
		public SpriteAnimation(XmlNode fromNode, ISpriteSheet sheet)
		{
			// The sheet must be assigned before FromXml, because reading the Next attribute and
			// every frame name looks them up on it.
			_sheet = sheet;
			FromXml(fromNode);
		}
		
		/// <summary>
		/// Gets the resource ID.
		/// </summary>
		public string Id
		{
			get {
				return _resourceId;
			}
		}
		
		/// <summary>
		/// Gets the friendly Name of this animation.
		/// </summary>
		public string Name
		{
			get {
				return _name;
			}
		}
		
		/// <summary>
		/// Gets the animation frames.
		/// </summary>
		public List<SpriteFrameReference> Frames
		{
			get {
				return _frames;
			}
		}
		
		/// <summary>
		/// Gets the number of frames this animation contains.
		/// </summary>
		public int FrameCount
		{
			get {
				return (_frames == null) ? 0 : _frames.Count;
			}
		}
		
		/// <summary> Gets the number of animation cycles. Values below 0 are infinite. </summary>
		public int LoopCycles
		{
			get {
				return _loopCycles;
			}
		}
		
		/// <summary>
		/// Gets the logic that will occur once this animation is completed.
		/// </summary>
		public LoopMode LoopMode
		{
			get {
				return _loopMode;
			}
		}
		
		/// <summary>
		/// Gets the frame to start looping on.
		/// </summary>
		public int LoopStart
		{
			get {
				return _loopStart;
			}
		}
		
		/// <summary>
		/// Gets this animation's next animation, or null.
		/// </summary>
		public SpriteAnimation Next
		{
			get {
				return _nextAnimation;
			}
		}
		
		public List<SpriteFrameReference>.Enumerator GetEnumerator()
		{
			return _frames.GetEnumerator();
		}
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        IEnumerator<SpriteFrameReference> IEnumerable<SpriteFrameReference>.GetEnumerator()
        {
            return GetEnumerator();
        }
		
		/// <summary>
		/// Gets a valid frame index in the animation.
		/// </summary>
		/// <param name="frame">Frame to check.</param>
		/// <returns>A valid index.</returns>
		public int ClampFrame(int frame)
		{
			// Indices below 0 become 0 and indices past the end become the last frame; with an
			// empty frame list this returns -1.
			return (frame >= 0) ? (frame < _frames.Count) ? frame : _frames.Count - 1 : 0;
		}
		
		/// <summary>
		/// Gets a frame reference.
		/// </summary>
		/// <param name="index">Index of frame to retrieve.</param>
		/// <returns>The sprite frame reference at the index.</returns>
		public SpriteFrameReference GetFrame(int index)
		{
			return _frames[index];
		}
		
		/// <summary>
		/// Gets a frame's elapsed time
		/// </summary>
		/// <param name="index">Index of frame to check.</param>
		/// <returns>Elapsed time of the frame.</returns>
		public float GetFrameLength(int index)
		{
			return _frameLengths[index];
		}
		
		/// <summary>
		/// Adjusts the time for looping and returns a percent.
		/// </summary>
		/// <param name="time">Total elapsed time of the animation so far.</param>
		/// <returns>The time percentage to sample (0.0f - 1.0f)</returns>
		public float GetPercent(float time)
		{
			// Times past the total length wrap by modulo, so with a total of 400 ms a time of 500
			// gives 100 * (1/400) = 0.25. A time exactly equal to the total returns 1.0 rather
			// than 0.
			return (time > _totalLength) ? (time % _totalLength) * _totalLengthInverse : (time * _totalLengthInverse);
		}
		
		/// <summary>
		/// Gets the total time in milliseconds to get to the given frame.
		/// </summary>
		/// <param name="index">Index of the frame to get.</param>
		/// <returns></returns>
		public float GetTimeToFrame(int index)
		{
			float time = 0;
			// Indices past the end are capped at the frame count, so asking for any larger index
			// returns the full length.
			for (int i = 0, m = Mathr.Min(index, _frames.Count); i < m; i++) {
				time += _frameLengths[i];
			}
			return time;
		}
		
		/// <summary>
		/// Calculates the frame index for a given time relative to this animation.
		/// </summary>
		/// <param name="time">Current time in milliseconds since the first frame.</param>
		/// <returns>Index of the frame required for the time.</returns>
		public int Sample(float time)
		{
			int numFrames = FrameCount;
			float elapsed = 0;
			
			// Frames are checked in order against a running sum; with lengths 100, 50 and 200, a
			// time of 120 passes 100 and falls below 150, giving frame 1.
			for (int i = 0; i < numFrames; i++) {
				elapsed += _frameLengths[i];
				if (time < elapsed) {
					return i;
				}
			}
			
			// Times at or past the total return the last frame, and an empty animation returns -1.
			return numFrames - 1;
		}
		
		/// <summary>
		/// Gets the distance from the first to end frame.
		/// </summary>
		/// <returns>Total length of the animation.</returns>
		public float GetTotalTime()
		{
			// A cached total above zero is returned as is; a zero total is recomputed on every
			// call.
			if (_totalLength > 0) {
				return _totalLength;
			}
			_totalLength = 0;
			for (int i = 0; i < _frameLengths.Count; i++) {
				_totalLength += _frameLengths[i];
			}
			// If every frame length is zero the inverse becomes infinity, and GetPercent then
			// yields NaN or infinity.
			_totalLengthInverse = 1.0f / _totalLength;
			return _totalLength;
		}
		
		/// <summary>
		/// Reads the animation data from the given reader and assigns the owning sheet.
		/// </summary>
		/// <param name="reader">Binary reader to read animation from.</param>
		/// <param name="sheet">Sheet that owns this animation.</param>
		public void ReadBytes(System.IO.BinaryReader reader, SpriteSheet sheet)
		{
			_sheet = sheet;
			
			if (_sheet == null) {
				// Frames and the next animation are resolved through the sheet, so a null sheet
				// cannot be read.
				throw new Exception("Can't serialize without Sheet assigned");
			}
			
			_resourceId = reader.ReadString();
			_name = reader.ReadString();
			_loopCycles = reader.ReadInt32();
			// The loop mode is stored as a single byte, so it must match the order ToXml and the
			// writer use.
			_loopMode = (LoopMode)reader.ReadByte();
			_loopStart = reader.ReadInt32();
			
			int numFrames = reader.ReadInt32();
			// The initial capacity is held between 8 and 1024 whatever count the stream reports;
			// existing lists are reused and cleared.
			_frames = _frames ?? new List<SpriteFrameReference>(Mathr.Clamp(numFrames, 8, 1024));
			_frames.Clear();
			_frameLengths = _frameLengths ?? new List<float>(_frames.Capacity);
			_frameLengths.Clear();
			_totalLength = 0;
			for (int i = 0; i < numFrames; i++) {
				int frame = reader.ReadInt32();
				float length = reader.ReadSingle();
				_frames.Add(new SpriteFrameReference(frame, _sheet));
				_frameLengths.Add(length);
				_totalLength += length;
			}
			
			// A count of zero or all zero lengths leaves the total at 0 and makes this inverse
			// infinity.
			_totalLengthInverse = 1.0f / _totalLength;
			int nextIndex = reader.ReadInt32();
			// Next is stored as an index into the sheet's animations and is only resolved if that
			// animation is already in the list; a negative or out-of-range index gives no next
			// animation.
			_nextAnimation = (nextIndex < 0 || nextIndex >= _sheet.Animations.Count) ? null : _sheet.Animations[nextIndex];
		}
		
		/// <summary>
		/// Converts this animation into an Xml node.
		/// </summary>
		/// <returns>Save node.</returns>
		public XmlNode ToXml()
		{
			XmlNode node = new XmlNode("Animation");
			node.CreateAttribute("ResourceId", _resourceId);
			node.CreateAttribute("Name", _name);
			node.CreateAttribute("LoopCycles", _loopCycles);
			node.CreateAttribute("LoopType", _loopMode);
			node.CreateAttribute("LoopStart", _loopStart);
			// Next is written by Id and is resolved again by the sheet on load, so the target
			// animation must exist on the sheet by then.
			if (_nextAnimation != null) {
				node.CreateAttribute("Next", _nextAnimation.Id);
			}
			for (int i = 0; i < FrameCount; i++) {
				SpriteFrameReference frame = _frames[i];
				XmlNode link = frame.SaveLink();
				link.CreateAttribute("Time", _frameLengths[i]);
				node.Add(link);
			}
			return node;
		}
		
		/// <summary>
		/// Loads this animation from an Xml node.
		/// </summary>
		/// <param name="node">Save node.</param>
		public void FromXml(XmlNode node)
		{
			// Attributes are read first, because ReadFrames clamps the LoopStart value they set.
			ReadAttributes(node);
			ReadFrames(node);					
		}
		
		/// <summary>
		/// Deserializes attributes from the given node (does not deserialize frames).
		/// </summary>
		private void ReadAttributes(XmlNode node)
		{
			_resourceId = node.GetAttribute("ResourceId").Value;
			_name = node.GetAttribute("Name").Value;
			// Missing attributes fall back to the field defaults: infinite loops, Normal mode and
			// start frame 0.
			_loopCycles = node.TryGetAttributeValue<int>("LoopCycles", -1);
			_loopMode = node.TryGetAttributeValue<LoopMode>("LoopType", LoopMode.Normal);
			_loopStart = node.TryGetAttributeValue<int>("LoopStart", 0);
			
			XmlAttribute next;
			if (node.TryGetAttribute("Next", out next)) {
				_nextAnimation = _sheet.FindSpriteAnimation(next.Value);
			}
		}
		
		/// <summary>
		/// Deserializes frames from the given node.
		/// </summary>
		/// <param name="node">Animation XML node.</param>
		private void ReadFrames(XmlNode node)
		{
			_frames = _frames ?? new List<SpriteFrameReference>(node.Count);
			_frames.Clear();
			_frameLengths = _frameLengths ?? new List<float>(node.Count);
			_frameLengths.Clear();
			_totalLength = 0;
			
			// read frames
			foreach (XmlNode curFrame in node) {

				// get frame
				string frame = curFrame.GetAttribute("Frame").Value;
				// The literal name "Null" stores an empty frame reference instead of looking one
				// up on the sheet.
				_frames.Add((frame != SpriteFrameReference.NullName) ? _sheet.FindFrame(frame) : SpriteFrameReference.Null);

				// get Time
				float time = curFrame.GetAttribute("Time").ValueFloat;
				_frameLengths.Add(time);
				_totalLength += time;
			}
			
			_totalLengthInverse = 1.0f / _totalLength;
			// LoopStart may equal the frame count, one past the last valid index.
			Mathr.Clamp(ref _loopStart, 0, _frames.Count);
		}
	}
}
