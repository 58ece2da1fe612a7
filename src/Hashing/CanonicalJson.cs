/*
 * Produces deterministic JSON text and SHA-256 hex digests of it. Serialize turns a value into a
 * JsonNode using web defaults, or takes a given node as it is. Sort then rebuilds that node with
 * object keys in ordinal order at every depth. Hash digests the resulting text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Melteria.Integration.Hashing;

/// <summary>
/// Deterministic JSON so the fingerprint and message hash do not wobble with key order or
/// formatting. Object keys are sorted (ordinal) recursively; everything else is kept as-is.
/// </summary>
public static class CanonicalJson
{
    /// <summary>
    /// Web defaults write property names in camelCase, so the hash follows those names.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    /// <summary>Serialize any object to canonical JSON text.</summary>
    public static string Serialize(object value)
    {
        var node = value is JsonNode asNode ? asNode : JsonSerializer.SerializeToNode(value, Options);
        // A null value or a JSON null gives the text null.
        return Sort(node)?.ToJsonString() ?? "null";
    }

    /// <summary>Lowercase SHA-256 of the canonical JSON of <paramref name="value"/>.</summary>
    public static string Hash(object value) => Sha256Hex(Serialize(value));

    /// <summary>
    /// Lowercase SHA-256 of <paramref name="text"/> — for when the bytes have to stay exactly as
    /// received, where canonical re-serialisation would change what is hashed.
    /// </summary>
    public static string Sha256Hex(string text)
    {
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(text));
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    /// <summary>
    /// Children are deep-cloned because a JsonNode can belong to only one parent; this also leaves
    /// the input node unchanged. Example: {"b":1,"a":{"d":2,"c":3}} becomes
    /// {"a":{"c":3,"d":2},"b":1}, and array order is kept.
    /// </summary>
    private static JsonNode Sort(JsonNode node) => node switch
    {
        JsonObject obj => new JsonObject(obj
            .Select(p => p.Key)
            .OrderBy(k => k, StringComparer.Ordinal)
            .Select(k => new KeyValuePair<string, JsonNode>(k, obj[k] is { } child ? Sort(child.DeepClone()) : null))
            .ToList()),
        JsonArray arr => new JsonArray(arr.Select(child => child is { } c ? Sort(c.DeepClone()) : null).ToArray()),
        _ => node?.DeepClone()
    };
}
