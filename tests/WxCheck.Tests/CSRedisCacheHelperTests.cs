/*
 * Exercises the static cache helper's key-value, list, stream-group and publish calls against a
 * live server, checking results through the helper and through its public redis client. Stream
 * failures must surface as false, null or an empty array.
 */
using Common;
using Xunit;

namespace WxCheck.Tests
{
    /// <summary>
    /// Calls the helper against the Redis server on 127.0.0.1:6800; every test uses keys of its own.
    /// </summary>
    public class CSRedisCacheHelperTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own GUID prefix.
        /// </summary>
        private readonly string prefix = "test:" + Guid.NewGuid().ToString("N") + ":";

        [Fact]
        public void KeyCacheStoresExpiresAndDeletes()
        {
            CSRedisCacheHelper.Set(prefix + "set", "value", 5);
            Assert.Equal("value", CSRedisCacheHelper.Get<string>(prefix + "set"));
            // The TTL window shows that Set's third argument counts minutes: 5 gives 300 seconds,
            // and 290 allows for elapsed time.
            Assert.InRange(CSRedisCacheHelper.redis.Ttl(prefix + "set"), 290, 300);

            CSRedisCacheHelper.Forever(prefix + "forever", 42);
            Assert.Equal(42, CSRedisCacheHelper.Get<int>(prefix + "forever"));
            Assert.Equal(-1, CSRedisCacheHelper.redis.Ttl(prefix + "forever"));

            Assert.True(CSRedisCacheHelper.Contains(prefix + "set"));
            CSRedisCacheHelper.Del(prefix + "set");
            Assert.False(CSRedisCacheHelper.Contains(prefix + "set"));
        }

        [Fact]
        public void ListPushPutsNewestFirst()
        {
            CSRedisCacheHelper.ListPush(prefix + "list", "old");
            CSRedisCacheHelper.ListPush(prefix + "list", "new");
            // The later push comes out first, so ListPush adds at the head.
            Assert.Equal(new[] { "new", "old" }, CSRedisCacheHelper.redis.LRange(prefix + "list", 0, -1));
        }

        [Fact]
        public void StreamQueueReadsJsonAndAcknowledges()
        {
            var key = prefix + "stream";
            // True here shows that the group can be created before the stream key exists.
            Assert.True(CSRedisCacheHelper.XGroupCreate(key, "group"));
            var id = CSRedisCacheHelper.XAdd(key, ("a", "1"), ("b", "2"));
            Assert.NotNull(id);

            var json = CSRedisCacheHelper.XReadGroup(key, "group", "consumer", 10);
            // Each entry is serialized with its ID and its field-value pairs flattened in
            // insertion order.
            Assert.Equal("[{\"Id\":\"" + id + "\",\"Values\":[\"a\",\"1\",\"b\",\"2\"]}]", json);
            // No pending entries right after the read means the helper acknowledges what it
            // delivers, so the next read finds nothing and gives null.
            Assert.Equal(0, CSRedisCacheHelper.redis.XPending(key, "group").count);
            Assert.Null(CSRedisCacheHelper.XReadGroup(key, "group", "consumer", 10));
        }

        [Fact]
        public void StreamQueueReadsSeveralStreams()
        {
            var first = prefix + "first";
            var second = prefix + "second";
            CSRedisCacheHelper.XGroupCreate(first, "group");
            CSRedisCacheHelper.XGroupCreate(second, "group");
            var firstId = CSRedisCacheHelper.XAdd(first, ("a", "1"), ("b", "2"));
            var secondId = CSRedisCacheHelper.XAdd(second, ("c", "3"));

            // The > ID asks for entries never delivered to this group; each stream comes back with
            // its key and entries whose values are joined by commas.
            var read = CSRedisCacheHelper.XReadGroup("group", "consumer", 10, 100, (first, ">"), (second, ">"));
            Assert.Equal(2, read.Length);
            Assert.Equal(first, read[0].Item1);
            Assert.Equal(new[] { (firstId, "a,1,b,2") }, read[0].Item2);
            Assert.Equal(second, read[1].Item1);
            Assert.Equal(new[] { (secondId, "c,3") }, read[1].Item2);
            Assert.Equal(0, CSRedisCacheHelper.redis.XPending(first, "group").count);
            Assert.Equal(0, CSRedisCacheHelper.redis.XPending(second, "group").count);
            // With nothing new, this overload gives an empty array, unlike the single-stream
            // read's null.
            Assert.Empty(CSRedisCacheHelper.XReadGroup("group", "consumer", 10, 100, (first, ">"), (second, ">")));
        }

        [Fact]
        public async Task PublishReachesSubscriber()
        {
            var channel = prefix + "channel";
            var received = new TaskCompletionSource<string>();
            using (CSRedisCacheHelper.redis.Subscribe((channel, message => received.TrySetResult(message.Body))))
            {
                // Pub/sub stores no messages, so the loop waits up to 50 × 100 ms for a subscriber
                // to register before publishing.
                for (var i = 0; i < 50 && CSRedisCacheHelper.redis.PubSubNumSub(channel)[channel] == 0; i++)
                {
                    await Task.Delay(100);
                }
                CSRedisCacheHelper.Publish(channel, "{\"user\":1}");
                Assert.Equal("{\"user\":1}", await received.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            }
        }

        [Fact]
        public void StreamQueueErrorsAnswerFalseOrNull()
        {
            var key = prefix + "errors";
            CSRedisCacheHelper.XGroupCreate(key, "group");
            Assert.False(CSRedisCacheHelper.XGroupCreate(key, "group"));

            CSRedisCacheHelper.Set(prefix + "string", "value", 1);
            // The key holds a string, so adding a stream entry fails with a wrong-type error and
            // gives null.
            Assert.Null(CSRedisCacheHelper.XAdd(prefix + "string", ("a", "1")));

            Assert.Null(CSRedisCacheHelper.XReadGroup(key, "missing", "consumer", 10));
            // A missing group yields null from both read overloads.
            Assert.Null(CSRedisCacheHelper.XReadGroup("missing", "consumer", 10, 100, (key, ">")));
        }
    }
}
