using System;
using Xunit;

namespace RapidRedact.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void PlainTextTargetFindsItsText()
        {
            var target = new PlainTextSearchTarget(Guid.NewGuid(), "secret", false, true, null, false);
            Assert.Single(target.Search("A Secret word, not secrets."));
        }
    }
}
