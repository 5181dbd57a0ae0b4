/*
 * Sends one signed command line to a TCP service and returns the single reply line. The
 * constructor hashes the secret once. SendAsync connects and writes the line from
 * BuildSignedRequestLine plus a newline. It then flushes and reads one UTF-8 line back, returning
 * an empty string if the stream ends first.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Net.Sockets;
using AutoCopyCommon;

namespace AutoCopyCtl;

public sealed class AutoCopyTcpClient
{
    private readonly string _secretHashed;
public AutoCopyTcpClient(string secret)
{
    // Every signature is computed from this hashed form, never from the raw secret.
    _secretHashed = CryptoUtils.ComputeSha256Hash(secret);
}

public async Task<string> SendAsync(string host, int port, string command,
    JsonElement? body = null, CancellationToken ct = default)
{
    using var client = new TcpClient();
    await client.ConnectAsync(host, port, ct);
    using var stream = client.GetStream();

    var jsonLine = BuildSignedRequestLine(command, body);
    var payload  = System.Text.Encoding.UTF8.GetBytes(jsonLine + "\n");

    await stream.WriteAsync(payload, ct);
    await stream.FlushAsync(ct);

    using var reader = new StreamReader(stream, System.Text.Encoding.UTF8,
        detectEncodingFromByteOrderMarks: true, bufferSize: -1, leaveOpen: true);
    return await reader.ReadLineAsync(ct) ?? "";
}

private string BuildSignedRequestLine(string command, JsonElement? body)
{
    // 1) 組裝要簽署的純資料
    long ts = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    // 先合併出要被簽署的物件
    var merged = new Dictionary<string, object?>()
    {
        ["command"]   = command,
        ["timestamp"] = ts
    };

    // Non-object bodies are ignored. Body fields named command or timestamp overwrite the values
    // above and are signed that way.
    if (body is JsonElement be && be.ValueKind == JsonValueKind.Object)
    {
        foreach (var p in be.EnumerateObject())
            merged[p.Name] = p.Value.Clone();
    }

    // 2) 用「完全同一份資料」序列化字串來算簽章
    var unsigned = JsonSerializer.Serialize(merged);
    var signature = CryptoUtils.ComputeHmac(_secretHashed, unsigned);

    // 3) 用「同一份資料」再序列化→這次把 signature 放進去
    merged["signature"] = signature;
    // The signature is set only after the unsigned text was serialized, so the signed text never
    // carries the signature's own value.
    // 4) 回傳最終一行 JSON
    return JsonSerializer.Serialize(merged);
}

}
