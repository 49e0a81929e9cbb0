/*
 * Tests the util containers (MultiMap, ObjCache, Queue), the masked sec_ value types, child
 * search, the math and random helpers, Bezier curves, the string helpers, colour stepping and
 * movie playback. Raw reads a non-public instance field by reflection, so a test can see that the
 * stored form of a sec_ value differs from the value read back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace TelteLor.Tests
{
	public class UtilTests : EngineTest
	{
		static object Raw(object o, string field)
		{
			return o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		[Fact]
		public void MultiMapObjCacheAndQueueKeepTheirValues()
		{
			MultiMap<string, int> mm = new MultiMap<string, int>();
			mm.Add("a", 1);
			mm.Add("b", 2);
			// A key may hold duplicate values, and Keys lists each key once, in the order first
			// added.
			mm.Add("a", 1);
			Assert.Equal(new[] { 1, 1 }, mm["a"]);
			Assert.Equal(new[] { "a", "b" }, mm.Keys);

			List<List<int>> popped = new List<List<int>>();
			// The first callback runs when a cached object is popped again, and the second when
			// one is pushed, which here clears it.
			ObjCache<List<int>> cache = new ObjCache<List<int>>(l => popped.Add(l), l => l.Clear());
			List<int> x = cache.Pop();
			x.Add(5);
			cache.Push(x);
			Assert.Empty(x);
			Assert.Same(x, cache.Pop());
			// Only the reused pop ran the pop action; the first Pop made a new list without it.
			Assert.Same(x, Assert.Single(popped));

			TelteLor.Queue q = new TelteLor.Queue();
			GameObject g1 = new GameObject("1"), g2 = new GameObject("2");
			q.Push(g1);
			q.Push(g2);
			// GetAt counts from the front, the next item to be popped.
			Assert.Same(g2, q.GetAt(1));
			Assert.Same(g1, q.Pop());
			Assert.Same(g2, q.Pop());
			Assert.Equal(0, q.count);
		}

		[Fact]
		public void MultiMapMissingKeyListIsNotStoredAndClearEmptiesHandedOutLists()
		{
			MultiMap<string, int> mm = new MultiMap<string, int>();
			// For a missing key, the indexer hands out a list that isn't stored, so adding to it
			// changes nothing.
			mm["x"].Add(1);
			Assert.False(mm.HasKey("x"));
			mm.Add("a", 1);
			List<int> la = mm["a"];
			mm.Clear();
			// Clear empties lists handed out earlier as well, not just the map's own entries.
			Assert.Empty(la);
			Assert.Equal(0, mm.Count);
		}

		[Fact]
		public void ObjCacheMakesNewObjectsWithoutThePopActionAndHandsBackInFifoOrder()
		{
			int pops = 0;
			ObjCache<List<int>> cache = new ObjCache<List<int>>(l => pops++, null);
			List<int> a = cache.Pop(), b = new List<int>();
			Assert.NotNull(a);
			Assert.Equal(0, pops);
			cache.Push(a);
			cache.Push(b);
			// Pushed objects come back in FIFO order, and the pop action runs once for each reuse.
			Assert.Same(a, cache.Pop());
			Assert.Same(b, cache.Pop());
			Assert.Equal(2, pops);
		}

		[Fact]
		public void QueueGivesNullWhenEmptyAndRefillsAfterDraining()
		{
			TelteLor.Queue q = new TelteLor.Queue();
			// An empty queue returns null instead of throwing, from both Pop and GetAt.
			Assert.Null(q.Pop());
			Assert.Null(q.GetAt(0));
			GameObject a = new GameObject("a"), b = new GameObject("b");
			q.Push(a);
			q.Pop();
			q.Push(b);
			// After the queue drains, a new push starts again at index 0.
			Assert.Same(b, q.GetAt(0));
			Assert.Same(b, q.Pop());
			Assert.Null(q.Pop());
		}

		[Fact]
		public void SecTypesReadBackUnchangedAndKeepValuesMasked()
		{
			sec_int i = -123456;
			sec_long l = long.MinValue + 5;
			sec_short s = (short)-300;
			sec_byte b = (byte)200;
			sec_float f = 3.25f;
			sec_double d = -1e300;
			sec_bool t = true, n = false;
			sec_string str = "비밀 text";
			DateTime when = new DateTime(2015, 3, 7, 8, 9, 10);
			sec_DateTime dt = when;
			Assert.Equal(-123456, (int)i);
			Assert.Equal(long.MinValue + 5, (long)l);
			Assert.Equal(-300, (short)s);
			Assert.Equal(200, (byte)b);
			Assert.Equal(3.25f, (float)f);
			Assert.Equal(-1e300, (double)d);
			Assert.True(t);
			Assert.False(n);
			Assert.Equal("비밀 text", (string)str);
			Assert.Equal(when, (DateTime)dt);
			// A format string passes through to the stored value, so 255 prints as FF.
			Assert.Equal("FF", ((sec_int)255).ToString("X"));
			// Each stored field differs from the plain value, while the casts above return it
			// unchanged.
			Assert.NotEqual(-123456, (int)Raw(i, "value"));
			Assert.NotEqual(long.MinValue + 5, (long)Raw(l, "value"));
			Assert.NotEqual("비밀 text", new string((char[])Raw(str, "char_data")));
		}

		[Fact]
		public void NullAndDefaultSecValuesReadAsZeroEmptyAndMinValue()
		{
			// A null sec_ converts to zero, false or DateTime.MinValue; a new instance reads as
			// zero, and the string one as empty.
			Assert.Equal(0, (int)(sec_int)null);
			Assert.Equal(0L, (long)(sec_long)null);
			Assert.Equal(0.0, (double)(sec_double)null);
			Assert.False((bool)(sec_bool)null);
			Assert.Equal(DateTime.MinValue, (DateTime)(sec_DateTime)null);
			Assert.Equal(0, new sec_int().GetValue());
			Assert.Equal(0f, new sec_float().GetValue());
			Assert.Equal(0.0, new sec_double().GetValue());
			Assert.False(new sec_bool().GetValue());
			Assert.True(new sec_string().IsEmpty());
			Assert.Equal("", new sec_string().GetValue());
		}

		[Fact]
		public void FindChildSearchesInactiveChildrenAndTheRoot()
		{
			GameObject root = new GameObject("root");
			GameObject hidden = new GameObject("hidden");
			hidden.transform.SetParent(root.transform);
			hidden.SetActive(false);
			Transform deep = new GameObject("deep").transform;
			deep.SetParent(hidden.transform);
			// The search reaches a grandchild under an inactive child, matches the root itself,
			// and returns null when nothing matches.
			Assert.Same(deep, Util.FindChild(root, "deep"));
			Assert.Same(root.transform, Util.FindChild(root, "root"));
			Assert.Null(Util.FindChild(root, "none"));
		}

		[Fact]
		public void ClampAndAnglesStayInRange()
		{
			Assert.Equal(0f, Util.Clamp(-1f, 0f, 1f));
			Assert.Equal(1f, Util.Clamp(2f, 0f, 1f));
			Assert.Equal(0.5f, Util.Clamp(0.5f, 0f, 1f));
			// Angles map into [0, 360): -30 becomes 330, 725 becomes 5 and 360 becomes 0; Atan2
			// gives degrees in the same range, so (-1, 0) yields 270.
			Assert.Equal(330f, Util.NormalizeAngle(-30f));
			Assert.Equal(5f, Util.NormalizeAngle(725f));
			Assert.Equal(0f, Util.NormalizeAngle(360f));
			Assert.Equal(90f, Util.Atan2(1f, 0f), 3);
			Assert.Equal(270f, Util.Atan2(-1f, 0f), 3);
		}

		[Fact]
		public void RandomHelpersStayInTheirRanges()
		{
			HashSet<int> seen = new HashSet<int>();
			for (int k = 0; k < 2000; ++k)
			{
				// Across 2000 draws, both bounds of IntRandom turn up, and the third argument is
				// never returned.
				seen.Add(Util.IntRandom(0, 2));
				Assert.NotEqual(1, Util.IntRandom(0, 2, 1));
				Assert.InRange(Util.FloatRandom(1f, 2f), 1f, 2f);
				Assert.True(Util.BoolRandom(1f));
				Assert.False(Util.BoolRandom(-0.1f));
				Assert.Equal(7, Util.RandomSelect(new[] { 7 }));
			}
			Assert.Equal(new[] { 0, 1, 2 }, seen.OrderBy(v => v));
			// With a single-value range, the excluded value comes back anyway; empty inputs give
			// null, or 0 for an int array.
			Assert.Equal(3, Util.IntRandom(3, 3, 3));
			Assert.Null(Util.RandomSelect(new object[0]));
			Assert.Equal(0, Util.RandomSelect(new int[0]));
			Assert.Null(Util.RandomSelect(new ArrayList()));
		}

		[Theory]
		[InlineData(1)]
		[InlineData(6)]
		public void ShuffleArrayIsAPermutation(int length)
		{
			// ShuffleArray(n) returns each of 0..n-1 exactly once.
			Assert.Equal(Enumerable.Range(0, length), Util.ShuffleArray(length).OrderBy(v => v));
		}

		[Fact]
		public void BezierCurvesRunFromStartToEnd()
		{
			Vector3 p = new Vector3(1f, 0f, 0f), q = new Vector3(3f, 2f, 0f), zero = Vector3.zero;
			Assert.True(p == Util.BezierInterpolation(0f, p, new Vector3(0f, 5f, 0f), q, zero));
			Assert.True(q == Util.BezierInterpolation(1f, p, new Vector3(0f, 5f, 0f), q, zero));
			// Arguments 2 and 4 are the controls; with both at zero, t=0.5 lands on the midpoint
			// of (1,0,0) and (3,2,0).
			Assert.True(new Vector3(2f, 1f, 0f) == Util.BezierInterpolation(0.5f, p, zero, q, zero));
			Vector3 c1 = new Vector3(0f, 8f, 0f), c2 = new Vector3(0f, 0f, 8f);
			Assert.True(p == Util.BezierInterpolation2(0f, p, c1, q, c2));
			Assert.True(q == Util.BezierInterpolation2(1f, p, c1, q, c2));
			// At t=0.5, the cubic weights are 1/8 for the endpoints and 3/8 for each of c1 and c2.
			Assert.True(0.125f * (p + q) + 0.375f * (c1 + c2) == Util.BezierInterpolation2(0.5f, p, c1, q, c2));
		}

		[Fact]
		public void GaussianIsCentredWithUnitSpreadAndTheUnitFormStaysInZeroToOne()
		{
			float[] g = Enumerable.Range(0, 4000).Select(_ => Util.gaussianRandom()).ToArray();
			float mean = g.Average();
			Assert.InRange(mean, -0.1f, 0.1f);
			// 4000 samples keep the mean within ±0.1 and the variance within 0.85..1.15.
			Assert.InRange(g.Select(v => (v - mean) * (v - mean)).Average(), 0.85f, 1.15f);
			for (int k = 0; k < 1000; ++k)
				Assert.InRange(Util.gaussianRandomUnit(), 0f, 1f);
		}

		[Fact]
		public void StringHelpersMatchWildcardsCleanUrlsAndParseDates()
		{
			// * matches any run and ? matches one character, the whole string must match, and . is
			// literal.
			Assert.Matches(Util.WildcardToRegex("a*.tx?"), "abc.txt");
			Assert.DoesNotMatch(Util.WildcardToRegex("a*.txt"), "abc.txt.bak");
			Assert.DoesNotMatch(Util.WildcardToRegex("a.c"), "abc");
			// :, /, ?, =, &, comma, % and $ each become an underscore.
			Assert.Equal("http___h_a_b_1_c_d_e_f", Util.MakeFilePathFromURL("http://h/a?b=1&c,d%e$f"));
			// Fields are read at fixed positions of yyyy-MM-dd HH:mm:ss, so a date-only string
			// runs past its end.
			Assert.Equal(new DateTime(2015, 3, 7, 18, 9, 10), Util.FastParseDateTime("2015-03-07 18:09:10"));
			Assert.Throws<IndexOutOfRangeException>(() => Util.FastParseDateTime("2015-03-07"));
		}

		[Fact]
		public void ColorMoveTowardsStepsEachChannelWithoutOvershoot()
		{
			Color from = new Color(0f, 1f, 0.5f, 0f), to = new Color(1f, 0f, 0.5f, 1f);
			// Each channel moves by at most 0.25 (0 to 0.25, 1 to 0.75), and a step of 2 stops
			// exactly on the target.
			Assert.Equal(new Color(0.25f, 0.75f, 0.5f, 0.25f), Util.MoveTowards(from, to, 0.25f));
			Assert.Equal(to, Util.MoveTowards(from, to, 2f));
		}

		[Fact]
		public void PlayMovieAsksTheDeviceForAFullScreenMovie()
		{
			MoviePlayer.PlayMovie("intro.mp4");
			// Handheld.played_movies records each call; exactly one request is made, with a black
			// background, full controls and aspect-fit scaling.
			Handheld.Movie m = Assert.Single(Handheld.played_movies);
			Assert.Equal("intro.mp4", m.path);
			Assert.Equal(Color.black, m.bgColor);
			Assert.Equal(FullScreenMovieControlMode.Full, m.controlMode);
			Assert.Equal(FullScreenMovieScalingMode.AspectFit, m.scalingMode);
		}
	}
}
