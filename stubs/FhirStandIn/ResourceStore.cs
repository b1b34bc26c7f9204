// Stand-in for the FHIR R4 server and its OAuth sign-in, used for local runs and tests: the resources, kept in memory.
using System.Text.Json.Nodes;

namespace FhirStandIn;

public class ResourceStore
{
    private readonly List<JsonObject> _resources = new();

    public JsonObject? Read(string type, string id)
    {
        lock (_resources) return Find(type, id)?.DeepClone().AsObject();
    }

    /// <summary>Creates (id null or unknown) or replaces the resource; returns a copy of what was stored and whether it is new.</summary>
    public (JsonObject Resource, bool Created) Save(string type, string? id, JsonObject resource)
    {
        lock (_resources)
        {
            var old = id is null ? null : Find(type, id);
            RemoveNulls(resource);
            resource["resourceType"] = type;
            resource["id"] = id ?? Guid.NewGuid().ToString();
            if (resource["meta"] is not JsonObject meta)
                resource["meta"] = meta = new JsonObject();
            meta["versionId"] = (old is null ? 1 : int.Parse((string)old["meta"]!["versionId"]!) + 1).ToString();
            meta["lastUpdated"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            if (old is null) _resources.Add(resource);
            else _resources[_resources.IndexOf(old)] = resource;
            return (resource.DeepClone().AsObject(), old is null);
        }
    }

    public bool Delete(string type, string id)
    {
        lock (_resources)
        {
            var old = Find(type, id);
            return old is not null && _resources.Remove(old);
        }
    }

    /// <summary>Copies of the stored resources that match, in the order they were first stored.</summary>
    public List<JsonObject> Where(Func<JsonObject, bool> match)
    {
        lock (_resources) return _resources.Where(match).Select(r => r.DeepClone().AsObject()).ToList();
    }

    private JsonObject? Find(string type, string id) =>
        _resources.FirstOrDefault(r => (string?)r["resourceType"] == type && (string?)r["id"] == id);

    // Properties sent as JSON null are dropped, as a FHIR server never stores a null value.
    private static void RemoveNulls(JsonNode? node)
    {
        if (node is JsonObject obj)
            foreach (var property in obj.ToList())
                if (property.Value is null) obj.Remove(property.Key);
                else RemoveNulls(property.Value);
        else if (node is JsonArray array)
            foreach (var item in array) RemoveNulls(item);
    }
}
