/*
 * Checks MultiValueDictionary, which maps each key to a HashSet of values. Keys come from a
 * collection initializer or the indexer. Remove(key) drops a whole key, and Remove(key, value)
 * drops one value. The key itself disappears once its set is empty.
 */
using System.Collections.Generic;
using NUnit.Framework;
using CYTEREN.Utils;

namespace CYTEREN.Domain.UnitTests
{
    [TestFixture]
    public class MultiValueDictionaryTests
    {
        [Test]
        public void TestMultiValueDictionary()
        {
            MultiValueDictionary<int, string> TestClass = new MultiValueDictionary<int, string>
            {
                {1, new HashSet<string>{"one", "two", "three" }}
            };
            // The indexer adds new keys here; with the initializer entry that makes three keys.
            TestClass[2] = new HashSet<string> { "blue", "yellow" };
            TestClass[3] = new HashSet<string> { "on", "off" };

            Assert.AreEqual(3, TestClass.Keys.Count);
            Assert.IsTrue(TestClass.ContainsKey(1));
            Assert.IsTrue(TestClass.ContainsKey(2));
            Assert.IsTrue(TestClass.ContainsKey(3));

            TestClass.Remove(3);
            Assert.AreEqual(2, TestClass.Keys.Count);
            Assert.IsFalse(TestClass.ContainsKey(3));

            // Removing "blue" leaves "yellow", so key 2 stays; removing "yellow" empties the set
            // and the key goes with it.
            TestClass.Remove(2, "blue");
            Assert.IsTrue(TestClass.ContainsKey(2));

            TestClass.Remove(2, "yellow");
            Assert.IsFalse(TestClass.ContainsKey(2));
            Assert.AreEqual(1, TestClass.Keys.Count);

            HashSet<string> value;

            // Key 1 was never touched, so all three of its initial values are still in the set.
            Assert.IsTrue(TestClass.TryGetValue(1, out value));
            Assert.IsNotNull(value);
            Assert.AreEqual(3, value.Count);
        }
    }

}
