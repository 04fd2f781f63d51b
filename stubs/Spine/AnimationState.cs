// Stand-in for the Spine runtime (namespace Spine): skeleton data of animation names, durations and event times, and an AnimationState that plays tracks on game time firing Start, Event, Complete and End.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Spine
{
	public class ExposedList<T>
	{
		public T[] Items = new T[0];
		public int Count;
		internal void Add(T item)
		{
			if (Count == Items.Length) Array.Resize(ref Items, Math.Max(4, Count * 2));
			Items[Count++] = item;
		}
	}

	public class EventData
	{
		public string Name { get; private set; }
		internal EventData(string name) { Name = name; }
	}

	public class Event
	{
		public EventData Data { get; private set; }
		public int Int;
		public float Float;
		public string String;
		/// <summary>
		/// Spine exposes an event's time as the public Time property; this stub keeps it internal.
		/// </summary>
		internal readonly float m_time;
		internal Event(float time, EventData data) { m_time = time; Data = data; }
	}

	public class Animation
	{
		public string Name { get; private set; }
		public float Duration { get; private set; }
		internal readonly List<Event> m_events = new List<Event>();
		internal Animation(string name, float duration) { Name = name; Duration = duration; }
	}

	public class SkeletonData
	{
		internal static readonly SkeletonData s_empty = new SkeletonData();
		public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();

		public Animation FindAnimation(string name)
		{
			for (int i = 0; i < Animations.Count; i++) if (Animations.Items[i].Name == name) return Animations.Items[i];
			return null;
		}

		/// <summary>{"animations":{"idle":{"duration":1.0,"events":[{"name":"hit","time":0.3,"int":0,"float":0,"string":""}]}}}</summary>
		internal static SkeletonData parse(string json)
		{
			var data = new SkeletonData();
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				if (!doc.RootElement.TryGetProperty("animations", out JsonElement anims)) return data;
				foreach (JsonProperty a in anims.EnumerateObject())
				{
					JsonElement v;
					var anim = new Animation(a.Name, a.Value.TryGetProperty("duration", out v) ? v.GetSingle() : 0f);
					if (a.Value.TryGetProperty("events", out JsonElement evs))
						foreach (JsonElement e in evs.EnumerateArray())
							anim.m_events.Add(new Event(e.TryGetProperty("time", out v) ? v.GetSingle() : 0f, new EventData(e.GetProperty("name").GetString()))
							{
								Int = e.TryGetProperty("int", out v) ? v.GetInt32() : 0,
								Float = e.TryGetProperty("float", out v) ? v.GetSingle() : 0f,
								String = e.TryGetProperty("string", out v) ? v.GetString() : null,
							});
					anim.m_events.Sort((x, y) => x.m_time.CompareTo(y.m_time));
					data.Animations.Add(anim);
				}
			}
			return data;
		}
	}

	/// <summary>Bones, slots and attachments are not modelled, so the setup pose has nothing to restore.</summary>
	public class Skeleton
	{
		public void SetToSetupPose() { }
		public void SetSlotsToSetupPose() { }
	}

	public class TrackEntry
	{
		public Animation Animation { get; private set; }
		public bool Loop { get; set; }
		public float TimeScale { get; set; } = 1f;
		public float TrackTime { get; set; }
		public event AnimationState.TrackEntryDelegate Start, End, Complete;
		public event AnimationState.TrackEntryEventDelegate Event;
		internal float m_delay, m_last = -1f;
		internal TrackEntry m_next;
		internal TrackEntry(Animation animation, bool loop) { Animation = animation; Loop = loop; }

		internal void on_start() { Start?.Invoke(this); }
		internal void on_end() { End?.Invoke(this); }
		internal void on_complete() { Complete?.Invoke(this); }
		internal void on_event(Spine.Event e) { Event?.Invoke(this, e); }
	}

	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Spine.Event e);
		public event TrackEntryDelegate Start, End, Complete;
		public event TrackEntryEventDelegate Event;
		public float TimeScale { get; set; } = 1f;

		readonly SkeletonData m_data;
		readonly List<TrackEntry> m_tracks = new List<TrackEntry>();
		internal readonly object m_owner;

		internal AnimationState(SkeletonData data, object owner) { m_data = data; m_owner = owner; }

		public TrackEntry GetCurrent(int trackIndex) { return trackIndex < m_tracks.Count ? m_tracks[trackIndex] : null; }

		// An animation the skeleton lacks plays as a zero-length one, so its Complete still fires.
		Animation find(string name) { return m_data.FindAnimation(name) ?? new Animation(name, 0f); }

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			// Spine throws ArgumentException for an animation name the skeleton lacks; here find
			// substitutes a zero-length one instead.
			var entry = new TrackEntry(find(animationName), loop);
			TrackEntry cur = GetCurrent(trackIndex);
			while (m_tracks.Count <= trackIndex) m_tracks.Add(null);
			m_tracks[trackIndex] = entry;
			// Spine fires Interrupt for the replaced entry and End only after the mix out; this
			// stub has no Interrupt and no mixing, so End comes at once.
			if (cur != null) end(cur);
			if (m_tracks[trackIndex] == entry) { entry.on_start(); Start?.Invoke(entry); }
			return entry;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			TrackEntry last = GetCurrent(trackIndex);
			if (last == null) return SetAnimation(trackIndex, animationName, loop);
			while (last.m_next != null) last = last.m_next;
			var entry = new TrackEntry(find(animationName), loop);
			if (delay <= 0f)
			{
				// Queued behind the last entry: it starts when that one completes (a loop: at the end of its current lap).
				float d = last.Animation.Duration;
				// Spine also subtracts the mix duration between the two animations from this
				// delay; with no mixing here, the next entry starts at the full end.
				delay += last.Loop && d > 0f ? d * (1 + (int)(last.TrackTime / d)) : Math.Max(d, last.TrackTime);
			}
			entry.m_delay = delay;
			last.m_next = entry;
			return entry;
		}

		public void ClearTrack(int trackIndex)
		{
			TrackEntry cur = GetCurrent(trackIndex);
			if (cur == null) return;
			m_tracks[trackIndex] = null;
			end(cur);
		}

		void end(TrackEntry e) { e.m_next = null; e.on_end(); End?.Invoke(e); }

		/// <summary>
		/// In Spine, Update only advances time and Apply fires Event and Complete through a queue;
		/// this stub has no Apply and fires every callback inline from Update.
		/// </summary>
		public void Update(float delta)
		{
			delta *= TimeScale;
			for (int i = 0; i < m_tracks.Count; i++)
			{
				TrackEntry e = m_tracks[i];
				if (e == null) continue;
				float t = e.TrackTime + delta * e.TimeScale;
				while (advance(i, e, t) && e.m_next != null && e.TrackTime >= e.m_next.m_delay)
				{
					TrackEntry n = e.m_next;
					t = e.TrackTime - n.m_delay;
					m_tracks[i] = n;
					end(e);
					if (m_tracks[i] != n) break;
					n.on_start();
					Start?.Invoke(n);
					if (m_tracks[i] != n) break;
					e = n;
				}
			}
		}

		/// <summary>Moves the entry to track time <paramref name="to"/>, firing the events and loop ends passed; false once the entry is no longer current.</summary>
		bool advance(int track, TrackEntry e, float to)
		{
			float from = e.m_last, d = e.Animation.Duration;
			e.TrackTime = e.m_last = to;
			for (int lap = e.Loop && d > 0f && from > 0f ? (int)(from / d) : 0; ; lap++)
			{
				float start = lap * d;
				if (start > to || (lap > 0 && !e.Loop)) break;
				foreach (Spine.Event ev in e.Animation.m_events)
				{
					float at = start + ev.m_time;
					if (at <= from || at > to) continue;
					e.on_event(ev);
					if (m_tracks[track] != e) return false;
					Event?.Invoke(e, ev);
					if (m_tracks[track] != e) return false;
				}
				if (start + d > from && start + d <= to)
				{
					e.on_complete();
					if (m_tracks[track] != e) return false;
					Complete?.Invoke(e);
					if (m_tracks[track] != e) return false;
				}
				if (d <= 0f) break;
			}
			return true;
		}
	}
}
