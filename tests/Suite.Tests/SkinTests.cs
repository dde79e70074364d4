/*
 * Checks that the skin's SkinInfo1 holds the expected name pair and gives back a new array on each
 * read.
 */
using DevExpress.UserSkins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Suite.Tests
{
    public class SkinTests
    {
        [Fact]
        public void SkinInfo1_is_the_name_pair_in_a_fresh_array_on_every_read()
        {
            var skin = new WTVS2013LightSkin();
            var first = skin.SkinInfo1;
            Assert.Equal(new[] { "OBRETIX-VS2013Light", "wt-vs2013light." }, first);
            // Writing to the returned array must not change what later reads return.
            first[0] = "changed";
            Assert.NotSame(first, skin.SkinInfo1);
            Assert.Equal("OBRETIX-VS2013Light", skin.SkinInfo1[0]);
        }
    }
}
