/*
 * Checks MiniJSON parsing into JsonDic, exact re-serialization, the rejection of broken text, and
 * JsonDic's file reading and writing, plain, with a key and through a coroutine. Each test
 * instance gets its own temporary folder, which is removed with its contents on Dispose.
 */
using System;
using System.IO;
using TelteLor.MiniJSON;
using UnityEngine;
using Xunit;

namespace TelteLor.Tests
{
	public class JsonTests : EngineTest
	{
		/// <summary>
		/// An empty behaviour used only to run the ReadFromFile_WWW coroutine.
		/// </summary>
		class Host : MonoBehaviour
		{
		}

		readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "json_tests_" + Guid.NewGuid().ToString("N"))).FullName;

		public override void Dispose()
		{
			base.Dispose();
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ParsesTypedValuesAndSerializesTheSameText()
		{
			// Covers unicode and quote escapes, a negative fraction, an integer beyond the int
			// range, null, and a nested array of mixed values.
			string text = "{\"name\":\"T\\u00e9st \\\"q\\\"\\n\",\"n\":-12.5,\"count\":3,\"big\":4000000000,\"ok\":true,\"none\":null,\"sub\":{\"k\":1},"
				+ "\"list\":[{\"a\":1,\"b\":\"x\"},{\"b\":\"y\",\"c\":false,\"a\":2},[1,\"s\"]]}";
			JsonDic d = Json.Deserialize(text) as JsonDic;
			Assert.Equal("T\u00e9st \"q\"\n", d.GetString("name"));
			Assert.Equal(-12.5, d.GetDouble("n"));
			Assert.Equal(3, d.GetInt("count"));
			Assert.Equal(4000000000L, d.GetLong("big"));
			Assert.True(d.GetBool("ok"));
			Assert.Null(d["none"]);
			Assert.Equal(1, d.GetDic("sub").GetInt("k"));
			// The second object lists its keys in a different order from the first; the exact
			// round trip at the end shows that JsonDic keeps insertion order.
			JsonDic second = (JsonDic)d.GetArray("list")[1];
			Assert.Equal(2, second.GetInt("a"));
			Assert.Equal("y", second.GetString("b"));
			Assert.False(second.GetBool("c"));
			// A missing key reads as 0 for numbers and null for strings, without throwing.
			Assert.Equal(0, d.GetInt("missing"));
			Assert.Null(d.GetString("missing"));
			Assert.Equal(text, Json.Serialize(d));
		}

		[Fact]
		public void AnArrayWhoseFirstObjectFollowsOtherValuesParses()
		{
			var list = (System.Collections.Generic.List<object>)Json.Deserialize("[1,\"two\",{\"k\":false}]");
			Assert.Equal(3, list.Count);
			Assert.False(Assert.IsType<JsonDic>(list[2]).GetBool("k"));
		}

		[Theory]
		[InlineData("{\"a\":1")]
		[InlineData("[1,2")]
		[InlineData("{\"a\" 1}")]
		[InlineData("nope")]
		[InlineData("[1:2]")]
		public void BrokenTextGivesNull(string text)
		{
			// Unclosed objects and arrays, a missing colon, a bare word and a colon inside an
			// array all give null rather than an exception.
			Assert.Null(Json.Deserialize(text));
		}

		[Fact]
		public void FilesRoundTripPlainAndWithAKey()
		{
			JsonDic d = new JsonDic { { "v", 2.0 }, { "s", "x" } };
			string plain = Path.Combine(dir, "plain.json"), secret = Path.Combine(dir, "secret.json"), missing = Path.Combine(dir, "missing.json");
			d.WriteToFile(plain);
			// Written with the key "k1": the quoted key name must not appear in the file, and
			// reading it back needs the same key.
			d.WriteToFile(secret, "k1");
			Assert.Equal(2, JsonDic.ReadFromFile(plain).GetInt("v"));
			Assert.Equal("x", JsonDic.ReadFromFile(secret, "k1").GetString("s"));
			Assert.DoesNotContain("\"s\"", File.ReadAllText(secret));
			// A wrong key, no key at all, or a missing file all give null.
			Assert.Null(JsonDic.ReadFromFile(secret, "k2"));
			Assert.Null(JsonDic.ReadFromFile(secret));
			Assert.Null(JsonDic.ReadFromFile(missing, "k1"));
			Assert.Null(JsonDic.ReadFromFile(missing));
		}

		[Fact]
		public void ReadFromFileWwwFillsTheResultOrLeavesItEmpty()
		{
			File.WriteAllText(Path.Combine(dir, "a.json"), "{\"v\":2}");
			JsonDic r = new JsonDic { { "old", 1.0 } };
			Host host = Make<Host>("host");
			host.StartCoroutine(JsonDic.ReadFromFile_WWW("file://" + Path.Combine(dir, "a.json"), r));
			// Two frames let the coroutine finish; the loaded entries replace the old ones instead
			// of merging with them.
			Frames(2);
			Assert.Equal(2, r.GetInt("v"));
			Assert.False(r.ContainsKey("old"));

			// A failed load clears r rather than leaving its last contents.
			host.StartCoroutine(JsonDic.ReadFromFile_WWW("file://" + Path.Combine(dir, "none.json"), r));
			Frames(2);
			Assert.Empty(r);
		}
	}
}
