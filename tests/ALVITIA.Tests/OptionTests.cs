/*
 * Checks Option's factories, FromMapping lookups, attached params, key-based equality and
 * ordering, Clone, search ranking, JSON form and OptionSelectedEventArgs. Titles starting with "#"
 * go through TestTranslationService, so "#red" is expected as "RED" while "pink" stays as written.
 */
using System.Collections.Generic;
using System.Linq;
using ALVITIA.Collections;
using ALVITIA.Standard;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ALVITIA.Tests
{
    public class OptionTests : TestBase
    {
        [Fact]
        public void Factories_keep_the_key_and_translate_the_title()
        {
            // The translated titles asserted below rely on the translation service that TestSetup
            // registers for wrappers, so a wrapper is made first.
            NewWrapper();
            var s = Option.FromString("#red");
            Assert.Equal(("#red", "RED"), ((string)s.Key, s.Title));
            var k = Option.From("k1", "#one");
            Assert.Equal(("k1", "ONE"), ((string)k.Key, k.Title));
            var color = PortableColor.FromRgb(255, 0, 128);
            var c = Option.From(color, "pink");
            // The key is the color in hex: 255, 0, 128 become FF, 00, 80, giving "#FF0080". The
            // same color instance is kept, not a copy.
            Assert.Equal(("#FF0080", "pink"), ((string)c.Key, c.Title));
            Assert.Same(color, c.Color);
        }

        [Fact]
        public void FromMapping_with_a_dictionary()
        {
            var map = new Dictionary<OptionKey, string> { ["a"] = "Alpha" };
            // A blank key, or a "0" key the map lacks, gives the empty option. An unmapped "x"
            // instead gives an option whose key and title are both "x".
            Assert.True(Option.FromMapping(" ", map).IsEmpty);
            Assert.True(Option.FromMapping("0", map).IsEmpty);
            var other = Option.FromMapping("x", map);
            Assert.Equal(("x", "x"), ((string)other.Key, other.Title));
            Assert.Equal("Alpha", Option.FromMapping("a", map).Title);
            // Once "0" is mapped it resolves like any other key, so "0" counts as empty only while
            // it is absent.
            map["0"] = "Zero";
            Assert.Equal("Zero", Option.FromMapping("0", map).Title);
        }

        [Fact]
        public void FromMapping_with_a_list()
        {
            var a = Option.From("a", "Alpha");
            var list = new[] { a, Option.From("a", "Second") };
            // The first option with a matching key is returned by reference, so the later
            // duplicate "a" is never reached.
            Assert.Same(a, Option.FromMapping("a", list));
            Assert.True(Option.FromMapping("", list).IsEmpty);
            Assert.True(Option.FromMapping("b", list).IsEmpty);
        }

        [Fact]
        public void Params_typed_keyed_and_indexed()
        {
            // WithParam(42) stores an unkeyed param that is found by type, so asking for an
            // unkeyed string gives null. Reading the keyed "name" as an int gives 0, and the
            // indexer gives null for a missing key.
            var o = Option.From("k", "t").WithParam(42).WithParam("name", "Ann");
            Assert.Equal(42, o.GetParam<int>());
            Assert.Null(o.GetParam<string>());
            Assert.Equal("Ann", o.GetParam<string>("name"));
            Assert.Equal(0, o.GetParam<int>("name"));
            Assert.Equal("Ann", o["name"]);
            Assert.Null(o["missing"]);
            o["name"] = "Bob";
            Assert.Equal("Bob", o.GetParam<string>("name"));
        }

        [Fact]
        public void Equality_hash_and_order_go_by_key()
        {
            // Only the key counts: "One" and "Two" under key "a" are equal and hash alike, and
            // sorting "c", "a", "b" gives "a", "b", "c".
            var a = Option.From("a", "One");
            Assert.True(a == Option.From("a", "Two"));
            Assert.Equal(a.GetHashCode(), Option.From("a", "Two").GetHashCode());
            Assert.True(a != Option.From("b", "One"));
            var sorted = new[] { Option.From("c", "1"), a, Option.From("b", "3") }.OrderBy(o => o).Select(o => (string)o.Key);
            Assert.Equal(new[] { "a", "b", "c" }, sorted);
            Assert.True(((System.IComparable)a).CompareTo(Option.From("b", "")) < 0);
        }

        [Fact]
        public void Clone_copies_fields_and_params_into_a_new_dictionary()
        {
            var o = Option.From(PortableColor.FromHex("#123456"), "c").WithParam("p", 1);
            o.Index = 3;
            var clone = o.Clone();
            Assert.Equal((o.Key, o.Title, o.Color, 3, 1), (clone.Key, clone.Title, clone.Color, clone.Index, clone["p"]));
            // Changing the clone's param leaves the original at 1, so the clone has its own params
            // dictionary.
            clone["p"] = 2;
            Assert.Equal(1, o["p"]);
        }

        [Fact]
        public void Search_ranks_by_term_length_in_lowered_title_and_key()
        {
            var hidden = Option.From("pl", "Apple");
            hidden.IsSearchable = ItemSearchability.NOT_SEARCHABLE;
            var items = new List<Item> { Option.From("k1", "Apple"), Option.From("k2", "Pear"), hidden };
            // The rank is the length of the matched term: "pl" in "apple" gives 2, and the
            // non-searchable option gives 0 despite matching. "APP" gives 0 because only the title
            // and key are lowered, not the term.
            var ranks = items.Select(i => i.SearchRanking("pl", SearchOptions.None));
            Assert.Equal(new long[] { 2, 0, 0 }, ranks);
            Assert.Equal(2, items[1].SearchRanking("k2", SearchOptions.None));
            Assert.Equal(0, items[0].SearchRanking("APP", SearchOptions.None));
        }

        [Fact]
        public void Json_holds_only_key_as_string_and_title()
        {
            var o = Option.From((OptionKey)(ServerIdentifier)5, "Five").WithParam("p", 1);
            var json = JObject.Parse(o.ToJson());
            // Params are left out, and a ServerIdentifier key of 5 is written as the string "5",
            // which reads back into an Option.
            Assert.Equal(new[] { "key", "title" }, json.Properties().Select(p => p.Name));
            Assert.Equal(JTokenType.String, json["key"].Type);
            Assert.Equal("5", (string)json["key"]);
            var back = json.ToString().FromJson<Option>();
            Assert.Equal(("5", "Five"), ((string)back.Key, back.Title));
        }

        [Fact]
        public void Selected_args_replace_null_and_compare_keys()
        {
            // Null options become empty ones. HasChanged compares keys only, so key "a" with two
            // different titles counts as unchanged.
            var args = new OptionSelectedEventArgs(null, null);
            Assert.True(args.OldOption.IsEmpty && args.NewOption.IsEmpty);
            Assert.False(args.HasChanged);
            Assert.False(new OptionSelectedEventArgs(Option.From("a", "1"), Option.From("a", "2")).HasChanged);
            var changed = new OptionSelectedEventArgs(null, Option.From("a", "1"));
            Assert.True(changed.HasChanged);
            Assert.Equal("a", (string)changed.NewOptionKey);
        }
    }
}
