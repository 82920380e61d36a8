// Stand-in for the network between the app and its servers: an HTTP proxy on this machine that the app reaches
// through HTTPS_PROXY/HTTP_PROXY. It answers `CONNECT host:443` for the `.example` hosts with TLS under a
// certificate signed by a CA of its own (written as a PEM file for SSL_CERT_FILE) and plain absolute-URI http
// requests, and hands every request to Routes, which plays the servers themselves.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Servers;

public sealed class ServersStandIn : IDisposable
{
    static readonly string[] Hosts =
    {
        "rates.example", "mandi-portal.example", "users.example",
        "api.example", "activation.example", "licensing.example"
    };

    // One CA per process, so that several starts in one test run are trusted alike.
    static readonly Lazy<(X509Certificate2 Leaf, string CaPem)> Certificates = new(MakeCertificates);

    readonly TcpListener _listener;
    readonly X509Certificate2 _certificate;
    readonly Routes _routes;
    readonly CancellationTokenSource _stopped = new();

    public int Port { get; }
    public string CaPath { get; }
    public string StateDir { get; }
    public string ProxyUrl => $"http://localhost:{Port}";

    ServersStandIn(int port, string dataDir, string stateDir)
    {
        StateDir = stateDir;
        Directory.CreateDirectory(stateDir);
        CaPath = Path.Combine(stateDir, "ca.pem");
        File.WriteAllText(CaPath, Certificates.Value.CaPem);
        _certificate = Certificates.Value.Leaf;
        _routes = new Routes(dataDir, stateDir);
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = AcceptLoopAsync();
    }

    // Port 0 takes a free port; dataDir defaults to the data folder beside the program; stateDir to a new temp folder.
    public static ServersStandIn Start(int port = 0, string? dataDir = null, string? stateDir = null) =>
        new(port,
            dataDir ?? Path.Combine(AppContext.BaseDirectory, "data"),
            stateDir ?? Path.Combine(Path.GetTempPath(), "servers-state-" + Guid.NewGuid().ToString("N")));

    // Stops listening and closes the connections still open.
    public void Dispose()
    {
        _listener.Stop();
        _stopped.Cancel();
    }

    // Points this process's new HttpClients at the stand-in, as HTTPS_PROXY/HTTP_PROXY and SSL_CERT_FILE do for a
    // new process. SSL_CERT_FILE is read by the native TLS library at the process's first certificate check, so
    // this must come before it, and it is set in the native environment (Environment.SetEnvironmentVariable is not).
    public void UseInThisProcess()
    {
        HttpClient.DefaultProxy = new WebProxy(ProxyUrl);
        setenv("SSL_CERT_FILE", CaPath, 1);
    }

    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    static (X509Certificate2, string) MakeCertificates()
    {
        var from = DateTimeOffset.UtcNow.AddDays(-1);
        var to = DateTimeOffset.UtcNow.AddYears(1);

        using var caKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var caRequest = new CertificateRequest("CN=Servers stand-in CA", caKey, HashAlgorithmName.SHA256);
        caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        caRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(caRequest.PublicKey, false));
        using var ca = caRequest.CreateSelfSigned(from, to);

        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=" + Hosts[0], key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        foreach (var host in Hosts) names.AddDnsName(host);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
        using var leaf = request.Create(ca, from, to, RandomNumberGenerator.GetBytes(16));
        using var withKey = leaf.CopyWithPrivateKey(key);
        return (X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pkcs12), null), ca.ExportCertificatePem() + "\n");
    }

    async Task AcceptLoopAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; } // listener stopped
            _ = ServeAsync(client);
        }
    }

    async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        using var closeOnStop = _stopped.Token.Register(client.Dispose);
        Stream stream = client.GetStream();
        string? tunnelHost = null;
        try
        {
            while (await ReadRequestAsync(stream) is { } request)
            {
                if (request.Method == "CONNECT")
                {
                    var host = request.Target.Split(':')[0];
                    if (!Hosts.Contains(host))
                    {
                        await WriteAsync(stream, new Response(403, "text/plain", "No such server here: " + host));
                        return;
                    }
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
                    var ssl = new SslStream(stream);
                    await ssl.AuthenticateAsServerAsync(_certificate);
                    stream = ssl;
                    tunnelHost = host;
                    continue;
                }

                // Inside a tunnel the target is "/path?query"; plain http through the proxy gives "http://host/path?query".
                if (request.Target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                {
                    var uri = new Uri(request.Target);
                    request.Host = uri.Host;
                    request.Target = uri.PathAndQuery;
                }
                else
                {
                    request.Host = tunnelHost ?? request.Header("Host").Split(':')[0];
                }

                var response = _routes.Handle(request);
                _routes.Log($"{request.Method} {request.Host}{request.Target} -> {response.Status}");
                await WriteAsync(stream, response);
                if (request.Header("Connection").Equals("close", StringComparison.OrdinalIgnoreCase)) return;
            }
        }
        catch (Exception) { /* the client went away or the handshake failed */ }
        finally { stream.Dispose(); }
    }

    static async Task<Request?> ReadRequestAsync(Stream stream)
    {
        var head = await ReadHeadAsync(stream);
        if (head == null) return null;
        var lines = head.Split("\r\n");
        var first = lines[0].Split(' ');
        var request = new Request { Method = first[0], Target = first[1] };
        foreach (var line in lines.Skip(1))
        {
            var colon = line.IndexOf(':');
            if (colon > 0) request.Headers[line[..colon].Trim()] = line[(colon + 1)..].Trim();
        }

        if (request.Header("Transfer-Encoding").Equals("chunked", StringComparison.OrdinalIgnoreCase))
        {
            var body = new MemoryStream();
            while (true)
            {
                var size = Convert.ToInt32((await ReadLineAsync(stream)).Split(';')[0].Trim(), 16);
                if (size == 0) { await ReadLineAsync(stream); break; }
                var chunk = new byte[size];
                await stream.ReadExactlyAsync(chunk);
                body.Write(chunk);
                await ReadLineAsync(stream);
            }
            request.Body = body.ToArray();
        }
        else if (int.TryParse(request.Header("Content-Length"), out var length) && length > 0)
        {
            request.Body = new byte[length];
            await stream.ReadExactlyAsync(request.Body);
        }
        return request;
    }

    // Reads up to the blank line that ends the head; null when the connection closes first.
    static async Task<string?> ReadHeadAsync(Stream stream)
    {
        var head = new StringBuilder();
        while (true)
        {
            var line = await ReadLineAsync(stream, allowEnd: head.Length == 0);
            if (line == null) return null;
            if (line.Length == 0)
            {
                if (head.Length == 0) continue;
                return head.ToString().TrimEnd();
            }
            head.Append(line).Append("\r\n");
        }
    }

    static async Task<string> ReadLineAsync(Stream stream) =>
        await ReadLineAsync(stream, allowEnd: false) ?? throw new EndOfStreamException();

    static async Task<string?> ReadLineAsync(Stream stream, bool allowEnd)
    {
        var bytes = new List<byte>();
        var one = new byte[1];
        while (true)
        {
            if (await stream.ReadAsync(one) == 0)
            {
                if (allowEnd && bytes.Count == 0) return null;
                throw new EndOfStreamException();
            }
            if (one[0] == '\n') break;
            if (one[0] != '\r') bytes.Add(one[0]);
        }
        return Encoding.UTF8.GetString(bytes.ToArray());
    }

    static async Task WriteAsync(Stream stream, Response response)
    {
        var head = $"HTTP/1.1 {response.Status} {(HttpStatusCode)response.Status}\r\n" +
                   $"Content-Type: {response.ContentType}\r\n" +
                   $"Content-Length: {response.Body.Length}\r\n\r\n";
        await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
        await stream.WriteAsync(response.Body);
        await stream.FlushAsync();
    }
}

public class Request
{
    public string Method = "";
    public string Target = "";
    public string Host = "";
    public Dictionary<string, string> Headers = new(StringComparer.OrdinalIgnoreCase);
    public byte[] Body = Array.Empty<byte>();

    public string Header(string name) => Headers.TryGetValue(name, out var value) ? value : "";
    public string Path => Target.Split('?')[0];
    public System.Collections.Specialized.NameValueCollection Query =>
        System.Web.HttpUtility.ParseQueryString(Target.Contains('?') ? Target[(Target.IndexOf('?') + 1)..] : "");
}

public record Response(int Status, string ContentType, byte[] Body)
{
    public Response(int status, string contentType, string body) : this(status, contentType, Encoding.UTF8.GetBytes(body)) { }
}
