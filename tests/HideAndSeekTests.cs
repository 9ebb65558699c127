/*
 * Pins down HideAndSeek's round trips. Hide/Reveal and Hide2s/Reveal2s must return the input with
 * the right key and an empty string with a wrong one. SaltyReveal must also accept plain Hide
 * output, and UrlSafe/UrlUnsafe must strip and restore '+', '/' and '='. Both serializers must
 * round-trip dictionaries and reject payloads of another version. Post is checked against a port
 * nobody listens on and against a local echo server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace simpleCustomerInstall
{
    public class HideAndSeekTests
    {
        [Fact]
        public void HideRevealsWithItsKeyOnly()
        {
            string cipher = HideAndSeek.Hide("a secret", "key");

            Assert.Equal("a secret", HideAndSeek.Reveal(cipher, "key"));
            Assert.Equal("", HideAndSeek.Reveal(cipher, "another key"));
        }

        [Fact]
        public void SaltyRevealDropsTheSaltAndPassesAPlainHide()
        {
            Assert.Equal("a secret", HideAndSeek.SaltyReveal(HideAndSeek.SaltyHide("a secret", "key"), "key"));
            // Output of plain Hide carries no salt and is still expected to come back unchanged.
            Assert.Equal("no salt", HideAndSeek.SaltyReveal(HideAndSeek.Hide("no salt", "key"), "key"));
        }

        [Fact]
        public void Hide2sRevealsALongTextWithItsKeyOnly()
        {
            // 150 joined words containing non-ASCII letters give a long text whose UTF-8 form is
            // multibyte.
            string plain = string.Join(" ", Enumerable.Range(1, 150).Select(i => "Grüße" + i * 7919));
            string cipher = HideAndSeek.Hide2s(plain, "key");

            Assert.Equal(plain, HideAndSeek.Reveal2s(cipher, "key"));
            Assert.Equal("", HideAndSeek.Reveal2s(cipher, "another key"));
            byte[] data = Encoding.UTF8.GetBytes(plain);
            // ShortReads hands out at most 60 bytes per Read, so ReadAllBytes must keep reading
            // until the stream is exhausted to return every byte.
            Assert.Equal(data, HideAndSeek.ReadAllBytes(new ShortReads(data)));
        }

        [Fact]
        public void UrlSafeReplacesAndUrlUnsafeRestores()
        {
            string safe = HideAndSeek.UrlSafe("a+b/c==");

            Assert.Equal(-1, safe.IndexOfAny(new[] { '+', '/', '=' }));
            Assert.Equal("a+b/c==", HideAndSeek.UrlUnsafe(safe));
        }

        [Fact]
        public void BrokenSerializeRoundTripsAndNeedsItsVersion()
        {
            Dictionary<string, string> pairs = new Dictionary<string, string> { { "a", "1" }, { "b", "2" } };

            Assert.Equal(pairs, HideAndSeek.BrokenDeSerialize(HideAndSeek.BrokenSerialize(pairs)));
            // A payload with a different version marker must yield an empty dictionary rather than
            // pairs.
            Assert.Empty(HideAndSeek.BrokenDeSerialize("ver2[]a[]1"));
        }

        [Fact]
        public void WrapRoundTripsAroundItsMarkersAndNeedsVersionOne()
        {
            Dictionary<string, string> pairs = new Dictionary<string, string> { { "a[1]", "x" }, { "b", "y[2]" } };

            // Keys and values hold bracketed text, which must survive Unwrap intact; an empty
            // dictionary must round-trip to an empty one.
            Assert.Equal(pairs, HideAndSeek.Unwrap(HideAndSeek.Wrap(pairs)));
            Assert.Empty(HideAndSeek.Unwrap(HideAndSeek.Wrap(new Dictionary<string, string>())));
            // Per the test name, a Base64 UTF-16 payload that is not version one must throw.
            Assert.ThrowsAny<Exception>(() => HideAndSeek.Unwrap(Convert.ToBase64String(Encoding.Unicode.GetBytes("[1]$2$"))));
        }

        [Fact]
        public async Task PostReturnsTheAnswerOrNullWhenNobodyListens()
        {
            // Port 0 makes the system pick a free port. Stopping the listener right away leaves a
            // URL nobody answers, so Post must return null.
            TcpListener port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();

            Assert.Null(HideAndSeek.Post(url, new MemoryStream(Encoding.ASCII.GetBytes("hello"))));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // The server handles exactly one request, copying its body back, so the answer must
            // equal what was sent.
            Task echo = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                HideAndSeek.CopyTo(context.Request.InputStream, context.Response.OutputStream);
                context.Response.Close();
            });

            Stream answer = HideAndSeek.Post(url, new MemoryStream(Encoding.ASCII.GetBytes("hello")));

            Assert.Equal("hello", new StreamReader(answer).ReadToEnd());
            // Awaiting the server task surfaces any exception it raised before the listener is
            // stopped.
            await echo;
            listener.Stop();
        }
    }

    class ShortReads : MemoryStream
    {
        public ShortReads(byte[] data) : base(data) { }
        /// <summary>
        /// Caps every read at 60 bytes so callers see a stream that returns less than they asked
        /// for.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 60)); }
    }
}
