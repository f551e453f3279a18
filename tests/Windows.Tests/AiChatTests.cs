using System.Linq;
using CydaRel.Tracker.Windows.ActivityComponent.AiChat;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Windows.Tests
{
    public class AiChatTests
    {
        [Fact]
        public void TranscriptMessagesKeepTheirTimestampsAndARepeatedMessageSharesItsKey()
        {
            const string transcript = @"{ ""path"": ""/home/ann/chats/one.json"", ""messages"": [
                { ""role"": ""user"", ""content"": ""hello"", ""created_at"": ""2024-05-06T09:00:00.1234567+02:00"" },
                { ""role"": ""assistant"", ""content"": ""hi"", ""created_at"": ""2024-05-06T09:00:01+02:00"" },
                { ""role"": ""user"", ""content"": ""hello"", ""created_at"": ""2024-05-06T09:00:00.1234567+02:00"" } ] }";

            var chat = AiChatJson.ParseObject(transcript);
            var messages = chat["messages"].Select(m => (string)m["created_at"]).ToList();
            var keys = chat["messages"].Select(m => AiChatHashing.DedupKey((string)m["role"], (string)m["content"], (string)m["created_at"])).ToList();

            // The timestamp stays the source text, offset and seven decimals included.
            Assert.Equal("2024-05-06T09:00:00.1234567+02:00", messages[0]);
            Assert.Equal(keys[0], keys[2]);
            Assert.NotEqual(keys[0], keys[1]);
            Assert.Equal(AiChatHashing.Sha1Hex("user|hello|2024-05-06T09:00:00.1234567+02:00"), keys[0]);
            // Stored keys match only while the encoding stays lowercase hex SHA-1 (the standard "abc" vector).
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", AiChatHashing.Sha1Hex("abc"));
            Assert.Equal(AiChatHashing.Sha1Hex(""), AiChatHashing.PathHash(null));
            Assert.Equal(40, AiChatHashing.PathHash((string)chat["path"]).Length);

            // A transcript stored as a bare array is a token, not an object.
            Assert.Throws<JsonReaderException>(() => AiChatJson.ParseObject("[1, 2]"));
            Assert.Equal(JTokenType.Array, AiChatJson.ParseToken("[1, 2]").Type);
        }
    }
}
