/*
 * Checks page-set and distance parsing as behaviour. Page lists parse, print and compare, and bad
 * lists are refused. Page numbers in any order merge into sorted ranges. Distances convert between
 * units, add, subtract and turn into pixels. Numbers parse the same under any culture, and every
 * unit's printed form parses back.
 */
using System;
using System.Globalization;
using System.Linq;
using OCL_Trapeze;
using Xunit;

namespace RapidRedact.Tests
{
    public class PageSetTests
    {
        [Fact]
        public void PageListParsesIntoRangesThatIncludeTheRightPages()
        {
            PageSet pages = PageSet.Parse("15, 43 - 48,96");

            Assert.Equal(PageSetTypes.Custom, pages.Type);
            // Pages 1 to 100 that the set includes are 15, 43 to 48 and 96. Dropping 44 to 47
            // leaves { 15, 43, 48, 96 }, which checks both ends of the range and the single pages.
            Assert.Equal(new[] { 15, 43, 48, 96 }, Enumerable.Range(1, 100).Where(pages.IncludesPage).Where(p => p < 44 || p > 47));
            // One past the end of 43-48 is outside the set.
            Assert.False(pages.IncludesPage(49));
            // Printing normalises the spacing to "number, first-last", whatever the input had.
            Assert.Equal("15, 43-48, 96", pages.ToString());
            // What ToString prints parses back to an equivalent set.
            Assert.Equal(true, PageSet.Parse(pages.ToString()).IsEquivalentTo(pages));
            // The range differs by one page, so the sets are not equivalent.
            Assert.Equal(false, PageSet.Parse("15, 43-47, 96").IsEquivalentTo(pages));
            // Two named sets of different types are not equivalent.
            Assert.Equal(false, PageSet.EvenPages.IsEquivalentTo(PageSet.OddPages));
        }

        /// <summary>
        /// Named sets are recognised whatever the letter case. Page 7 tells odd pages from even,
        /// and page 8 tells even from odd.
        /// </summary>
        [Theory]
        [InlineData("every page", PageSetTypes.All, true, true)]
        [InlineData("EVEN-NUMBERED PAGES", PageSetTypes.Even, false, true)]
        [InlineData("Odd-numbered pages", PageSetTypes.Odd, true, false)]
        public void NamedPageSetsParseWhateverTheCase(string text, PageSetTypes type, bool includes7, bool includes8)
        {
            PageSet pages = PageSet.Parse(text);

            Assert.Equal(type, pages.Type);
            Assert.Equal((includes7, includes8), (pages.IncludesPage(7), pages.IncludesPage(8)));
        }

        [Fact]
        public void BadPageListsAndRangesAreRefused()
        {
            // Text that isn't numbers, commas and dashes makes Parse throw TemplateException.
            Assert.Throws<TemplateException>(() => PageSet.Parse("pages 3 to 5"));
            Assert.Throws<ArgumentNullException>(() => PageSet.Parse(null));
            // A named set such as AllPages refuses extra ranges with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => PageSet.AllPages.Add(new PageRange(2)));
            // Page numbers start at 1, so a range starting at 0 is refused.
            Assert.Throws<ArgumentException>(() => new PageRange(0, 3));
            // A range whose first page is after its last is refused.
            Assert.Throws<ArgumentException>(() => new PageRange(5, 3));
        }

        [Fact]
        public void PageListIsReadWholeOrRefused()
        {
            // Spaces around numbers, dashes and commas are ignored.
            Assert.Equal("2-4, 7", PageSet.Parse(" 2 - 4 ,7").ToString());
            // TryParse reports leading words by returning false instead of throwing.
            Assert.False(PageSet.TryParse("abc 3, 4", out _));
            // A reversed range makes TryParse return false as well.
            Assert.False(PageSet.TryParse("3-1", out _));
        }

        [Fact]
        public void PageNumbersCollapseIntoSortedRanges()
        {
            // 3 before 5; 4 joins 3 and 5; 2 extends the start; 4 again is inside; 9 after; 7 before 9; 8 joins 7 and 9
            var ranges = new PageNumsAsRanges(new[] { 5, 3, 4, 2, 4, 9, 7, 8 }).PageRanges;

            // Each tuple is (First, Last, PageCount): 2 to 5 holds 4 pages and 7 to 9 holds 3, and
            // the repeated 4 adds nothing.
            Assert.Equal(new[] { (2, 5, 4), (7, 9, 3) }, ranges.Select(r => (r.First, r.Last, r.PageCount)));
        }
    }

    public class DistanceTests
    {
        [Fact]
        public void DistancesParseConvertAddAndBecomePixels()
        {
            // The number and unit text split into Value and Unit.
            Distance d = Distance.Parse("25.4 mm");

            Assert.Equal((25.4, Units.Millimetre), (d.Value, d.Unit));
            // 25.4 mm is exactly one inch, compared to 6 decimal places.
            Assert.Equal(1.0, d.ToUnit(Units.Inch), 6);
            Assert.Equal("25.4 mm", d.ToString());
            // At 300 pixels per inch (numerator 300, denominator 1), one inch is 300 pixels.
            Assert.Equal(300, d.ToPixels(new TiffDocument.ResolutionScale { unit = Units.Inch, numerator = 300, denominator = 1 }));

            // The sum keeps the left operand's unit: 1 in + 2.54 cm (1 in) = 2 in. Rounding
            // absorbs floating-point error from the conversion.
            Distance sum = Distance.Parse("1 in") + Distance.Parse("2.54 centimeters");
            Assert.Equal((2.0, Units.Inch), (Math.Round(sum.Value, 6), sum.Unit));
            // 1 ft − 6 in (0.5 ft) = 0.5 ft, again in the left operand's unit.
            Distance difference = Distance.Parse("1 ft.") - Distance.Parse("6\"");
            Assert.Equal((0.5, Units.Foot), (Math.Round(difference.Value, 6), difference.Unit));

            CultureInfo culture = CultureInfo.CurrentCulture;
            // The culture is switched so the next parse proves "25.4" is read with a decimal point
            // whatever the current culture is.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a comma for the decimal separator
            try
            {
                Assert.Equal(25.4, Distance.Parse("25.4 mm").Value);
            }
            finally
            {
                // The culture is put back even if the assert fails, so later tests on this thread
                // don't run under it.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void EveryUnitPrintsAsTextThatParsesBack()
        {
            // Only units from Point upward are tried. Distinct drops repeats when two enum names
            // share a value.
            foreach (Units unit in Enum.GetValues(typeof(Units)).Cast<Units>().Where(u => u >= Units.Point).Distinct())
            {
                var d = new Distance(2.5, unit);
                Distance back = Distance.Parse(d.ToString());
                Assert.Equal((2.5, unit), (back.Value, back.Unit));
            }
        }

        [Theory]
        [InlineData(" 12 ", Units.Point, true)]         // no unit given: the default applies
        [InlineData("12", Units.None, false)]           // no unit and no default
        [InlineData("1.2.3 mm", Units.Point, false)]    // unit recognised, number not
        public void DistancesWithoutAUnitOrNumberNeedADefaultOrFail(string text, Units defaultUnit, bool ok)
        {
            Distance d;
            // The third argument is the unit used when the text has none. Units.None means there
            // is no default.
            Assert.Equal(ok, Distance.TryParse(text, out d, defaultUnit));
            if (ok)
                Assert.Equal((12.0, defaultUnit), (d.Value, d.Unit));
        }
    }
}
