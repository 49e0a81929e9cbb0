/*
 * Tests AniModule's timed animation events, along with the helpers for delayed animation start,
 * timed destruction and hit effects, by stepping the engine with Frames and reading results from
 * receiver components. AniModule events reach SceneCalls by method name, either on the module's
 * own object or on the object given to SetCallback. Log output is captured through Debug.onLog so
 * tests can assert on what the module reports for bad data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TelteLor.Scene;
using Xunit;

namespace TelteLor.Tests
{
	/// <summary>
	/// Receives events by method name: each animation event appends its key name and keeps its
	/// param, so tests can check both order and payload.
	/// </summary>
	public class SceneCalls : MonoBehaviour
	{
		public List<string> got = new List<string>();
		public UnityEngine.Object param;
		void OnDSAni_Event(AniModule.EventInstance e) { got.Add(e.key.name); param = e.param; }
		void OnFadeScreenEffect() { got.Add("fade"); }
	}

	public class AniTests : EngineTest
	{
		readonly List<string> logs = new List<string>();
		/// <summary>
		/// Kept in a field so Dispose can remove this same delegate from the static onLog event;
		/// otherwise later tests would still append to this instance's list.
		/// </summary>
		readonly Action<LogType, string> hook;

		public AniTests()
		{
			hook = (t, s) => logs.Add(s);
			Debug.onLog += hook;
		}

		public override void Dispose()
		{
			Debug.onLog -= hook;
			base.Dispose();
		}

		// One "attack" clip (1.2 s at 30 fps); an AniData with the given keys for each comma-separated name.
		static AniModule Ani(string names, params (int frame, string name)[] keys)
		{
			return Make<AniModule>("ani", m =>
			{
				m.gameObject.AddComponent<Animation>().AddClip(new AnimationClip { name = "attack", length = 1.2f, frameRate = 30f }, "attack");
				// Every comma-separated name gets its own AniData with the same keys, so duplicate
				// or clipless names can be tested; keys pass through in the order given, unsorted.
				m.anis = names.Split(',').Select(n => new AniModule.AniData
				{
					name = n,
					events = keys.Select(k => new AniModule.EventKey { frame_time = k.frame, name = k.name }).ToArray(),
				}).ToArray();
			});
		}

		[Fact]
		public void CrossFadeQueuedPlaysTheClipAndSendsEachEventAtItsFrame()
		{
			// Keys are listed out of time order; at 30 fps, frame 15 is 0.5 s into the 1.2 s clip.
			// The receiver sits on the module's own object, which gets the events when no callback
			// is set.
			AniModule m = Ani("attack", (15, "hit"), (0, "start"));
			SceneCalls rec = m.gameObject.AddComponent<SceneCalls>();
			Frames();
			// The value returned for a known clip is its length.
			Assert.Equal(1.2f, m.CrossFadeQueued("attack", 0.1f, null));
			Assert.True(m.ani.IsPlaying("attack"));
			Frames();
			Assert.Equal(new[] { "start" }, rec.got);
			// Thirty frames after the start are not yet enough for the 0.5 s key, and two more
			// are.
			Frames(29);
			Assert.Single(rec.got);
			Frames(2);
			Assert.Equal(new[] { "start", "hit" }, rec.got);
		}

		[Fact]
		public void EventsDueTogetherGoOnePerFrameInTimeOrderToTheCallbackObject()
		{
			// Two keys share frame 0, so they fall due together.
			AniModule m = Ani("attack", (30, "late"), (0, "a"), (0, "b"));
			SceneCalls rec = new GameObject("rec").AddComponent<SceneCalls>();
			GameObject param = new GameObject("param");
			m.SetCallback(rec.gameObject);
			m.CrossFadeQueued("attack", 0f, param);
			Frames();
			// Only one of the two due events is sent on the first frame, and the other follows on
			// the next.
			Assert.Single(rec.got);
			Frames();
			// Sorted because the order between two keys with the same time is not what this test
			// checks.
			Assert.Equal(new[] { "a", "b" }, rec.got.OrderBy(s => s));
			// The param given to CrossFadeQueued arrives with each event.
			Assert.Same(param, rec.param);
			Frames(60);
			Assert.Equal("late", rec.got[2]);
		}

		[Fact]
		public void RepeatedOrUnknownNamesAreLoggedAndAnUnknownClipGivesATenthOfASecond()
		{
			// The repeated 'attack' and 'ghost', which has no clip, are both reported while the
			// module is built, before any frame runs.
			AniModule m = Ani("attack,attack,ghost", (0, "start"));
			SceneCalls rec = m.gameObject.AddComponent<SceneCalls>();
			Assert.Contains("already ani added : attack", logs);
			Assert.Contains("can't find ani : ghost", logs);
			logs.Clear();
			// An unknown clip is logged again when it is played, and it yields 0.1 instead of a
			// length.
			Assert.Equal(0.1f, m.CrossFadeQueued("ghost", 0f, null));
			Assert.Contains("can't find ani : ghost", logs);
			m.CrossFadeQueued("attack", 0f, null);
			Frames(3);
			// Despite the repeated entry, 'start' is delivered only once.
			Assert.Equal(new[] { "start" }, rec.got);
		}

		[Fact]
		public void DelayStartPlaysAfterItsDelayAndDestroyDelayTimeRemovesTheObject()
		{
			DelayStartAnimation d = Make<DelayStartAnimation>("anim", c =>
			{
				// The start delay and the destruction delay are both 0.5 s, so the frame counts 29
				// and 32 bracket both deadlines.
				c.delay_time = 0.5f;
				c.gameObject.AddComponent<Animation>().clip = new AnimationClip { name = "idle" };
			});
			GameObject fx = new GameObject("fx");
			DestroyDelayTime.Setup(fx, 0.5f);
			Frames(29);
			Assert.False(d.animation.isPlaying);
			// Unity's overloaded == is used because a destroyed object compares equal to null
			// while the C# reference is still set.
			Assert.True(fx != null);
			Frames(3);
			Assert.True(d.animation.isPlaying);
			Assert.True(fx == null);
		}

		[Fact]
		public void ReenablingWaitsTheDelayAgainAndDestroyWithoutSetupIsImmediate()
		{
			DelayStartAnimation d = Make<DelayStartAnimation>("anim", c =>
			{
				c.delay_time = 0.2f;
				c.gameObject.AddComponent<Animation>().clip = new AnimationClip { name = "idle" };
			});
			Frames(20);
			// Stopping the clip and toggling the object inactive and active restarts the wait: 5
			// frames later it is still idle, and 15 frames later it plays again.
			d.animation.Stop();
			d.gameObject.SetActive(false);
			d.gameObject.SetActive(true);
			Frames(5);
			Assert.False(d.animation.isPlaying);
			Frames(10);
			Assert.True(d.animation.isPlaying);

			GameObject fx = new GameObject("fx");
			// Added without Setup, the component destroys its object on the next frame.
			fx.AddComponent<DestroyDelayTime>();
			Frames();
			Assert.True(fx == null);
		}

		[Fact]
		public void DeleteNowDestroysTheShotAndPlaysTheHitEffectAtTheTarget()
		{
			Transform target = new GameObject("target").transform;
			target.position = new Vector3(4f, 0f, 2f);
			GameObject hit = new GameObject("hit");
			Animation a = hit.AddComponent<Animation>();
			a.clip = new AnimationClip { name = "boom" };
			ParticleSystem ps = hit.AddComponent<ParticleSystem>();
			ps.loop = false;
			// Setting up the shot leaves the hit effect root inactive until the shot is removed.
			GravityEffect g = Make<GravityEffect>("shot", e => { e.hit_effect_root = hit.transform; e.gravity_target = target; });
			Assert.False(hit.activeSelf);
			Frames();
			// DeleteNow removes the shot, turns on the hit effect, moves it to the target and
			// starts its animation and particles.
			g.DeleteNow();
			Frames();
			Assert.True(g == null);
			Assert.True(hit.activeSelf);
			Assert.True(hit.transform.position == target.position);
			Assert.True(a.isPlaying);
			Assert.True(ps.isPlaying);
		}

		[Fact]
		public void RestartReachesInactiveChildrenButSkipsLoopsAndClipless()
		{
			GameObject root = new GameObject("root");
			GameObject child = new GameObject("child");
			child.transform.SetParent(root.transform);
			child.SetActive(false);
			Animation anim = child.AddComponent<Animation>();
			anim.clip = new AnimationClip { name = "boom" };
			// The child stays inactive, yet its clip and its non-looping particles are still
			// restarted.
			ParticleSystem once = child.AddComponent<ParticleSystem>();
			once.loop = false;
			Animation clipless = root.AddComponent<Animation>();
			// The clipless Animation and the particle system never set to non-looping must be left
			// unstarted.
			ParticleSystem looping = root.AddComponent<ParticleSystem>();
			GravityEffect.Restart_Particle_n_Anis(root.transform);
			Assert.True(anim.isPlaying);
			Assert.True(once.isPlaying);
			Assert.False(clipless.isPlaying);
			Assert.False(looping.isPlaying);
		}
	}
}
