/*
 * Checks the Json codec from Norvivel.ObjectPack on plain strings, with no engine or harness
 * setup. Untyped decoding yields Hashtables and ArrayLists; typed decoding fills public fields of
 * plain classes, nested classes, arrays and lists included. Encoding a decoded tree decodes back
 * to equal values. Duplicate keys and malformed text end in exceptions of distinct types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Norvivel.ObjectPack;
using Xunit;

namespace Tests
{
    public class ObjectPackTests
    {
        public class Reward { public string name; public int count; }
        public class Stage { public int id; public float rate; public bool open; public Reward reward; public int[] scores; public List<Reward> rewards; }

        /// <summary>
        /// Leading and trailing spaces, every escape form, non-ASCII text, each literal kind, empty
        /// containers and a number beyond the int range, all in one document.
        /// </summary>
        const string Text = " {\"a\": {\"s\": \"q\\\"\\\\\\/\\n\\u00e9\", \"jp\": \"パズル\"}, \"list\": [3, -1.5e2, true, false, null, [], {}], \"big\": 12345678901} ";

        [Fact]
        public void DecodeGivesHashtablesAndArrayListsInOrder()
        {
            Hashtable root = (Hashtable)Json.Decode(Text);
            Hashtable a = (Hashtable)root["a"];
            Assert.Equal("q\"\\/\né", a["s"]);
            Assert.Equal("パズル", a["jp"]);
            // Whole numbers come back as long and a number with an exponent as double, so -1.5e2
            // is -150.0; empty brackets give an empty ArrayList or Hashtable.
            Assert.Equal(new ArrayList { 3L, -150.0, true, false, null, new ArrayList(), new Hashtable() }, (ArrayList)root["list"]);
            // 12345678901 is larger than int.MaxValue and still decodes exactly as a long.
            Assert.Equal(12345678901L, root["big"]);
        }

        [Fact]
        public void DecodeTypedFillsNestedClassArrayAndList()
        {
            // The "unknown" key matches no Stage field, so its nested value is skipped without an
            // error.
            Stage stage = Json.Decode<Stage>("{\"id\":7,\"rate\":0.5,\"open\":true,\"unknown\":{\"x\":[1]},\"reward\":{\"name\":\"coin\",\"count\":3},\"scores\":[10,20],\"rewards\":[{\"name\":\"gem\",\"count\":1}]}");
            Assert.Equal(7, stage.id);
            Assert.Equal(0.5f, stage.rate);
            Assert.True(stage.open);
            Assert.Equal("coin", stage.reward.name);
            Assert.Equal(3, stage.reward.count);
            Assert.Equal(new[] { 10, 20 }, stage.scores);
            Assert.Equal("gem", Assert.Single(stage.rewards).name);
        }

        [Fact]
        public void EncodeOfDecodedDecodesToSameValues()
        {
            object decoded = Json.Decode(Text);
            Assert.Equal(decoded, Json.Decode(Json.Encode(decoded)));
            // Fields are written in declaration order with no spaces, and the tab in the name is
            // escaped as \t.
            Assert.Equal("{\"name\":\"a\\tb\",\"count\":2}", Json.Encode(new Reward { name = "a\tb", count = 2 }));
        }

        [Fact]
        public void DuplicateKeyThrows()
        {
            Assert.Throws<ArgumentException>(() => Json.Decode("{\"a\":1,\"a\":2}"));
        }

        [Theory]
        [InlineData("{\"a\":1")]
        [InlineData("{\"a\" 1}")]
        [InlineData("[tru]")]
        [InlineData("\"abc")]
        [InlineData("[1] x")]
        public void MalformedTextThrows(string text)
        {
            // The cases are an unclosed object, a missing colon, a misspelled literal, an
            // unterminated string and trailing text after a complete value.
            Assert.Throws<FormatException>(() => Json.Decode(text));
        }
    }
}
