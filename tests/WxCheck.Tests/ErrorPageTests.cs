/*
 * Starts the whole app in memory through WebApplicationFactory and requests the error page
 * directly, checking it answers 200, forbids caching with no-store, and renders a nonempty request
 * ID.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace WxCheck.Tests
{
    public class ErrorPageTests
    {
        [Fact]
        public async Task ErrorPageShowsRequestIdUncached()
        {
            using var factory = new WebApplicationFactory<Program>();
            var response = await factory.CreateClient().GetAsync("/Home/Error");

            Assert.Equal(200, (int)response.StatusCode);
            Assert.Contains("no-store", response.Headers.CacheControl?.ToString());
            Assert.Matches("<strong>Request ID:</strong> <code>[^<]+</code>", await response.Content.ReadAsStringAsync());
        }
    }
}
