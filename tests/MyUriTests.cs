/*
 * Tests MyUri host handling and how it builds follow-up URLs.
 */
using Xunit;

namespace PriroTia.Tests
{
    public class MyUriTests
    {
        [Fact]
        public void ChineseHostBecomesPunycodeAndRedirectsResolve()
        {
            MyUri uri = new MyUri("http://下载.ctfile.com:8080/u/1?a=中");
            uri.DealCnHost();
            // Only the non-ASCII host label becomes punycode; the port, path and non-ASCII query
            // character stay as written.
            Assert.Equal("http://xn--ghq880n.ctfile.com:8080/u/1?a=中", uri.ToString());
            uri = new MyUri("http://down.ctfile.com/dir/index.php");
            uri.DealCnHost();
            Assert.Equal("http://down.ctfile.com/dir/index.php", uri.ToString());
            // A relative target replaces the last path segment, index.php, of the current URL.
            Assert.Equal("http://down.ctfile.com/dir/a.php?x=1", uri.GetNewUrl("a.php?x=1"));
            Assert.Equal("http://home.ctfile.com/", uri.GetNewUrl("http://home.ctfile.com/"));
        }
    }
}
