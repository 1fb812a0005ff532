// Stand-in for Unity's Animation: clips are names with a length, played in turn by game time, a
// queued clip starting its fade before the one it follows ends. Each clip logs its name as it
// starts, the stand-in's picture of the screen; nothing is blended.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueueMode
	{
		CompleteOthers,
		PlayNow
	}

	public class AnimationClip : Object
	{
		public float length;
	}

	public class AnimationState : Object
	{
		public AnimationClip clip;
	}

	public class Animation : Behaviour, IEnumerable
	{
		private Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		private List<(AnimationState state, float fadeLength)> queued = new List<(AnimationState, float)>();
		private AnimationState playing;
		private float startedAt;

		public void AddClip(AnimationClip clip, string newName)
		{
			states[newName] = new AnimationState { name = newName, clip = clip };
		}

		public AnimationState this[string name] => states.GetValueOrDefault(name);

		public IEnumerator GetEnumerator()
		{
			return states.Values.GetEnumerator();
		}

		// CompleteOthers waits for the clips before it; PlayNow drops them and starts at once.
		public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers)
		{
			frame();
			if (queue == QueueMode.PlayNow)
				queued.Clear();
			if (queue == QueueMode.PlayNow || queued.Count == 0 && ended)
				playing = null;

			queued.Add((this[animation], fadeLength));
			frame();
			return this[animation];
		}

		public bool IsPlaying(string name)
		{
			frame();
			return playing != null && playing.name == name;
		}

		private float endsAt => startedAt + playing.clip.length - (queued.Count > 0 ? queued[0].fadeLength : 0);

		private bool ended => playing == null || Time.time >= endsAt;

		// The last clip stays playing until another is queued.
		internal void frame()
		{
			while (queued.Count > 0 && ended)
			{
				startedAt = playing == null ? Time.time : endsAt;
				playing = queued[0].state;
				queued.RemoveAt(0);
				Debug.Log("Clip " + playing.name);
			}
		}
	}
}
