// Stand-in for the Unity engine (not the engine): only what the game's code calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

    public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers, BasedOnClipBounds, BasedOnUserBounds }

    /// <summary>No samples: a name and a length.</summary>
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            // Only the length is kept; channels, _3D and stream are ignored, though Unity keeps
            // the channel count and applies those settings.
            return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    /// <summary>
    /// Nothing is heard: Play/Stop/Pause/PlayOneShot are logged through Host.Log, and a clip counts
    /// as playing until its length has passed in game time (always, when looping).
    /// </summary>
    public class AudioSource : Behaviour
    {
        bool _playing;
        float _startTime;
        float _pausedTime = -1f;
        float _pendingTime;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public bool bypassEffects;
        public float dopplerLevel = 1f;
        public bool ignoreListenerPause;
        public bool ignoreListenerVolume;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public float pan;
        public float panLevel = 1f;
        public int priority = 128;
        public AudioRolloffMode rolloffMode;
        public float spread;
        public AudioVelocityUpdateMode velocityUpdateMode;

        public bool isPlaying
        {
            get
            {
                if (!_playing || _pausedTime >= 0f || clip == null)
                    return false;
                return loop || Time.time - _startTime < clip.length;
            }
        }

        /// <summary>Seconds into the clip.</summary>
        public float time
        {
            get
            {
                if (clip == null || clip.length <= 0f)
                    return 0f;
                float t = _pausedTime >= 0f ? _pausedTime : _playing ? Math.Max(0f, Time.time - _startTime) : _pendingTime;
                return loop ? t % clip.length : Math.Min(t, clip.length);
            }
            set
            {
                if (_pausedTime >= 0f)
                    _pausedTime = value;
                else if (_playing)
                    _startTime = Time.time - value;
                else
                    _pendingTime = value;
            }
        }

        public int timeSamples
        {
            // This uses a fixed 44100 samples per second, where Unity uses the clip's own
            // frequency: a 22050 Hz clip 2 seconds in gives 88200 here but 44100 in Unity.
            get { return (int)(time * 44100f); }
            set { time = value / 44100f; }
        }

        public void Play()
        {
            if (clip == null)
                return;
            // Resumes after Pause, else starts from the start (or from a time set while stopped).
            _startTime = Time.time - (_pausedTime >= 0f ? _pausedTime : _playing ? 0f : _pendingTime);
            _pendingTime = 0f;
            _pausedTime = -1f;
            _playing = true;
            Host.Log("audio play " + clip.name + " on " + name + (loop ? " (loop)" : string.Empty));
        }

        /// <summary>Plays after delay seconds; counts as playing from now, as the engine does.</summary>
        public void PlayDelayed(float delay)
        {
            if (clip == null)
                return;
            _startTime = Time.time + delay;
            _pendingTime = 0f;
            _pausedTime = -1f;
            _playing = true;
            Host.Log("audio play " + clip.name + " on " + name + " after " + delay + "s" + (loop ? " (loop)" : string.Empty));
        }

        public void Stop()
        {
            if (_playing)
                Host.Log("audio stop " + (clip != null ? clip.name : string.Empty) + " on " + name);
            _playing = false;
            _pausedTime = -1f;
        }

        public void Pause()
        {
            if (!isPlaying)
                return;
            _pausedTime = time;
            Host.Log("audio pause " + clip.name + " on " + name);
        }

        /// <summary>Fire and forget: logged, does not change clip or isPlaying.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null)
                Host.Log("audio play one shot " + clip.name + " on " + name);
        }
    }

    public class AnimationClip : Object
    {
    }

    /// <summary>Holds clips by name; Play records which one plays. Nothing is animated.</summary>
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> _clips = new Dictionary<string, AnimationClip>();
        string _playing;

        public AnimationClip clip;
        public bool playAutomatically = true;
        public bool animatePhysics;
        public AnimationCullingType cullingType;

        /// <summary>
        /// This stays true after the first Play that finds its clip, since nothing here ends or
        /// stops it; Unity's turns false when the clip has finished.
        /// </summary>
        public bool isPlaying { get { return _playing != null; } }

        public void AddClip(AnimationClip clip, string newName)
        {
            _clips[newName] = clip;
        }

        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame)
        {
            // The frame range and loop frame are ignored and the whole clip is stored, where Unity
            // would make a clip of just those frames.
            _clips[newName] = clip;
        }

        public AnimationClip GetClip(string name)
        {
            AnimationClip c;
            return _clips.TryGetValue(name, out c) ? c : null;
        }

        public bool Play(string animation)
        {
            if (!_clips.ContainsKey(animation))
                return false;
            _playing = animation;
            return true;
        }
    }

    /// <summary>Holds the parameters set on it; nothing is animated.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value)
        {
            _bools[name] = value;
        }

        public bool GetBool(string name)
        {
            bool b;
            return _bools.TryGetValue(name, out b) && b;
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
    }

    /// <summary>Hermite curve through its keys, clamped at both ends.</summary>
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public float Evaluate(float time)
        {
            // This throws when keys was never set, because the field stays null; a new curve in
            // Unity has no keys and evaluates to 0.
            if (keys.Length == 0)
                return 0f;
            if (time <= keys[0].time)
                return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (time > b.time)
                    continue;
                float dt = b.time - a.time;
                if (dt <= 0f)
                    return b.value;
                float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                     + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }

    /// <summary>Legacy particles: settings are held, Emit is recorded in emitCount, nothing is simulated.</summary>
    public class ParticleEmitter : Component
    {
        public float minEnergy = 3f;
        public float maxEnergy = 3f;
        public float minEmission = 50f;
        public float maxEmission = 50f;
        public Vector3 worldVelocity;
        public Vector3 localVelocity;
        public int emitCount { get; private set; }

        public void Emit()
        {
            // Unity emits a random count between minEmission and maxEmission; here it is the
            // rounded mean, so 40 and 51 give 45.5, which rounds half to even to 46.
            Emit((int)Math.Round((minEmission + maxEmission) * 0.5f));
        }

        public void Emit(int count)
        {
            emitCount += count;
        }
    }

    public class ParticleAnimator : Component
    {
        public Color[] colorAnimation = { Color.white, Color.white, Color.white, Color.white, Color.white };
    }

    /// <summary>Shuriken: settings are held, Emit is recorded in emitCount, nothing is simulated.</summary>
    public class ParticleSystem : Component
    {
        public float startLifetime = 5f;
        public float startSpeed = 5f;
        public bool enableEmission = true;
        public int emitCount { get; private set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void Emit(int count)
        {
            emitCount += count;
        }
    }

    public class LensFlare : Behaviour
    {
    }
}
