/*
 * Exercises StrupleTextReader directly: the node count of a full Read pass, and how SkipSubtree
 * and SkipToField leave the reader placed for the next call. It also checks the exact tokens and
 * position reported for malformed text.
 */
using System;
using Xunit;

namespace Grimoire
{
    public sealed class StrupleTextReaderTests
    {
        /// <summary>
        /// id sits at three depths (1 inside a, 2 inside b's array, 3 on the top object), so each
        /// search shows which depth it reached.
        /// </summary>
        const string Show = "{\"a\":{\"id\":1},\"b\":[{\"id\":2}],\"id\":3,\"c\":4}";

        [Fact]
        public void ReadVisitsEveryNodeThenReturnsFalse()
        {
            var reader = new StrupleTextReader("{\"a\":[1,{\"b\":null}],\"c\":\"x\"} ");
            var nodes = 0;
            while (reader.Read())
            {
                nodes++;
            }

            // Twelve nodes: three Starts, three Closes, three Fields and three Values; the
            // trailing space is never read.
            Assert.Equal(12, nodes);
            Assert.False(reader.Read());
            Assert.False(new StrupleTextReader(" ").Read());
        }

        [Fact]
        public void SkipSubtreePassesTheWholeValue()
        {
            var reader = new StrupleTextReader(Show);
            reader.SkipSubtree();
            Assert.False(reader.Read());

            reader = new StrupleTextReader(Show);
            Assert.True(reader.SkipToField("a", false));
            reader.SkipSubtree();
            Assert.True(reader.SkipToField("id", false));
            Assert.Equal(3.0, reader.ParseSubtree());
        }

        [Fact]
        public void SkipToFieldSearchesDescendantsOnlyWhenAsked()
        {
            var reader = new StrupleTextReader(Show);
            Assert.True(reader.SkipToField("b", false));
            // From the Field b, descendants are searched, so the id inside b's array, 2, comes
            // first; without them only top-level fields count and id 3 is found.
            Assert.True(reader.SkipToField("id", true));
            Assert.Equal(2.0, reader.ParseSubtree());

            reader = new StrupleTextReader(Show);
            Assert.True(reader.SkipToField("b", false));
            Assert.True(reader.SkipToField("id", false));
            Assert.Equal(3.0, reader.ParseSubtree());

            Assert.False(new StrupleTextReader(Show).SkipToField("missing", true));
        }

        [Fact]
        public void MalformedTextTellsWhatWasExpectedAndWhere()
        {
            var error = Assert.Throws<StrupleExpectingException>(() => Struple.Parse("{\n  \"a\" 1}"));

            Assert.Equal(new[] { ":" }, error.Expecting);
            Assert.Equal((8, 2, 7), (error.Position, error.Line, error.Column));
            Assert.Contains("line 2, column 7", error.Message);
        }

        /// <summary>
        /// Expecting lists are joined with '|', and each position is the count of characters
        /// consumed before the failing one, as 4 for the ']' of "[tru]".
        /// </summary>
        [Theory]
        [InlineData("[\"ab", "\"", 4)]
        [InlineData("{\"a\":1", ",|}", 6)]
        [InlineData("{1:2}", "\"|}", 1)]
        [InlineData("[1 2]", ",|]", 3)]
        [InlineData("[", "{|[|\"|number|true|false|null|]", 1)]
        [InlineData("", "{|[|\"|number|true|false|null", 0)]
        [InlineData("\"\\x\"", "\"|\\|/|b|f|n|r|t|u", 2)]
        [InlineData("\"\\u00g0\"", "0-9|a-f|A-F", 5)]
        [InlineData("[tru]", "true", 4)]
        [InlineData("-.5", "0-9", 1)]
        public void MalformedTextThrowsExpecting(string text, string expecting, long position)
        {
            var error = Assert.Throws<StrupleExpectingException>(() => Struple.Parse(text));

            Assert.Equal(expecting.Split('|'), error.Expecting);
            Assert.Equal(position, error.Position);
        }
    }
}
