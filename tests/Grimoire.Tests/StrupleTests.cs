/*
 * Checks Struple's public entry points. Parse is tried with every value kind, read back through
 * dynamic members and as a dictionary. ReadFrom is tried on a TextReader, a Stream, a file path
 * and a file URI, including whether the source is closed afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.CSharp.RuntimeBinder;
using Xunit;

namespace Grimoire
{
    public sealed class StrupleTests
    {
        [Fact]
        public void ParseReadsEveryKindThroughDynamicAndAsDictionary()
        {
            dynamic show = Struple.Parse("{\"name\":\"A \\\"b\\\"\\\\\\/\\n\\u00e9\", \"n\":-1.5e2, \"t\":true, \"f\":false, \"z\":null,"
                + " \"o\":{\"list\":[1,[2],{}]}}");

            Assert.Equal("A \"b\"\\/\n\u00e9", show.name);
            // Every parsed number comes back as a double, so -1.5e2 is -150.0 and the list holds
            // 1.0.
            Assert.Equal(-150.0, show.n);
            Assert.True(show.t);
            Assert.False(show.f);
            Assert.Null(show.z);
            object[] list = show.o.list;
            Assert.Equal(1.0, list[0]);
            Assert.Equal(new object[] { 2.0 }, list[1]);
            Assert.Empty((IDictionary<string, object>)list[2]);
            var dictionary = (IDictionary<string, object>)show;
            // Keys keep the order they have in the text.
            Assert.Equal(new[] { "name", "n", "t", "f", "z", "o" }, dictionary.Keys);
            show.name = "B";
            // Assigning a new member adds a key, and the int set here stays an int, unlike parsed
            // numbers.
            show.added = 1;
            Assert.Equal("B", dictionary["name"]);
            Assert.Equal(1, dictionary["added"]);
            Assert.Throws<RuntimeBinderException>(() => show.missing);
        }

        [Fact]
        public void ReadFromTextReaderLeavesTheReaderOpenUnlessOwned()
        {
            var kept = new StringReader("[1] rest");
            Assert.Equal(new object[] { 1.0 }, Struple.ReadFrom(kept));
            // Reading stops right after the value, so the text after it is still in the reader.
            Assert.Equal(" rest", kept.ReadToEnd());

            var owned = new StringReader("[1]");
            Struple.ReadFrom(owned, ownReader: true);
            Assert.Throws<ObjectDisposedException>(() => owned.Peek());
        }

        [Fact]
        public void ReadFromStreamLeavesTheStreamOpenUnlessOwned()
        {
            var kept = new MemoryStream(Encoding.UTF8.GetBytes("{\"a\":1}"));
            Assert.Equal(1.0, ((dynamic)Struple.ReadFrom(kept)).a);
            Assert.True(kept.CanRead);

            var owned = new MemoryStream(Encoding.UTF8.GetBytes("{\"a\":1}"));
            Struple.ReadFrom(owned, ownStream: true);
            Assert.False(owned.CanRead);
        }

        [Fact]
        public void ReadFromPathOrUriReadsAFileDirectlyOrThroughWebRequest()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "{\"id\":2919}");

            Assert.Equal(2919.0, ((dynamic)Struple.ReadFrom(path)).id);
            Assert.Equal(2919.0, ((dynamic)Struple.ReadFrom(new Uri(path).AbsoluteUri)).id);
        }
    }
}
