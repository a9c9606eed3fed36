// Stand-in for OCL_Trapeze's page annotations: RR_Annotation, RR_RectangleAnnotation (a coloured
// rectangle), RR_RectangleRedactionAnnotation (a redaction, drawn and burnt in as a filled black
// rectangle), PageAnnotations (one page's annotations) and TrapezeExemptionCodes (the exemption codes
// shown on a redaction). The stand-in keeps a page's annotations in a private TIFF tag (one text line each).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace OCL_Trapeze
{
    public abstract class RR_Annotation
    {
        /// <summary>Named properties a redaction can carry.</summary>
        public enum Properties
        {
            Name,
            RedactionId,
            TargetId,
            RedactionTargetId
        }

        /// <summary>The annotation group page numbers are drawn in.</summary>
        public const string pageNumberGroup = "PageNumbers";

        private readonly Dictionary<Properties, string> properties = new Dictionary<Properties, string>();

        protected RR_Annotation(WinRect rect, string type)
        {
            Rect = rect;
            Type = type ?? "";
        }

        /// <summary>Where the annotation is on the page, in pixels.</summary>
        public WinRect Rect { get; internal set; }

        /// <summary>What made the annotation, e.g. a redaction source or "NonText".</summary>
        public string Type { get; }

        public void SetProperty(Properties property, string value)
        {
            properties[property] = value;
        }

        public string GetProperty(Properties property)
        {
            return properties.TryGetValue(property, out string value) ? value : null;
        }

        #region Stand-in storage format

        internal static byte[] Serialize(IEnumerable<RR_Annotation> annotations)
        {
            var text = new StringBuilder();
            foreach (RR_Annotation annotation in annotations)
            {
                var fields = new List<string>
                {
                    annotation is RR_RectangleRedactionAnnotation ? "R" : "A",
                    annotation.Rect.Left.ToString(CultureInfo.InvariantCulture),
                    annotation.Rect.Top.ToString(CultureInfo.InvariantCulture),
                    annotation.Rect.Right.ToString(CultureInfo.InvariantCulture),
                    annotation.Rect.Bottom.ToString(CultureInfo.InvariantCulture),
                    annotation.Type,
                    string.Join(";", annotation.properties.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? "")))
                };
                if (annotation is RR_RectangleRedactionAnnotation redaction)
                {
                    fields.Add(redaction.ExemptionCodes.ShowLine ? "1" : "0");
                    fields.Add(string.Join(";", redaction.ExemptionCodes.Codes.Select(c =>
                        Uri.EscapeDataString(c.Key) + "=" + Uri.EscapeDataString(c.Value ?? ""))));
                }
                else if (annotation is RR_RectangleAnnotation rectangle)
                {
                    fields.Add(((int)rectangle.BackColour).ToString(CultureInfo.InvariantCulture));
                    fields.Add(rectangle.Text);
                }
                text.AppendLine(string.Join("\t", fields.Select(Uri.EscapeDataString)));
            }
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        internal static PageAnnotations Deserialize(byte[] data)
        {
            var result = new PageAnnotations();
            if (data == null)
                return result;
            foreach (string line in Encoding.UTF8.GetString(data).Split('\n'))
            {
                string[] f = line.TrimEnd('\r').Split('\t').Select(Uri.UnescapeDataString).ToArray();
                if (f.Length < 9)
                    continue;
                var rect = new WinRect(int.Parse(f[1], CultureInfo.InvariantCulture), int.Parse(f[2], CultureInfo.InvariantCulture),
                    int.Parse(f[3], CultureInfo.InvariantCulture), int.Parse(f[4], CultureInfo.InvariantCulture));
                RR_Annotation annotation;
                if (f[0] == "R")
                {
                    var codes = new TrapezeExemptionCodes { ShowLine = f[7] == "1" };
                    foreach (string pair in f[8].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] kv = pair.Split('=');
                        codes.Codes.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(kv[0]),
                            kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : ""));
                    }
                    annotation = new RR_RectangleRedactionAnnotation(rect, f[5], codes, codes.Codes.Count);
                }
                else
                {
                    annotation = new RR_RectangleAnnotation(rect, f[5], f[8])
                    {
                        BackColour = (TrapezeColour)int.Parse(f[7], CultureInfo.InvariantCulture)
                    };
                }
                foreach (string pair in f[6].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = pair.Split('=');
                    if (Enum.TryParse(kv[0], out Properties property))
                        annotation.SetProperty(property, kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "");
                }
                result.Add(annotation);
            }
            return result;
        }

        #endregion
    }

    /// <summary>A rectangle drawn over the page, filled with <see cref="BackColour"/> (see-through) if it has one.</summary>
    public class RR_RectangleAnnotation : RR_Annotation
    {
        public RR_RectangleAnnotation(WinRect rect, string type, string text)
            : base(rect, type)
        {
            Text = text ?? "";
        }

        public string Text { get; }

        public TrapezeColour BackColour { get; set; } = TrapezeColour.NoColour;
    }

    /// <summary>A redaction: shown as a filled black rectangle and burnt into the page when the document is saved.</summary>
    public class RR_RectangleRedactionAnnotation : RR_Annotation
    {
        public RR_RectangleRedactionAnnotation(WinRect rect, string redactionType, TrapezeExemptionCodes exemptionCodes,
            int exemptionCodeCount)
            : base(rect, redactionType)
        {
            ExemptionCodes = new TrapezeExemptionCodes { ShowLine = exemptionCodes?.ShowLine ?? false };
            if (exemptionCodes != null)
                ExemptionCodes.Codes.AddRange(exemptionCodes.Codes.Take(exemptionCodeCount));
        }

        /// <summary>A copy of the codes given, so the caller may dispose its own.</summary>
        public TrapezeExemptionCodes ExemptionCodes { get; }
    }

    /// <summary>The annotations of one page.</summary>
    public class PageAnnotations : List<RR_Annotation>
    {
    }

    /// <summary>The exemption codes of a redaction, as code/description pairs, and whether to draw the line under them.</summary>
    public sealed class TrapezeExemptionCodes : IDisposable
    {
        public bool ShowLine { get; set; }

        /// <summary>Key: the code; value: its description.</summary>
        public List<KeyValuePair<string, string>> Codes { get; } = new List<KeyValuePair<string, string>>();

        public void Dispose()
        {
        }
    }
}
