/*
 * Round-trips entity classes through JsonMapper: a null nullable field, a long beyond the int
 * range, and a float field written and read as a JSON number.
 */
using Entity;
using Xunit;

namespace Game.Tests
{
    public class JsonMapperTests
    {
        public class Rated { public float rate; }

        [Fact]
        public void NullableAndLongFieldsRoundTrip()
        {
            var key = JsonMapper.ToObject<UserKey>("{\"userId\":\"u1\",\"sync\":null,\"creationTime\":5}");
            Assert.Equal("u1", key.userId);
            Assert.Null(key.sync);
            Assert.Equal(5L, key.creationTime);
            // 1700000000123 is larger than int.MaxValue, so it only survives if it stays a long on
            // both the way out and the way back.
            var big = JsonMapper.ToObject<UserKey>(JsonMapper.ToJson(new UserKey { userId = "u2", creationTime = 1700000000123L }));
            Assert.Equal(1700000000123L, big.creationTime);
        }

        [Fact]
        public void FloatsAreWrittenAndReadAsDoubles()
        {
            string json = JsonMapper.ToJson(new Rated { rate = 1.5f });
            // 1.5 is written with no float suffix and no extra digits.
            Assert.Equal("{\"rate\":1.5}", json);
            Assert.Equal(0.25f, JsonMapper.ToObject<Rated>("{\"rate\":0.25}").rate);
        }
    }
}
