/*
 * Runs each kind of SearchTarget's Search over sample text and checks which substrings it reports.
 * A shared page string holds one valid example of every pattern next to near misses. The Found
 * helper reduces the results of Search to trimmed matched text, so the assertions compare plain
 * strings. Further tests fix the case and whole-word behaviour of plain text and the case default
 * of custom regexes. Others cover the validity rules for social security, card and tax file
 * numbers, and show that bracketed text finds nothing while its feature is unlicensed.
 */
using System;
using System.Linq;
using Xunit;

namespace RapidRedact.Tests
{
    public class SearchTargetSearchTests
    {
        /// <summary>
        /// Every target under test must pick out exactly its own value from this one string. With
        /// whole-word matching on, "secrets" must not count as "secret", and the other number-like
        /// values must not be claimed by the wrong target.
        /// </summary>
        private const string Page =
            "Secret memo Ref-2024 (not secrets): SSN 123-45-6789, phone 555-123-4567, email jo.smith@example.com, " +
            "card 4111 1111 1111 1111, FIGI 987654324, TFN 123 456 782, [sealed].";

        /// <summary>
        /// Each result exposes a regex Match. Trimming lets expectations be written as the bare
        /// value even if a target's match takes in spaces at its edges.
        /// </summary>
        private static string[] Found(SearchTarget target, string text)
        {
            return target.Search(text).Select(r => r.Match.Value.Trim()).ToArray();
        }

        [Fact]
        public void EachKindOfTargetFindsOnlyItsOwnMatchesOnAPage()
        {
            // The arguments after the text are case sensitivity, whole word, exemption codes and a
            // last flag. So case-insensitive, whole-word "secret" finds only the capitalised first
            // word of the page.
            Assert.Equal(new[] { "Secret" }, Found(new PlainTextSearchTarget(Guid.NewGuid(), "secret", false, true, null, false), Page));
            Assert.Equal(new[] { "Ref-2024" }, Found(new CustomRegexSearchTarget(Guid.NewGuid(), "Refs", @"Ref-\d{4}", null, false), Page));
            Assert.Equal(new[] { "123-45-6789" }, Found(new SocialSecurityNumSearchTarget(Guid.NewGuid(), null, false), Page));
            Assert.Equal(new[] { "555-123-4567" }, Found(new PhoneNumSearchTarget(Guid.NewGuid(), null, false), Page));
            Assert.Equal(new[] { "jo.smith@example.com" }, Found(new EmailAddressSearchTarget(Guid.NewGuid(), null, false), Page));
            // The card number keeps its spaces in the expected value, so the card target matches
            // across space separators rather than only across unbroken digits.
            Assert.Equal(new[] { "4111 1111 1111 1111" }, Found(new CreditCardNumSearchTarget(Guid.NewGuid(), null, false), Page));
            Assert.Equal(new[] { "987654324" }, Found(new FigiCardNumSearchTarget(Guid.NewGuid(), null, false), Page));
            Assert.Equal(new[] { "123 456 782" }, Found(new TaxFileNumSearchTarget(Guid.NewGuid(), null, false), Page));
        }

        [Fact]
        public void PhoneNumberMayHaveItsAreaCodeInBrackets()
        {
            Assert.Equal(new[] { "(555) 867-5309" }, Found(new PhoneNumSearchTarget(Guid.NewGuid(), null, false), "Call (555) 867-5309 now"));
        }

        [Theory]
        [InlineData(false, false, 3)]   // "Secret", "secrets", "SECRET"
        [InlineData(true, false, 1)]    // only "secrets"
        [InlineData(false, true, 2)]    // "Secret", "SECRET"
        public void PlainTextHonoursCaseAndWholeWord(bool caseSensitive, bool wholeWord, int expected)
        {
            // With whole word off, "secret" also matches inside "secrets". That is why the first
            // case counts 3 and the case-sensitive case still finds the lowercase "secrets".
            var target = new PlainTextSearchTarget(Guid.NewGuid(), "secret", caseSensitive, wholeWord, null, false);
            Assert.Equal(expected, target.Search("Secret secrets SECRET").Count());
        }

        [Fact]
        public void WholeWordTargetMayStartOrEndWithASymbol()
        {
            // The target both starts and ends with a symbol. Only the "$100." after "Pay" is
            // reported: "$100.50" is rejected because a digit follows, and "x$100." because a
            // letter comes before it.
            var target = new PlainTextSearchTarget(Guid.NewGuid(), "$100.", false, true, null, false);
            Assert.Equal(new[] { "$100." }, Found(target, "Pay $100. Not $100.50 or x$100."));
        }

        [Fact]
        public void CustomRegexIsCaseSensitiveUnlessToldOtherwise()
        {
            // The five-argument constructor leaves the regex case-sensitive, so only "abbc"
            // matches. Passing false as the extra case argument on the next line makes "ABBC"
            // match too.
            Assert.Single(new CustomRegexSearchTarget(Guid.NewGuid(), "n", "ab+c", null, false).Search("ABBC abbc"));
            Assert.Equal(2, new CustomRegexSearchTarget(Guid.NewGuid(), "n", "ab+c", false, null, false).Search("ABBC abbc").Count());
        }

        [Theory]
        [InlineData("000-12-3456")]   // area 000
        [InlineData("912-34-5678")]   // area 9xx
        [InlineData("123-00-4567")]   // group 00
        [InlineData("123-45-0000")]   // serial 0000
        [InlineData("123-45 6789")]   // separators must agree
        public void SocialSecurityNumberRulesRejectImpossibleNumbers(string text)
        {
            // Each input breaks exactly one rule, and none of them may produce a match.
            Assert.Empty(new SocialSecurityNumSearchTarget(Guid.NewGuid(), null, false).Search(text));
        }

        [Fact]
        public void CardNumbersFailingLuhnAreDropped()
        {
            var card = new CreditCardNumSearchTarget(Guid.NewGuid(), null, false);
            // Doubling every second digit from the left of 4111111111111111 gives 8 plus seven 2s,
            // plus eight undoubled 1s: 8 + 14 + 8 = 30, which is divisible by 10. Ending in 2
            // instead makes the sum 31, so the number is dropped.
            Assert.Empty(card.Search("4111-1111-1111-1112"));
            Assert.Single(card.Search("Amex 3782 822463 10005."));   // odd digit count: doubling starts on the 2nd digit
            var figi = new FigiCardNumSearchTarget(Guid.NewGuid(), null, false);
            // This differs from the page's accepted value 987654324 only in its last digit, so the
            // last digit serves as the check digit.
            Assert.Empty(figi.Search("987654321"));
        }

        [Theory]
        [InlineData("TFN 123 456 782.", "123 456 782")]   // 9 digits, weighted sum divisible by 11
        [InlineData("TFN 12 345 677.", "12 345 677")]     // 8-digit form
        [InlineData("TFN 112345677.", "112345677")]       // "1" followed by a valid 8-digit number
        [InlineData("TFN 123 456 789.", null)]            // bad check digit
        public void TaxFileNumbersNeedValidCheckDigits(string text, string expected)
        {
            // A null expectation becomes an empty array, meaning the target must report nothing.
            var found = Found(new TaxFileNumSearchTarget(Guid.NewGuid(), null, false), text);
            Assert.Equal(expected == null ? new string[0] : new[] { expected }, found);
        }

        [Fact]
        public void BracketedTextFindsNothingWithoutLicenceButItsRegexTakesTheInnerText()
        {
            // Round brackets are requested, so the square-bracketed "[this]" must be ignored.
            var target = new BracketedTextSearchTarget(Guid.NewGuid(), Settings.BracketTypes.Round);
            const string text = "keep [this] but (hide me) and (this)";

            Assert.False(Feature.BracketedText.Licensed);
            // Search yields nothing while the feature is unlicensed, even though the target's
            // regex would match.
            Assert.Empty(target.Search(text));

            // Using the regex directly shows what a licensed search would find: the text between
            // the brackets, without the brackets themselves.
            var inner = target.TargetRegex.Matches(text).Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value);
            Assert.Equal(new[] { "hide me", "this" }, inner);
            // The constructor refuses the Unknown bracket type, so a target cannot exist without a
            // concrete bracket pair.
            Assert.Throws<ArgumentOutOfRangeException>(() => new BracketedTextSearchTarget(Guid.NewGuid(), Settings.BracketTypes.Unknown));
        }
    }
}
