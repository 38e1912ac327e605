/*
 * Tests small shared helpers: PortableColor hex parsing, clamping and equality, the bounds of
 * Random.NextLong, and the Translate extension choosing the newest wrapper's translation. They
 * also cover BetterEnumConverter and the ToJson/FromJson settings, the registry of
 * ModelDatabaseLoadProhibitionToken, and the Events delegate helpers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ALVITIA.DatabaseSchema;
using ALVITIA.Standard;
using Newtonsoft.Json;
using Xunit;

namespace ALVITIA.Tests
{
    public class MiscTests : TestBase
    {
        /// <summary>
        /// Short forms double each digit, and an extra leading digit is alpha. #f0a gives #FF00AA
        /// at alpha 255, and 8f0a gives alpha 0x88 = 136. Eight digits also put alpha first, 0x80 =
        /// 128, and ToString leaves alpha out.
        /// </summary>
        [Theory]
        [InlineData("#f0a", "#FF00AA", 255)]
        [InlineData("8f0a", "#FF00AA", 136)]
        [InlineData("336699", "#336699", 255)]
        [InlineData("#80336699", "#336699", 128)]
        public void FromHex_reads_3_4_6_and_8_digits(string hex, string text, int alpha)
        {
            var color = PortableColor.FromHex(hex);
            Assert.Equal(text, color.ToString());
            // A is kept as a fraction, so 136 becomes 136 / 255.
            Assert.Equal(alpha / 255.0, color.A);
        }

        [Fact]
        public void Colour_components_are_clamped_and_all_four_compared()
        {
            // Each component is clamped to 0..1: 1.2 and 2 become 1, and -0.1 becomes 0.
            var color = new PortableColor(1.2, -0.1, 0.5, 2);
            Assert.Equal((1.0, 0.0, 0.5, 1.0), (color.R, color.G, color.B, color.A));
            Assert.True(PortableColor.FromHex("336699") == PortableColor.FromRgb(0x33, 0x66, 0x99));
            // Same colour with a different alpha: alpha takes part in equality.
            Assert.True(PortableColor.FromHex("80336699") != PortableColor.FromHex("336699"));
        }

        [Fact]
        public void NextLong_stays_in_range_and_rejects_an_empty_one()
        {
            // A fixed seed makes the run repeat. The upper bound is exclusive, so (-5, 5) yields
            // -5..4, and all ten values must appear in 5000 draws.
            var random = new Random(7);
            var seen = new HashSet<long>();
            for (var i = 0; i < 5000; i++)
            {
                var value = random.NextLong(-5, 5);
                Assert.InRange(value, -5, 4);
                seen.Add(value);
                // The widest range still keeps both bounds, the upper one excluded.
                Assert.InRange(random.NextLong(long.MinValue + 1, long.MaxValue), long.MinValue + 1, long.MaxValue - 1);
            }
            Assert.Equal(10, seen.Count);
            // An empty or reversed range is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => random.NextLong(3, 3));
            Assert.Throws<ArgumentOutOfRangeException>(() => random.NextLong(4, 3));
        }

        [Fact]
        public void Translate_uses_the_latest_wrappers_service()
        {
            NewWrapper();
            // The first wrapper's translation turns #x into X and leaves text without # as it is.
            Assert.Equal(("X", "plain"), ("#x".Translate(), "plain".Translate()));
            var untranslated = NewWrapper();
            // Excluding the translation scope on the newest wrapper makes Translate return the key
            // unchanged. Once that wrapper shuts down, the older one translates again.
            untranslated.ExcludeServiceScope("tests", "translation");
            Assert.Equal("#x", "#x".Translate());
            untranslated.Shutdown();
            Assert.Equal("X", "#x".Translate());
        }

        /// <summary>
        /// Declared out of numeric order, which shows that blank maps to the lowest value, Low = 1,
        /// and not to the first one declared.
        /// </summary>
        public enum Level { High = 5, Low = 1, Mid = 3 }

        public class Holder
        {
            [JsonConverter(typeof(BetterEnumConverter))]
            public Level Level { get; set; } = Level.Mid;
            public string UserName { get; set; }
            public Dictionary<string, int> Counts { get; set; }
        }

        [Theory]
        [InlineData("null", Level.Low)]
        [InlineData("\"\"", Level.Low)]
        [InlineData("\"High\"", Level.High)]
        [InlineData("\"mid\"", Level.Mid)]
        public void BetterEnumConverter_reads_blank_as_the_lowest_member(string value, Level level)
        {
            // Names match without regard to case, and null or an empty string gives Low.
            Assert.Equal(level, ("{\"level\":" + value + "}").FromJson<Holder>().Level);
        }

        public class NullableHolder
        {
            [JsonConverter(typeof(BetterEnumConverter))]
            public Level? Level { get; set; } = MiscTests.Level.Mid;
        }

        [Fact]
        public void BetterEnumConverter_rejects_unknown_text_like_StringEnumConverter_and_reads_null_into_a_nullable_enum()
        {
            // Unknown text throws, while null read into a nullable enum stays null instead of
            // becoming the lowest member.
            Assert.Throws<JsonSerializationException>(() => "{\"level\":\"nope\"}".FromJson<Holder>());
            Assert.Null("{\"level\":null}".FromJson<NullableHolder>().Level);
        }

        [Fact]
        public void Json_camel_cases_properties_and_keeps_dictionary_keys()
        {
            var holder = new Holder { Level = Level.High, UserName = "ann", Counts = new Dictionary<string, int> { ["UserId"] = 1 } };
            var json = holder.ToJson();
            // Properties are camel-cased and the enum is written by name, but dictionary keys such
            // as UserId keep their case.
            Assert.Equal("{\"level\":\"High\",\"userName\":\"ann\",\"counts\":{\"UserId\":1}}", json);
            var back = json.FromJson<Holder>();
            Assert.Equal((Level.High, "ann", 1), (back.Level, back.UserName, back.Counts["UserId"]));
        }

        [Fact]
        public void Load_token_is_active_until_disposed_and_key_stays_while_one_lives()
        {
            // A new Guid keeps this key apart from tokens of other tests. Both tokens share it, so
            // it stays active until the second is disposed, and a second Dispose changes nothing.
            var key = new RowUniqueIdentifier(Guid.NewGuid().ToString());
            var first = new ModelDatabaseLoadProhibitionToken(key);
            var second = new ModelDatabaseLoadProhibitionToken(key);
            Assert.True(first.IsActive && second.IsActive);
            Assert.Contains(first, ModelDatabaseLoadProhibitionTokenExtensions.GetActiveTokens());
            Assert.Contains(key, ModelDatabaseLoadProhibitionTokenExtensions.GetActiveUniqueKeys());

            first.Dispose();
            Assert.False(first.IsActive);
            Assert.DoesNotContain(first, ModelDatabaseLoadProhibitionTokenExtensions.GetActiveTokens());
            Assert.Contains(key, ModelDatabaseLoadProhibitionTokenExtensions.GetActiveUniqueKeys());

            second.Dispose();
            second.Dispose();
            Assert.DoesNotContain(second, ModelDatabaseLoadProhibitionTokenExtensions.GetActiveTokens());
            Assert.DoesNotContain(key, ModelDatabaseLoadProhibitionTokenExtensions.GetActiveUniqueKeys());
        }

        [Fact]
        public async Task Events_fit_as_delegates()
        {
            // Empty and EmptyTask bind to delegates of several arities, and EmptyTask returns a
            // completed task. Identity returns its argument, and Default returns default(T).
            Action empty = Events.Empty;
            Action<int, string, bool, long, double> empty5 = Events.Empty;
            empty();
            empty5(1, "", true, 2, 3);
            Func<Task> task = Events.EmptyTask;
            Func<int, string, Task> task2 = Events.EmptyTask;
            await task();
            Assert.True(task2(1, "").IsCompletedSuccessfully);
            Func<string, string> identity = Events.Identity;
            Assert.Equal("a", identity("a"));
            Func<int> zero = Events.Default<int>;
            Func<int, string> none = Events.Default<int, string>;
            Assert.Equal(0, zero());
            Assert.Null(none(5));
        }
    }
}
