/*
 * Exercises GraphicManager's keyed lists: Get makes and keeps an empty list for a new key, Add
 * refuses a key already present, Update replaces a list, and Remove ignores a missing key.
 */
using DrawingTool;
using Xunit;

namespace FenviZo.Tests
{
    public class GraphicManagerTests
    {
        [Fact]
        public void GetAddUpdateRemoveFollowTheirRules()
        {
            var manager = new GraphicManager<string, int>();

            List<int> created = manager.Get("a");
            Assert.Empty(created);
            Assert.Same(created, manager.Get("a"));
            created.Add(1);

            // Get already stored "a", so Add with that key throws.
            Assert.Throws<ArgumentException>(() => manager.Add("a", new List<int> { 1 }));

            manager.Update("a", new List<int> { 2 });
            Assert.Equal(new[] { 2 }, manager.Get("a"));

            manager.Remove("missing");
            Assert.Single(manager.Data);
            manager.Remove("a");
            Assert.Empty(manager.Data);
        }
    }
}
