/*
 * Static helper over CSRedis clients bound to a fixed local Redis host and port, created once in
 * the static constructor: one on database 0, which every helper method uses, and one on database
 * 15. The key/value helpers (timed set, get, permanent set, delete, existence check, left push)
 * pass calls straight to the client. The stream helpers add entries, create consumer groups and
 * read through a group, acknowledging each read entry only after the result has been built.
 * XGroupCreate has to succeed for a group before XReadGroup can read through it.
 */
using CSRedis;
using System.Text.Json;

namespace Common
{
    public class CSRedisCacheHelper
    {
        public static CSRedisClient redis;
        public static CSRedisClient redis14;
        public static CSRedisClient redis15;
        private const string ip = "127.0.0.1";
        private const string port = "6800";
        static CSRedisCacheHelper()
        {
            var connectionString = string.Format("{0}:{1}", ip, port);

            if (!string.IsNullOrEmpty(connectionString))
            {
                redis = new CSRedisClient(connectionString + ",password=,defaultDatabase=0");
                redis15 = new CSRedisClient(connectionString + ",password=,defaultDatabase=15");
                redis.Subscribe(("CellCorelDRAWUser", async (args) => { var data = args.Body; }));
            }
        }
        /// <summary>
        /// 设置单个key的值
        /// </summary>
        /// <param name="key">Redis Key</param>
        /// <param name="value">保存的值</param>
        /// <param name="ExpireTime">过期时间-单位分钟</param>
        public static void Set<T>(string key, T value, int ExpireTime)
        {
            // ExpireTime is in minutes and the client takes seconds, so 5 becomes 300; when redis
            // is null the call is skipped instead of throwing.
            redis?.Set(key, value, ExpireTime * 60);
        }

        /// <summary>
        /// 获取单个key的值
        /// </summary>
        /// <param name="key">Redis Key</param>
        /// <returns>返回泛型对象</returns>
        public static T Get<T>(string key)
        {
            return redis.Get<T>(key);
        }

        /// <summary>
        /// 永久保存单个key的值
        /// </summary>
        public static void Forever<T>(string key, T value)
        {
            // An expiry of -1 stores the key with no timeout.
            redis.Set(key, value, -1);
        }


        /// <summary>
        /// 移除指定key的缓存
        /// </summary>
        public static void Del(string key)
        {
            redis.Del(key);
        }

        /// <summary>
        /// 左添加
        /// </summary>
        public static void ListPush<T>(string key, T value)
        {
            // LPush prepends, so the most recently pushed value sits at index 0 of the list.
            redis.LPush<T>(key, value);
        }

        /// <summary>
        /// 判断key是否存在
        /// </summary>
        /// <param name="key">要判断的key</param>
        public static bool Contains(string key)
        {
            return redis.Exists(key);
        }

        /// <summary>
        /// 添加数据到Stream
        /// </summary>
        /// <param name="key">stream的key</param>
        /// <param name="fieldValues">字段和值</param>
        /// <returns>消息ID</returns>
        public static string XAdd(string key, params (string, string)[] fieldValues)
        {
            try
            {
                // Returns the entry ID that Redis generates; any exception becomes null, so
                // callers must check for null.
                return redis.XAdd(key, fieldValues);
            }
            catch (Exception ex)
            {
                return null;
            }
        }



        /// <summary>
        /// 从Stream消息队列中读取消息
        /// </summary>
        /// <param name="key">stream的key</param>
        /// <param name="count">读取消息数量</param>
        /// <param name="id">消息ID,如果不指定则读取最新消息</param>
        /// <returns>JSON格式的消息内容</returns>
        public static string XReadGroup(string key, string group, string consumer, int count = 1, string? id = null)
        {
            try
            {
                // ">" asks only for entries never delivered to any consumer in this group, while
                // an explicit id rereads this consumer's pending entries after that id.
                id = id ?? ">";
                var messages = redis.XReadGroup(group, consumer, count, 0, (key, id));
                if (messages != null && messages.Length > 0)
                {
                    // Entries from every returned stream are flattened into one list of Id/Values
                    // pairs before serializing.
                    var result = new List<Dictionary<string, object>>();
                    foreach (var msg in messages)
                    {
                        foreach (var item in msg.Item2)
                        {
                            var message = new Dictionary<string, object>
                            {
                                ["Id"] = item.Item1,
                                ["Values"] = item.Item2
                            };
                            result.Add(message);
                        }
                    }
                    var json = JsonSerializer.Serialize(result);
                    //消息确认: only once the result is built, so a failure leaves the entries pending
                    foreach (var item in messages.SelectMany(msg => msg.Item2))
                    {
                        // Only one stream is read here, so key is the stream for every entry being
                        // acknowledged.
                        redis.XAck(key, group, item.Item1);
                    }
                    return json;
                }
                // Null comes back both when nothing was read and when an exception occurred, so
                // callers cannot tell these apart.
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        /// <summary>
        /// Reads any number of streams at once; each entry's field/value pairs are collapsed into
        /// one string per entry.
        /// </summary>
        public static (string, (string, string)[])[] XReadGroup(string group, string consumer, long count, long block, params (string, string)[] streams)
        {
            try
            {
                var messages = redis.XReadGroup(group, consumer, count, block, streams);
                if (messages != null && messages.Length > 0)
                {
                    var newtuple = new List<(string, (string, string)[])>();
                    foreach (var msg in messages)
                    {
                        var itemTuple = new List<(string, string)>();
                        foreach (var item in msg.Item2)
                        {
                            //结果转换
                            // Values are joined with commas, so a comma inside a value cannot be
                            // told apart from a separator.
                            string resultString = string.Join(",", item.Item2);
                            //消息重组
                            itemTuple.Add((item.Item1, resultString));
                        }
                        newtuple.Add((msg.Item1, itemTuple.ToArray()));
                    }
                    foreach (var msg in messages)
                    {
                        //消息确认: only once every result is built, so a failure leaves the entries pending
                        foreach (var item in msg.Item2)
                        {
                            // Entries can come from several streams, so each one is acknowledged
                            // against its own stream key, msg.Item1.
                            redis.XAck(msg.Item1, group, item.Item1);
                        }
                    }
                    return newtuple.ToArray();
                }
                // This overload returns an empty array when nothing is read and null on failure.
                return Array.Empty<(string, (string, string)[])>();
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        public static bool XGroupCreate(string key, string group, string id = "0")
        {
            try
            {
                // The last argument asks Redis to create the stream if it is missing; with id "0"
                // the group also sees entries already present. Any error, including a group that
                // already exists, returns false.
                redis.XGroupCreate(key, group, id, true);
                return true;
            }
            catch
            {
                return false;
            }
        }


        public static void Publish(string Topic ,string Payload)
        {
           // Unlike Publish, this variant sends the payload without a prepended message id.
           redis.PublishNoneMessageId(Topic, Payload);
        }



    }
}
