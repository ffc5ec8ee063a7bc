/*
 * Checks writing and reading through the Json attributes and the Json2 reader. Members with a key
 * are written under that key and read back, and members without one are left out. Unknown keys and
 * nulls in a reply are passed over, and malformed text raises a SerializationException. A SkipKeys
 * on a holder's member leaves out a member of the held object.
 */
using System;
using System.Collections.Generic;
using Assets.Serialization;
using Assets.Serialization.Json2;
using Xunit;

namespace Assets.Tests
{
    public class SerializationTests
    {
        /// <summary>
        /// Blue is 7 rather than 1, so the "c":7 check shows the enum's value is written, not its
        /// position.
        /// </summary>
        public enum Colour { Red = 1, Blue = 7 }

        public class Item
        {
            [Json("n")] public string Name;
            [Json("c")] public Colour Colour;
            [Json("t")] public DateTime Time;
            [Json("l")] public List<int> Levels;
            [Json("s")] public Item Sub { get; set; }
            public int NotSerialized;
        }

        [Fact]
        public void RequestIsWrittenUnderJsonKeysAndReadBack()
        {
            var item = new Item
            {
                Name = "a\"b",
                Colour = Colour.Blue,
                Time = new DateTime(1970, 1, 1).AddMilliseconds(1500),
                Levels = new List<int> { 3, 4 },
                Sub = new Item { Name = "inner" },
                NotSerialized = 5,
            };

            string json = item.ToJsonStr();

            // The checks look for substrings, so they do not depend on the order of keys in the
            // output.
            Assert.Contains("\"n\":\"a\\\"b\"", json);
            Assert.Contains("\"c\":7", json);
            // The time is written as milliseconds after 1970-01-01, so the 1500 added above is
            // written as 1500.
            Assert.Contains("\"t\":1500", json);
            Assert.DoesNotContain("NotSerialized", json);

            var back = json.FromJsonStr<Item>();
            Assert.Equal("a\"b", back.Name);
            Assert.Equal(Colour.Blue, back.Colour);
            Assert.Equal(item.Time, back.Time);
            Assert.Equal(new[] { 3, 4 }, back.Levels);
            Assert.Equal("inner", back.Sub.Name);
            // NotSerialized was 5 but has no key, so it is never written and reads back as 0.
            Assert.Equal(0, back.NotSerialized);
        }

        [Fact]
        public void ReplyWithUnknownKeysAndNullsIsRead()
        {
            // "x" holds a nested array and object that the reader must skip whole; "c":1 maps to
            // Red, and the null "n" and "s" leave both members null.
            var back = Json2.DeserializeStr<Item>("{\"x\":[1,{\"y\":2}],\"n\":null,\"c\":1,\"s\":null}");

            Assert.Null(back.Name);
            Assert.Equal(Colour.Red, back.Colour);
            Assert.Null(back.Sub);
        }

        [Fact]
        public void MalformedReplyThrowsSerializationError()
        {
            Assert.ThrowsAny<System.Runtime.Serialization.SerializationException>(
                () => Json2.DeserializeStr<Item>("{\"n\":\"open"));
            // A reply cut off right after a value is the parser's error too, not an index error.
            Assert.ThrowsAny<System.Runtime.Serialization.SerializationException>(
                () => Json2.DeserializeStr<Item>("{\"n\":\"a\""));
        }

        public class Coded { [Json] public string Code; [Json("v")] public int V; }
        /// <summary>
        /// SkipKeys gives the member's own name "Code", not a JSON key.
        /// </summary>
        public class Holder { [Json("h", SkipKeys = "Code")] public Coded Inner; }

        [Fact]
        public void SkippedKeyIsLeftOutUnderTheMembersOwnName()
        {
            string json = new Holder { Inner = new Coded { Code = "x", V = 2 } }.ToJsonStr();

            Assert.Contains("\"v\":2", json);
            Assert.DoesNotContain("Code", json);
        }
    }
}
