/*
 * Tests the DynamoDB document storage client against a fresh table. It covers storing, reading and
 * removing by id in both sync and async forms, and listing the ids whose creation time falls
 * within a range.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Obvivan.DocStorage.Client;
using Obvivan.DocStorage.DynamoDB;
using Xunit;

namespace ReadinessTool.Tests
{
    public class DynamoDBDocStorageTests
    {
        [Fact]
        public async Task StoreGetRemoveById()
        {
            var db = new DynamoDBDocStorageClient(Aws.DynamoDB(), Aws.NewTable());
            Assert.True(db.Store(StoreMode.Add, "a", "payload a"));
            // Rewrite mode stores 42 under "n". The value is read back first as an int and later
            // as the string "42".
            Assert.True(await db.StoreAsync(StoreMode.Rewrite, "n", 42));
            Assert.Equal("payload a", db.Get<string>("a"));
            Assert.Equal(42, await db.GetAsync<int>("n"));
            Assert.True(db.Remove("a"));
            // A removed id reads back as null.
            Assert.Null(await db.GetAsync<string>("a"));
            Assert.Equal("42", await db.GetAsync<string>("n"));
        }

        [Fact]
        public async Task IdsCreatedInADateRange()
        {
            var db = new DynamoDBDocStorageClient(Aws.DynamoDB(), Aws.NewTable());
            db.Store(StoreMode.Add, "old", "x");
            // start is taken after "old" is stored and end before "late", so only x, y and z fall
            // inside the range.
            var start = DateTime.UtcNow;
            // Three items of 390 KB pass the 1 MB that one scan page holds.
            foreach (var id in new[] { "x", "y", "z" })
                db.Store(StoreMode.Add, id, new string('p', 390000));
            var end = DateTime.UtcNow;
            db.Store(StoreMode.Add, "late", "x");
            Assert.Equal(new[] { "x", "y", "z" }, db.GetIdsByCreateDateFilter(start, end).OrderBy(id => id));
            Assert.Equal(new[] { "x", "y", "z" }, (await db.GetIdsByCreateDateFilterAsync(start, end)).OrderBy(id => id));
            // A range from two days to one day before start contains none of the stored items.
            Assert.Empty(db.GetIdsByCreateDateFilter(start.AddDays(-2), start.AddDays(-1)));
        }
    }
}
