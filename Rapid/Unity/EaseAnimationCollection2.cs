using UnityEngine;

namespace Rapid.Unity
{
    /// <summary>
    /// The ease animation.
    /// </summary>
    [System.Serializable]
    public class EaseAnimation2 : Rapid.Collections.IResource
    {
        [SerializeField]
        private EaseAnimationKeyframe2 startKey;
        [SerializeField]
        private EaseAnimationKeyframe2 endKey;
        [SerializeField]
        private string name = "animation1";
        [SerializeField]
        private EaseType easeType = EaseType.Linear;

        [SerializeField]
        private float time = 1.0f;
        /// <summary>
        /// The serialized default time is 1, but this cache starts at 1/10, so it stays wrong until
        /// TimeLength is assigned; Initialize does that by reassigning the current time.
        /// </summary>
        private float _timeInverse = 1.0f / 10f;

        /// <summary>
        /// The following animation.
        /// </summary>
        private EaseAnimation2 _next = null;

        /// <summary>
        /// Gets the name of the animation.
        /// </summary>
        /// <value>The name of the animation.</value>
        public string Name { get { return name; } }

        /// <summary>
        /// Gets the id of the animation for searching.
        /// </summary>
        /// <value>The identifier of the animation.</value>
        public string Id { get { return name; } }

        /// <summary>
        /// Sets the type of the ease.
        /// </summary>
        /// <value>The type of the ease.</value>
        public EaseType EaseType { set { easeType = value; } }

        /// <summary>
        /// Gets the animation run time length.
        /// </summary>
        /// <value>The length of the time.</value>
        public float TimeLength
        {
            get { return time; }
            set
            {
                time = value;
                // A zero time gives an infinite inverse, so any positive elapsed time reaches the
                // end on the first step.
                _timeInverse = 1.0f / time;
            }
        }

        /// <summary>
        /// Gets the inverse proper for animation (1 / total time).
        /// </summary>
        /// <value>The length of the time inverse.</value>
        public float TimeLengthInverse { get { return Application.isEditor ? (1.0f / time) : _timeInverse; } }

        /// <summary>
        /// Gets the next animation that might be played after this one.
        /// </summary>
        /// <value>The next.</value>
        public EaseAnimation2 Next { get { return _next; } }

        /// <summary>
        /// Initialize animation with the specified next.
        /// </summary>
        /// <param name="next">Next.</param>
        public void Initialize(EaseAnimation2 next)
        {
            _next = next;
            // Reassigning the property refreshes the cached inverse from the serialized time.
            TimeLength = time;
            EaseType = easeType;
        }

        public Vector2 GetPosition(float percent)
        {
            // The eased factor is applied with an unclamped lerp, so eases that overshoot 0..1 can
            // move past either keyframe.
            var p = EaseMath.Animate(easeType, percent);
            return new Vector2(Mathr.LerpUnclamped(p, startKey.Position.x, endKey.Position.x),
                Mathr.LerpUnclamped(p, startKey.Position.y, endKey.Position.y));
        }

        public float GetRotation(float percent)
        {
            // Rotation is passed straight to the ease as degrees, so a start of 350 and an end of
            // 10 turns back through 180 rather than taking the short 20 degree path.
            return EaseMath.Animate(easeType, percent, startKey.Rotation, endKey.Rotation);
        }

        public Vector2 GetScale(float percent)
        {
            var p = EaseMath.Animate(easeType, percent);
            return new Vector2(Mathr.LerpUnclamped(p, startKey.Scale.x, endKey.Scale.x), Mathr.LerpUnclamped(p, startKey.Scale.y, endKey.Scale.y));
        }

    }

    /// <summary>
    /// The ease animation collection.
    /// </summary>
    public class EaseAnimationCollection2 : ScriptableObject
    {
        public System.Collections.Generic.List<EaseAnimation2> Animations;

        /// <summary>
        /// Gets the animation by index
        /// </summary>
        /// <returns>The animation.</returns>
        /// <param name="index">Index.</param>
        public EaseAnimation2 GetAnimation(int index)
        {
            // An out-of-range index returns null instead of throwing; callers treat null as "no
            // animation".
            return (index < 0 || index >= Animations.Count) ? null : Animations[index];
        }

        /// <summary>
        /// Gets the animation by name
        /// </summary>
        /// <returns>The animation.</returns>
        /// <param name="name">Name.</param>
        public EaseAnimation2 GetAnimation(string name)
        {
            // Returns the first match by name; later duplicates are never reached.
            foreach (var a in Animations)
                if (a.Name == name)
                    return a;
            return null;
        }

        /// <summary>
        /// Returns the List struct enumerator so a foreach over the collection does not box.
        /// </summary>
        public System.Collections.Generic.List<EaseAnimation2>.Enumerator GetEnumerator()
        {
            return Animations.GetEnumerator();
        }
    }


    /// <summary>
    /// The keyframe for animation.
    /// </summary>
    [System.Serializable]
    public class EaseAnimationKeyframe2
    {
        public Vector2 Position = Vector2.zero;
        public Vector2 Scale = Vector2.one;
        public float Rotation = 0f;
        public Color Color = Color.white;
    }
}
