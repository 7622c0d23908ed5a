// Stands in for the local face-recognition service (HTTP on 127.0.0.1:8765): checks the
// x-api-key header, enrols faces as simple image embeddings (grey 32x32, mean removed, unit
// length) kept in a JSON file, and identifies a face by the best cosine similarity.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace StandIns;

public sealed class FaceService
{
    /// <summary>
    /// A cosine of 0.90 over pixel vectors, not facial features: near-identical photos pass, but
    /// the same face in other light or pose may not.
    /// </summary>
    public const double Threshold = 0.90;
    private const int Side = 32;

    public sealed class Person
    {
        public string Name { get; set; }
        public List<float[]> Embeddings { get; set; } = new List<float[]>();
    }

    private readonly HttpListener listener = new HttpListener();
    private readonly string key;
    private readonly string storePath;
    private readonly Dictionary<int, Person> people;
    private readonly object gate = new object();

    public FaceService(string prefix, string key, string storePath)
    {
        listener.Prefixes.Add(prefix);
        this.key = key;
        this.storePath = storePath;
        people = File.Exists(storePath)
            ? JsonSerializer.Deserialize<Dictionary<int, Person>>(File.ReadAllText(storePath))
            : new Dictionary<int, Person>();
    }

    public void Start()
    {
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }) { IsBackground = true }.Start();
    }

    private void Handle(HttpListenerContext context)
    {
        int status;
        object reply;
        try
        {
            (status, reply) = Dispatch(context.Request);
        }
        catch (JsonException ex) { (status, reply) = (400, new { detail = "JSON inválido: " + ex.Message }); }
        catch (Exception ex) { (status, reply) = (500, new { detail = ex.Message }); }
        try
        {
            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
        catch (Exception) { }
    }

    private (int, object) Dispatch(HttpListenerRequest request)
    {
        if (request.Headers["x-api-key"] != key)
            return (401, new { detail = "API key inválida o ausente" });
        string path = request.Url.AbsolutePath.TrimEnd('/');
        if (request.HttpMethod == "GET" && path == "/health")
            return (200, new { status = "ok" });
        if (request.HttpMethod == "POST" && (path == "/enroll-embeddings" || path == "/identify"))
        {
            string text;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
            using var doc = JsonDocument.Parse(text);
            return path == "/identify" ? Identify(doc.RootElement) : Enroll(doc.RootElement);
        }
        return (404, new { detail = "No encontrado" });
    }

    private (int, object) Enroll(JsonElement body)
    {
        if (!body.TryGetProperty("personal_id", out var idElement))
            return (422, new { detail = "Falta personal_id" });
        int id = idElement.ValueKind == JsonValueKind.Number ? idElement.GetInt32() : int.Parse(idElement.GetString());
        string name = body.TryGetProperty("name", out var n) && n.ValueKind == JsonValueKind.String ? n.GetString() : "";
        var embeddings = Embeddings(body);
        if (embeddings.Count == 0)
            return (422, new { detail = "Ninguna imagen se pudo decodificar" });
        lock (gate)
        {
            people[id] = new Person { Name = name, Embeddings = embeddings };
            string temp = storePath + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(people));
            if (File.Exists(storePath)) File.Delete(storePath);
            File.Move(temp, storePath);
        }
        return (200, new { ok = true, enrolled = embeddings.Count });
    }

    private (int, object) Identify(JsonElement body)
    {
        var shots = Embeddings(body);
        if (shots.Count == 0)
            return (422, new { detail = "Ninguna imagen se pudo decodificar" });
        double best = 0;
        int bestId = 0;
        string bestName = null;
        lock (gate)
        {
            foreach (var person in people)
                foreach (var stored in person.Value.Embeddings)
                    foreach (var shot in shots)
                    {
                        double score = Dot(stored, shot);
                        if (bestName == null || score > best) { best = score; bestId = person.Key; bestName = person.Value.Name ?? ""; }
                    }
        }
        decimal rounded = Math.Round((decimal)best, 4);
        if (bestName != null && best >= Threshold)
            return (200, new { match = true, personal_id = bestId, name = bestName, score = rounded });
        return (200, new { match = false, reason = "Rostro no reconocido", score = rounded });
    }

    private static List<float[]> Embeddings(JsonElement body)
    {
        var result = new List<float[]>();
        if (!body.TryGetProperty("images", out var images) || images.ValueKind != JsonValueKind.Array)
            return result;
        foreach (var image in images.EnumerateArray())
        {
            if (image.ValueKind != JsonValueKind.String) continue;
            var embedding = Embedding(image.GetString());
            if (embedding != null) result.Add(embedding);
        }
        return result;
    }

    // Grey 32x32 thumbnail, mean removed, scaled to unit length; null when the image does not decode.
    public static float[] Embedding(string base64)
    {
        try
        {
            int comma = base64.IndexOf(',');
            if (base64.StartsWith("data:") && comma > 0) base64 = base64.Substring(comma + 1);
            using var source = new Bitmap(new MemoryStream(System.Convert.FromBase64String(base64)));
            using var small = new Bitmap(Side, Side);
            using (var g = Graphics.FromImage(small))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                g.DrawImage(source, 0, 0, Side, Side);
            }
            // Raw grey pixels are compared, so framing and lighting weigh as much as who is
            // pictured.
            var v = new float[Side * Side];
            for (int y = 0; y < Side; y++)
                for (int x = 0; x < Side; x++)
                {
                    var c = small.GetPixel(x, y);
                    v[y * Side + x] = 0.299f * c.R + 0.587f * c.G + 0.114f * c.B;
                }
            float mean = v.Average();
            for (int i = 0; i < v.Length; i++) v[i] -= mean;
            double norm = Math.Sqrt(v.Sum(x => (double)x * x));
            if (norm > 0)
                for (int i = 0; i < v.Length; i++) v[i] = (float)(v[i] / norm);
            return v;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static double Dot(float[] a, float[] b)
    {
        double s = 0;
        for (int i = 0; i < a.Length && i < b.Length; i++) s += a[i] * b[i];
        return s;
    }
}
