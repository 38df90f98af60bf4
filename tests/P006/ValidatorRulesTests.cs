using System;
using System.Windows.Forms;
using Xunit;

namespace Tests.P006
{
    /// <summary>The tag field's rules (KeywordValidator over EntryValidator).</summary>
    [Collection("P006 site")]
    public class ValidatorRulesTests
    {
        [Fact]
        public void Tags_need_one_tag_and_each_of_two_to_25_characters()
        {
            TextBox box = new TextBox();
            Type type = typeof(Sony.Vegas.Publish.PublishModule).Assembly.GetType("Sony.Vegas.Publish.KeywordValidator");
            object validator = Activator.CreateInstance(type, box, new Label());
            Func<string, bool> valid = text => { box.Text = text; return (bool)type.GetMethod("Validate").Invoke(validator, null); };

            Assert.True(valid("boats, harbour,,dawn,"));
            Assert.False(valid(""));                       // empty
            Assert.False(valid(" , ,"));                   // no tag at all
            Assert.False(valid("boats,a"));                // one tag too short
            Assert.False(valid("boats," + new string('x', 26)));
            Assert.False(valid("boats,<b>"));              // a character the feed cannot carry
            Assert.False(valid(string.Join(",", new string[41]).Replace(",", "ab,") + "ab")); // over 120 in all
        }
    }
}
