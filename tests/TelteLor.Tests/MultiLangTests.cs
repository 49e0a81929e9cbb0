/*
 * Checks that MultiLangTable drives labels' text and font from the current language, and that
 * GetString handles unknown ids, null and arguments. The constructor installs a table whose font
 * list is Korean, English and null, and starts in Korean. The table instance is shared, so the
 * language found before the test is restored on Dispose.
 */
using UnityEngine;
using TelteLor.UI;
using Xunit;

namespace TelteLor.Tests
{
	public class MultiLangTests : EngineTest
	{
		readonly MultiLangType saved = MultiLangTable.GetCurLanguage();
		readonly Font korean = new Font("Korean");
		readonly Font english = new Font("English");

		public MultiLangTests()
		{
			Make<MultiLangTable>("table", t => t.fonts = new Font[] { korean, english, null });
			MultiLangTable.instance.cur_language = MultiLangType.Korean;
		}

		public override void Dispose()
		{
			MultiLangTable.instance.cur_language = saved;
			base.Dispose();
		}

		[Fact]
		public void LabelFollowsTheLanguage()
		{
			// The label gets its own font and a text id; the table's language then decides both
			// its text and its font.
			MultiLangTextLabel m = Make<MultiLangTextLabel>("label", x =>
			{
				TextLabel l = x.GetComponent<TextLabel>();
				l.font = new Font("Arial");
				x.text_id = "CDN_ERROR_DISK_FULL";
			});
			TextLabel label = m.GetComponent<TextLabel>();
			// Three frames let the newly made label pick up its text.
			Frames(3);
			Assert.StartsWith("저장 공간이 부족합니다.", label.text);
			Assert.Same(korean, label.font);
			int rev = MultiLangTable.revision_id;
			MultiLangTable.instance.cur_language = MultiLangType.English;
			// Changing the language bumps revision_id by exactly one, and labels pick up the new
			// text within two frames.
			Assert.Equal(rev + 1, MultiLangTable.revision_id);
			Frames(2);
			Assert.StartsWith("Not enough storage space.", label.text);
			Assert.Same(english, label.font);
			MultiLangTable.instance.cur_language = MultiLangType.Japanese;
			Frames(2);
			Assert.StartsWith("空き容量が不足しています。", label.text);
			// Switching to Japanese changes the text but leaves the English font in place.
			Assert.Same(english, label.font);
		}

		[Fact]
		public void GetStringFallsBackToTheIdAndFillsTheArgument()
		{
			MultiLangTable.instance.cur_language = MultiLangType.English;
			int rev = MultiLangTable.revision_id;
			MultiLangTable.instance.cur_language = MultiLangType.English;
			// Setting the same language again does not bump revision_id.
			Assert.Equal(rev, MultiLangTable.revision_id);
			Assert.Equal("NO_SUCH_ID", MultiLangTable.GetString("NO_SUCH_ID"));
			Assert.Equal("", MultiLangTable.GetString(null));
			// The argument is inserted into the English string for this id.
			Assert.Equal("Download failed: x.zip", MultiLangTable.GetString("CDN_ERROR_DOWNLOAD_FAIL", "x.zip"));
		}

		[Fact]
		public void DontRenewOptionPicksItsOwnFontOrKeepsTheOriginal()
		{
			Font own = new Font("Arial");
			Font special = new Font("Special");
			TextLabel l = Make<TextLabel>("label", x =>
			{
				x.font = own;
				x.text = "a";
				// With dont_renew_font set, the label changes font only through a matching option:
				// English maps to special, and a language with no option restores the font set
				// here.
				x.dont_renew_font = true;
				x.dont_renew_option = new TextLabel.DontRewnewOptionSet();
				x.dont_renew_option.options = new[] { new TextLabel.DontRewnewOption { language_index = (int)MultiLangType.English, renew_font = special } };
			});
			MultiLangTable.instance.cur_language = MultiLangType.English;
			Frames();
			Assert.Same(special, l.font);
			MultiLangTable.instance.cur_language = MultiLangType.Japanese;
			l.SetText("b");
			Frames();
			Assert.Same(own, l.font);
		}
	}
}
