using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obvivan.DocStorage.Client;
using Obvivan.DocStorage.DynamoDB;
using Obvivan.DocStorage.S3;
using Xunit;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.TransportBindings.Storage;
using Zalritro.Serialization.JsonSerialization;

namespace ReadinessTool.Tests
{
    public class StorageBindingTests
    {
        static readonly JsonSerialization Json = new JsonSerialization();

        static IDocStorageClient Storage(string kind, string name)
        {
            return kind == "s3" ? (IDocStorageClient)new S3DocStorageClient(Aws.S3(), name) : new DynamoDBDocStorageClient(Aws.DynamoDB(), name);
        }

        [Theory, InlineData("s3"), InlineData("dynamodb")]
        public async Task KeepsMessagesUnderBaseAddressPlusAddress(string kind)
        {
            var name = kind == "s3" ? Aws.NewBucket() : Aws.NewTable();
            var storage = Storage(kind, name);
            var sender = new DocStorageMessageSender<string>(storage, Json, "replies/");
            var receiver = new DocStorageMessageReceiver<string>(storage, Json, "replies/");
            var id = Guid.NewGuid().ToString();

            Assert.Equal(id, (await sender.SendMessageAsync(new SendMessageRequest<string> { Address = id, Body = "reply" })).MessageId);
            Assert.Equal("\"reply\"", await storage.GetAsync<string>("replies/" + id));
            var got = await receiver.GetMessageAsync(new GetMessageRequest { Address = id });
            Assert.Equal("reply", got.Body);
            await receiver.DeleteMessageAsync(new DeleteMessageRequest { Address = got.MessageHandle });
            Assert.Null(await receiver.GetMessageAsync(new GetMessageRequest { Address = id }));

            await Assert.ThrowsAsync<ArgumentException>(() => sender.SendMessageAsync(new SendMessageRequest<string> { Body = "x" }));
            await Assert.ThrowsAsync<ArgumentException>(() => sender.SendExceptionAsync(new SendExceptionRequest { Body = new Exception() }));
            await Assert.ThrowsAsync<ArgumentException>(() => receiver.GetMessageAsync(new GetMessageRequest { Address = "" }));
            await Assert.ThrowsAsync<ArgumentException>(() => receiver.DeleteMessageAsync(new DeleteMessageRequest()));

            // Self-tests store a probe and remove it again; on a missing bucket or table they fail.
            Assert.True(sender.Selftest().Status);
            Assert.True(receiver.Selftest().Status);
            Assert.Equal(0, kind == "s3" ? Aws.S3().ListObjects(name).S3Objects.Count : Aws.DynamoDB().Scan(name, new List<string> { "id" }).Count);
            var missing = Storage(kind, Aws.Name("missing"));
            Assert.False(new DocStorageMessageSender<string>(missing, Json, "replies/").Selftest().Status);
            Assert.False(new DocStorageMessageReceiver<string>(missing, Json, "replies/").Selftest().Status);
        }
    }
}
