using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace RapidRedact
{
    public static class TemplateDdfHelper
    {
        /// <summary>
        /// IgnorePatternWhitespace drops the layout whitespace in the patterns below, so whitespace
        /// in DDF text must be matched by \s. IgnoreCase lets keywords appear in any case.
        /// </summary>
        private const RegexOptions regexOptions = RegexOptions.IgnoreCase
            | RegexOptions.Singleline
            | RegexOptions.IgnorePatternWhitespace;

        public static List<Template> ReadDdf(string filePath)
        {
            // Resolving to a full path first lets GetDirectoryName return the folder even for a
            // bare relative file name.
            filePath = Path.GetFullPath(filePath);
            using (TextReader reader = new StreamReader(filePath))
            {
                string ddfText;
                string folderPath;

                ddfText = reader.ReadToEnd();
                folderPath = Path.GetDirectoryName(filePath);
                return ReadDdf(ddfText, folderPath);
            }
        }

        /// <summary>
        /// Each document block becomes one Template, and text with no document block yields an
        /// empty list. Blocks are matched with [^}]*, so a region's braces cannot hold another
        /// closing brace.
        /// </summary>
        public static List<Template> ReadDdf(string ddfText, string folderPath)
        {
            Regex templateRgx;
            List<Template> ddfTemplates;

            // This is the grammar for a .DDF file, where ? means optional and * means 0 or more:
            //    document = "document" string { region }
            //    region = "region" string ('allpages' | 'pages' sParen  intlist eParen ) 'allimage'? 
            //                     ( ReduceExp  '|' ResizeExp ','? |  ReduceExp  ','? |  ResizeExp ','?) rrredactregion?
            //    rrredactregion = 'rrredactregion' 'elements' *structElement rrhasline? 'end' 'rrredactregion' 
            templateRgx = new Regex(
                // A document, followd by a (quoted) name, and then open curly brace:
                @"
document\s+""(?<Name>[^""]*)""\s+{
    (?<Regions>" +
        // There can be multiple regions, all identified by a quoted name,
        // then a set of pages on which it is to apear.
        // or with the keyword 'allpages' identifying a redaction which will appear on every page.
        // This is followed by a set of image allocation statements defining the region's location and size.
        // At least one of ReduceExp, (ReduceExp | ResizeExp) or ResizeExp must be supplied.
        // The final element is the optional region specific settings.
@"(\s*region\s+""([^""]*)""\s+(allpages|pages\s*{[^}]*})\s*({
        [^}]*
    })
    (\s*rrredactregion" +
            // In addition to the default settings, each redaction may have one or more exemption code structures,
            // and a possible directive to show the exemption code as a line. 
@"[^{]*{
        [^}]*
    },?)?)*)\s*
}", regexOptions);
            ddfTemplates = new List<Template>();
            foreach (Match match in templateRgx.Matches(ddfText))
            {
                Template template;

                template = MakeTemplate(match, folderPath);
                ddfTemplates.Add(template);
            }
            return ddfTemplates;
        }

        private static Template MakeTemplate(Match match, string folderPath)
        {
            string name;
            string exemplarPath;
            string regions;
            Template result;

            name = match.Groups["Name"].Value;
            // The exemplar image is expected beside the DDF file, named as the template name plus
            // ".tif".
            exemplarPath = MakeExemplarPath(folderPath, name);
            result = new Template(Guid.NewGuid(), name, exemplarPath);
            regions = match.Groups["Regions"].Value;
            AddRedactions(result, regions);
            return result;
        }

        private static string MakeExemplarPath(string folderPath, string templateName)
        {
            string fileName;

            fileName = templateName + ".tif";
            return Path.Combine(folderPath, fileName);
        }

        private static void AddRedactions(Template template, string regionsText)
        {
            Regex redactionRgx;

            // See requisite DDF grammar above
            redactionRgx = new Regex(@"
region\s+""(?<Name>[^""]*)""\s+(?<Pages>allpages|pages\s*{[^}]*})\s*({
   (?<Extent>[^}]*)
})
(\s*(?<ExCodes>rrredactregion[^{]*{
    [^}]*
}),?)?
", regexOptions);

            // Regions are parsed again from the Regions capture, so only regions inside a document
            // block are read.
            foreach (Match match in redactionRgx.Matches(regionsText))
            {
                TemplateRedaction redaction;

                redaction = MakeRedaction(match);
                template.Redactions.Add(redaction);
            }
        }

        private static TemplateRedaction MakeRedaction(Match match)
        {
            string name;
            PageSet pages;
            string extent;
            TemplateRedaction result;
            string exCodes;

            name = match.Groups["Name"].Value;
            pages = GetPages(match.Groups["Pages"].Value);
            extent = match.Groups["Extent"].Value;
            result = MakeRedaction(name, pages, extent);
            exCodes = match.Groups["ExCodes"].Value;
            AddExCodes(result, exCodes);
            return result;
        }

        private static PageSet GetPages(string pagesText)
        {
            Regex plainRgx;
            Regex setRgx;
            PageSet result;

            plainRgx = new Regex("allpages", regexOptions);
            // The match is case-insensitive and may occur anywhere in the text, so "allpages"
            // takes precedence over a page list.
            if (plainRgx.IsMatch(pagesText))
            {
                result = PageSet.AllPages;
            }
            else
            {
                setRgx = new Regex(@"pages\s*{(?<PageNums>[^}]*)}", regexOptions);
                result = PageSet.Parse(setRgx.Match(pagesText).Groups["PageNums"].Value);
            }
            return result;
        }

        private static TemplateRedaction MakeRedaction(string name, PageSet pages, string extentText)
        {
            TemplateRedaction result;
            Regex allimageRgx;
            Distance top;
            Distance left;
            Distance width;
            Distance height;

            allimageRgx = new Regex("allimage", regexOptions);
            // An "allimage" anywhere in the extent makes the redaction full-page, and any
            // coordinates are ignored.
            if (allimageRgx.IsMatch(extentText))
            {
                result = new TemplateRedaction(name, pages);
            }
            else
            {
                top = GetDistance("top", extentText);
                left = GetDistance("left", extentText);
                width = GetDistance("width", extentText);
                height = GetDistance("height", extentText);
                // The DDF gives width and height, but the redaction stores edges. A left of 1 and
                // a width of 2 give a right edge of 3.
                result = new TemplateRedaction(name, left, top, left + width, top + height, pages);
            }
            return result;
        }

        private static Distance GetDistance(string name, string extentText)
        {
            Regex rgx;
            string raw;

            // Reads the value after "name =" up to the next comma or whitespace. A missing key
            // passes an empty string to Distance.Parse.
            rgx= new Regex(name + @"\s*=\s*(?<Distance>[^,\s]*),?\s*", regexOptions);
            raw = rgx.Match(extentText).Groups["Distance"].Value;
            return Distance.Parse(raw);
        }

        private static void AddExCodes(TemplateRedaction redaction, string exCodesText)
        {
            Regex exCodeRgx;
            Regex exCodeLineRgx;

            // An exemption code is written as rrexemptioncode "code"; "description", with the
            // semicolon between the two quoted strings.
            exCodeRgx= new Regex(@"rrexemptioncode\s+""(?<Code>[^""]*)"";\s*""(?<Description>[^""]*)""", regexOptions);
            foreach (Match match in exCodeRgx.Matches(exCodesText))
            {
                string code;
                string description;
                ExemptionCode ex;

                code = match.Groups["Code"].Value;
                description = match.Groups["Description"].Value;
                ex = new ExemptionCode(code, description);
                redaction.Add(ex);
            }
            exCodeLineRgx = new Regex("rrhasline", regexOptions);
            // With no rrredactregion block the text is empty, so no codes are added and the line
            // flag is false.
            redaction.ShowExCodeLine = exCodeLineRgx.IsMatch(exCodesText);
        }
    }
}
