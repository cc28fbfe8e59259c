/*
 * The download queue (DownFile.cs) against an HttpListener on 127.0.0.1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class DownFileTests {
    [Fact]
    public void WebDownloader_KeepsAMatchingFileAndDeletesAMismatchedOne() {
        // Bytes 0 to 255 repeating, 50000 in all.
        byte[] payload = Enumerable.Range(0, 50000).Select(i => (byte)i).ToArray();
        // Port 0 lets the system pick a free port; the probe is stopped so that HttpListener can
        // bind that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
        probe.Stop();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // Answers exactly two requests, one per task, with the same payload whatever the path.
        Task server = Task.Run(() => {
            for (int i = 0; i < 2; i++) {
                HttpListenerResponse response = listener.GetContext().Response;
                response.ContentLength64 = payload.Length;
                response.OutputStream.Write(payload);
                response.Close();
            }
        });
        string dir = Directory.CreateTempSubdirectory().FullName;
        string kept = Path.Combine(dir, "kept.bin");
        string deleted = Path.Combine(dir, "deleted.bin");

        WebDownloader downloader = new WebDownloader();
        // The lowercase hex MD5 of the payload, so this file should pass the check.
        downloader.AddDwonloadTask(url + "kept.bin", kept, Convert.ToHexString(MD5.HashData(payload)).ToLowerInvariant());
        // Does not match the payload, so this file should be removed after download.
        downloader.AddDwonloadTask(url + "deleted.bin", deleted, "0123456789abcdef0123456789abcdef");
        downloader.StartDwonload();
        // The worker never ends, so only a background thread lets the process exit.
        Thread worker = (Thread)typeof(WebDownloader).GetField("thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(downloader);
        Assert.True(worker.IsBackground);
        Assert.True(server.Wait(10000));
        Stopwatch sw = Stopwatch.StartNew();
        // Polls for up to 10 seconds until the mismatched file is gone and the kept one has all
        // its bytes.
        while (sw.ElapsedMilliseconds < 10000 && (File.Exists(deleted) || !File.Exists(kept) || new FileInfo(kept).Length < payload.Length))
            Thread.Sleep(20);
        // The check of the kept file runs right after its last byte is written.
        Thread.Sleep(500);
        listener.Stop();
        Assert.False(File.Exists(deleted));
        Assert.Equal(payload, File.ReadAllBytes(kept));
        Directory.Delete(dir, true);
    }
}
