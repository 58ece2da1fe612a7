/*
 * Checks CanonicalJson: keys are camelCased and sorted ordinally at every depth, array order is
 * kept, input nodes are left untouched, null serializes as the text null, and Hash equals the
 * SHA-256 hex of the serialized text.
 */
using System.Text.Json.Nodes;
using Melteria.Integration.Hashing;
using Xunit;

namespace Melteria.Integration.Tests;

public class CanonicalJsonTests
{
    [Fact]
    public void Serialize_sorts_keys_keeps_arrays_and_hash_digests_the_text()
    {
        var value = new { Zeta = 1, Items = new object[] { 3, new { Beta = 2, Alpha = 1 }, 1 }, Alpha = new { Delta = 2, Charlie = 3 } };
        const string expected = """{"alpha":{"charlie":3,"delta":2},"items":[3,{"alpha":1,"beta":2},1],"zeta":1}""";

        Assert.Equal(expected, CanonicalJson.Serialize(value));
        Assert.Equal(CanonicalJson.Sha256Hex(expected), CanonicalJson.Hash(value));
    }

    [Fact]
    public void JsonNode_input_is_sorted_ordinally_and_left_unchanged()
    {
        // Ordinal order puts "B" before "a" and "b" because uppercase letters sort below
        // lowercase. Keys that are already in a JsonNode stay as written and are not camelCased.
        const string text = """{"b":1,"B":{"y":[{"d":1,"c":2}],"x":null},"a":2}""";
        var node = JsonNode.Parse(text);

        Assert.Equal("""{"B":{"x":null,"y":[{"c":2,"d":1}]},"a":2,"b":1}""", CanonicalJson.Serialize(node));
        Assert.Equal(text, node.ToJsonString());
    }

    [Fact]
    public void Null_serializes_as_null_text()
    {
        Assert.Equal("null", CanonicalJson.Serialize(null));
    }

    [Fact]
    public void Sha256Hex_is_the_lowercase_hex_digest()
    {
        // The expected value is the lowercase 64-character hex digest of the ASCII text abc.
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", CanonicalJson.Sha256Hex("abc"));
    }
}
