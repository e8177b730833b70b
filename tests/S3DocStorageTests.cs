/*
 * Runs S3DocStorageClient against an S3 endpoint reached through Aws, mostly in buckets from
 * Aws.NewBucket, covering the store modes, release of responses, file upload and download,
 * construction from configuration and the serializers. Raw reads an object's bytes with the S3
 * client directly, past the storage client's serializer, so a test can see what was actually
 * written. Synchronous calls surface failures wrapped in AggregateException, while the async ones
 * throw the inner exception.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Amazon.S3;
using Obvivan.DocStorage.Client;
using Obvivan.DocStorage.S3;
using Obvivan.DocStorage.S3.Serialization.Serializers;
using Xunit;

namespace ReadinessTool.Tests
{
    public class S3DocStorageTests
    {
        static byte[] Raw(string bucket, string key)
        {
            // Copied into memory inside the using, so the response is disposed before the bytes
            // are returned.
            var copy = new MemoryStream();
            using (var response = Aws.S3().GetObject(bucket, key))
                response.ResponseStream.CopyTo(copy);
            return copy.ToArray();
        }

        [Fact]
        public async Task StoreGetRemoveByMode()
        {
            var bucket = Aws.NewBucket();
            var s3 = new S3DocStorageClient(Aws.S3(), bucket);
            // Add succeeds for a new key; a second Add of the same key fails, and so does Replace
            // on a key that isn't there.
            Assert.True(s3.Store(StoreMode.Add, "k", "first"));
            Assert.Equal("first", s3.Get<string>("k"));
            // Stored objects stay private unless GrantPublicAccessForFiles is set.
            Assert.DoesNotContain(Aws.S3().GetACL(new Amazon.S3.Model.GetACLRequest { BucketName = bucket, Key = "k" }).AccessControlList.Grants, g => g.Grantee.URI != null);
            var e = Assert.Throws<AggregateException>(() => s3.Store(StoreMode.Add, "k", "again"));
            Assert.Equal("AddAsync : The mode is 'Add' but the key already exist.", e.InnerException.Message);
            e = Assert.Throws<AggregateException>(() => s3.Store(StoreMode.Replace, "missing", "x"));
            Assert.Equal("AddAsync : The mode is 'Replace' but the key doesn't exist.", e.InnerException.Message);
            // Replace on an existing key may change the stored type, here from string to int.
            Assert.True(await s3.StoreAsync(StoreMode.Replace, "k", 7));
            Assert.Equal(7, await s3.GetAsync<int>("k"));
            // A missing key reads as null rather than throwing.
            Assert.Null(await s3.GetAsync<string>("missing"));
            // Remove gives true only when something was deleted; removing the same key again gives
            // false, sync or async.
            Assert.True(s3.Remove("k"));
            Assert.False(s3.Remove("k"));
            Assert.False(await s3.RemoveAsync("k"));
        }

        [Fact]
        public async Task EveryGetResponseIsReleased()
        {
            // Store(Replace) and Remove read the key without reading its body: 60 such reads, more than the client's 50 connections.
            var s3 = new S3DocStorageClient(Aws.S3(), Aws.NewBucket());
            // Run on a pool thread so the outer await can give up after 30 seconds instead of
            // hanging on a stalled call.
            var calls = Task.Run(() =>
            {
                // Each round also does an Add and a Get, so the key exists for Replace and is gone
                // again before the next Add.
                for (var i = 0; i < 30; i++)
                {
                    Assert.True(s3.Store(StoreMode.Add, "k", i));
                    Assert.True(s3.Store(StoreMode.Replace, "k", i + 1));
                    Assert.Equal(i + 1, s3.Get<int>("k"));
                    Assert.True(s3.Remove("k"));
                }
            });
            // WhenAny returns whichever task finishes first; getting the delay back means the
            // calls hung, and the message shows only then.
            Assert.True(await Task.WhenAny(calls, Task.Delay(TimeSpan.FromSeconds(30))) == calls, "the calls stalled: responses keep their connections");
            // Awaiting the finished task rethrows any assertion that failed inside the loop.
            await calls;
        }

        [Fact]
        public async Task FileUpAndDown()
        {
            var s3 = new S3DocStorageClient(Aws.S3(), Aws.NewBucket());
            string up = Path.GetTempFileName(), down = Path.GetTempFileName();
            File.WriteAllText(up, "line one\nline two");
            Assert.True(await s3.AddFileAsync(StoreMode.Add, "f.txt", up));
            // A second Add of the same file key throws exactly Exception from the async path.
            await Assert.ThrowsAsync<Exception>(() => s3.AddFileAsync(StoreMode.Add, "f.txt", up));
            // GetTextAsync writes the object's text into the given local file, line breaks
            // unchanged, and returns false for a missing key.
            Assert.True(await s3.GetTextAsync("f.txt", down));
            Assert.Equal("line one\nline two", File.ReadAllText(down));
            Assert.False(await s3.GetTextAsync("missing.txt", down));
            File.Delete(up);
            File.Delete(down);
        }

        [Fact]
        public void BuiltFromAppSettingsAndFromAnExpandedSection()
        {
            // These bucket names come from configuration, so they are created when needed and a
            // bucket already owned is accepted.
            foreach (var bucket in new[] { "readiness-tests-docs", "readiness-tests-docs-section" })
                try { Aws.NewBucket(bucket); } catch (AmazonS3Exception e) when (e.ErrorCode == "BucketAlreadyOwnedByYou") { }
            // Rewrite stores whether or not the key exists, so reruns against the same fixed
            // buckets still pass.
            Assert.True(new S3DocStorageClient().Store(StoreMode.Rewrite, "from-settings", "a"));
            // The S3DocStorageTests section leads to the -section bucket, which is read back below
            // through a client built by hand.
            Assert.True(new S3DocStorageClient("S3DocStorageTests").Store(StoreMode.Rewrite, "from-section", "b"));
            var s3 = new S3DocStorageClient(Aws.S3(), "readiness-tests-docs-section");
            Assert.Equal("b", s3.Get<string>("from-section"));
            Assert.Equal("a", new S3DocStorageClient(Aws.S3(), "readiness-tests-docs").Get<string>("from-settings"));
        }

        [Fact]
        public async Task Serializers()
        {
            var bucket = Aws.NewBucket();
            // StringToStreamSerializer writes strings as UTF-8 bytes, as Raw confirms, and refuses
            // any other type in both directions with ArgumentException.
            var text = new S3DocStorageClient(Aws.S3(), bucket, new StringToStreamSerializer());
            Assert.True(text.Store(StoreMode.Rewrite, "t", "héllo"));
            Assert.Equal("héllo", System.Text.Encoding.UTF8.GetString(Raw(bucket, "t")));
            Assert.Equal("héllo", await text.GetAsync<string>("t"));
            Assert.IsType<ArgumentException>(Assert.Throws<AggregateException>(() => text.Store(StoreMode.Rewrite, "n", 5)).InnerException);
            await Assert.ThrowsAsync<ArgumentException>(() => text.GetAsync<int>("t"));

            // The default serializer copies a stream as it is and binary-formats anything else.
            var binary = new S3DocStorageClient(Aws.S3(), bucket);
            // The expected bytes come from the same ToMemoryStream call that makes the stream
            // being stored.
            var formatted = "abc".ToMemoryStream().ToArray();
            Assert.True(binary.Store(StoreMode.Rewrite, "s", "abc".ToMemoryStream()));
            Assert.Equal(formatted, Raw(bucket, "s"));
            // The same stored bytes read back as a string give "abc", and as a Stream give the
            // bytes unchanged.
            Assert.Equal("abc", binary.Get<string>("s"));
            Assert.Equal(formatted, ((MemoryStream)await binary.GetAsync<Stream>("s")).ToArray());
            // Only the requested type is read back: a stored object of another type is refused, not created.
            Assert.True(binary.Store(StoreMode.Rewrite, "v", new Version(1, 2)));
            Assert.Equal(new Version(1, 2), binary.Get<Version>("v"));
            Assert.IsType<System.Runtime.Serialization.SerializationException>(Assert.Throws<AggregateException>(() => binary.Get<string>("v")).InnerException);
        }
    }
}
