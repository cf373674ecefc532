// Stand-in for the game engine's API (not the engine): animation as recorded state only, nothing moves. The legacy
// Animation keeps a state per clip name whose time the frame loop advances; a state plays until its clip's length has
// passed at its speed unless it loops. The Animator keeps its parameters.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum AnimationBlendMode { Blend, Additive }

	public class AnimationClip : Object
	{
		public AnimationClip() { }
		public AnimationClip(string name, float length) { this.name = name; this.length = length; }
		// Read-only in the engine; settable here so the host can make clips.
		public float length { get; set; }
		public WrapMode wrapMode;
		// Poses an object at a time of the clip: nothing moves here.
		public void SampleAnimation(GameObject go, float time) { }
	}

	public class AnimationState
	{
		internal Animation owner;
		internal List<Transform> mixing = new List<Transform>();
		public string name;
		public AnimationClip clip;
		public float time, speed = 1f, weight;
		public int layer;
		public bool enabled;
		public AnimationBlendMode blendMode;
		WrapMode wrap;

		public WrapMode wrapMode { get { return wrap != WrapMode.Default ? wrap : clip.wrapMode != WrapMode.Default ? clip.wrapMode : owner.wrapMode; } set { wrap = value; } }
		public float length { get { return clip.length; } }
		public void AddMixingTransform(Transform mix, bool recursive = true) { mixing.Add(mix); }

		internal bool Loops { get { WrapMode w = wrapMode; return w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever; } }
		internal AnimationState Copy(Animation to) { AnimationState s = (AnimationState)MemberwiseClone(); s.owner = to; s.mixing = new List<Transform>(); return s; }
	}

	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();
		AnimationClip defaultClip;
		int liveFrame = -1;
		public bool playAutomatically = true;
		public WrapMode wrapMode;

		// The default clip; setting it adds a state for it.
		public AnimationClip clip { get { return defaultClip; } set { defaultClip = value; if (value != null && this[value.name] == null) AddClip(value, value.name); } }
		public AnimationState this[string name] { get { foreach (AnimationState s in states) if (s.name == name) return s; return null; } }
		public bool isPlaying { get { foreach (AnimationState s in states) if (s.enabled) return true; return false; } }
		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }

		// The state named newName plays a copy of the clip under that name.
		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null) { Debug.LogError("AddClip: the clip is null"); return; }
			AnimationClip c = clip;
			if (clip.name != newName) { c = (AnimationClip)Instantiate(clip); c.name = newName; }
			AnimationState s = this[newName];
			if (s == null) states.Add(s = new AnimationState { owner = this, name = newName });
			s.clip = c;
		}

		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }
		public bool Play() { return defaultClip != null && Play(defaultClip.name); }
		// Play and CrossFade stop the other states of the same layer (a cross-fade ends at once).
		public bool Play(string name)
		{
			AnimationState s = this[name];
			if (s == null) return false;
			foreach (AnimationState o in states) if (o != s && o.layer == s.layer) Halt(o);
			Start(s);
			return true;
		}
		public void CrossFade(string name, float fadeLength) { Play(name); }
		public void Stop() { foreach (AnimationState s in states) Halt(s); }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) Halt(s); }

		static void Start(AnimationState s) { if (!s.enabled) s.time = 0f; s.enabled = true; s.weight = 1f; }
		static void Halt(AnimationState s) { s.enabled = false; s.weight = 0f; s.time = 0f; }

		// A copy made by Instantiate gets its own states, its mixing transforms found at the same paths in the copy.
		internal override void AfterClone()
		{
			liveFrame = -1;
			List<AnimationState> old = states;
			states = new List<AnimationState>();
			foreach (AnimationState o in old)
			{
				AnimationState s = o.Copy(this);
				states.Add(s);
				foreach (Transform t in o.mixing) s.mixing.Add(Remap(t, o.owner.transform, transform));
			}
		}
		static Transform Remap(Transform t, Transform from, Transform to)
		{
			if (t == null || !t.IsChildOf(from)) return t;
			string path = "";
			for (Transform p = t; p != from; p = p.parent) path = p.name + (path == "" ? "" : "/" + path);
			return path == "" ? to : to.Find(path) ?? t;
		}

		// Each frame: an Animation that (re)appears plays its default clip when playAutomatically; enabled states of
		// live, enabled Animations advance by dt * speed; finished ones that do not loop stop (ClampForever holds at
		// the end and keeps playing).
		internal static void StepAll(float dt)
		{
			foreach (Animation a in Engine.Live<Animation>())
			{
				if (!a.enabledField) { a.liveFrame = -1; continue; }
				if (a.liveFrame < Time.frameCount - 1 && a.playAutomatically && !a.isPlaying) a.Play();
				a.liveFrame = Time.frameCount;
				foreach (AnimationState s in a.states)
				{
					if (!s.enabled) continue;
					s.time += dt * s.speed;
					if (s.Loops || (s.speed >= 0f ? s.time < s.length : s.time > 0f)) continue;
					Halt(s);
				}
			}
		}
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, int> ints = new Dictionary<string, int>();
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
		public float speed = 1f;

		public void SetFloat(string name, float value) { floats[name] = value; }
		// Damped: moves toward the value by deltaTime / dampTime of the way.
		public void SetFloat(string name, float value, float dampTime, float deltaTime) { float v = GetFloat(name); floats[name] = dampTime > 0f ? v + (value - v) * Mathf.Clamp01(deltaTime / dampTime) : value; }
		public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }
		public void SetInteger(string name, int value) { ints[name] = value; }
		public int GetInteger(string name) { int v; return ints.TryGetValue(name, out v) ? v : 0; }
		public void SetBool(string name, bool value) { bools[name] = value; }
		public void SetTrigger(string name) { bools[name] = true; }
		public void SetLayerWeight(int layer, float weight) { layerWeights[layer] = weight; }
	}
}
