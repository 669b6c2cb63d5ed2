/*
 * Validation rules for text typed into bound WPF controls. Each rule turns its input into text or
 * a number, checks it against a length range, a numeric range or a set of forbidden characters,
 * and returns a ValidationResult. The range and number messages are read from application
 * resources under the keys NotRange and MustNumber, so those keys must exist or FindResource
 * throws.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace IrAnalysisTools
{
    /// <summary>
    /// Length is measured as a byte count, not a character count: Encoding.Default turns the text
    /// into bytes, so a character that encodes to several bytes uses up several units of the
    /// allowed range.
    /// </summary>
    public class LengthValidationRule : ValidationRule
    {
        private double _min;
        private double _max;

        /// <summary>
        /// Min and Max both start at 0, so unless they are set, any non-empty text fails.
        /// </summary>
        public double Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public double Max
        {
            get { return _max; }
            set { _max = value; }
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string text = value.ToString();
            byte[] bytes = Encoding.Default.GetBytes(text);
            if (bytes.Length < Min || bytes.Length > Max)
            {
                // The message is the NotRange resource text followed by the bounds; for example,
                // Min 1 and Max 20 gives that text followed by "1 - 20.".
                return new ValidationResult(false, Application.Current.FindResource("NotRange").ToString() + Min + " - " + Max + ".");
            }
            return ValidationResult.ValidResult;
        }
    }
    public class DigitValidationRule : ValidationRule
    {
        public double Min { get; set; }
        /// <summary>
        /// Min defaults to 0, so negative numbers fail unless Min is set lower; Max defaults to
        /// double.MaxValue, which leaves no upper bound.
        /// </summary>
        public double Max { get; set; } = double.MaxValue;
        public bool IsNull { get; set; }
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            double result;
            // This overload parses with the thread's current culture, not the cultureInfo
            // argument, so the decimal separator follows the system setting.
            if (!double.TryParse((string)value, out result))
            {
                // Blank input passes only when IsNull is true; otherwise it fails with the
                // MustNumber message like any other unparsable text.
                if (IsNull && string.IsNullOrWhiteSpace((string)value))
                {
                    return new ValidationResult(true, null);
                }
                return new ValidationResult(false, Application.Current.FindResource("MustNumber").ToString());
            }
            if (result < Min || result > Max)
            {
                return new ValidationResult(false, Application.Current.FindResource("NotRange").ToString() + Min + " - " + Max + ".");
            }
            return new ValidationResult(true, null);
        }
    }
    public class ExcludeValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string text = value.ToString();
            // Empty or whitespace-only text passes, even though a space inside other text is
            // rejected.
            if (!string.IsNullOrWhiteSpace(text))
            {
                // Any single one of these characters fails the whole text, including a plain space
                // and the full-width yen sign.
                if (text.Contains("\\")
                 || text.Contains("/")
                 || text.Contains(":")
                 || text.Contains("*")
                 || text.Contains("?")
                 || text.Contains("\"")
                 || text.Contains("'")
                 || text.Contains("<")
                 || text.Contains(">")
                 || text.Contains("|")
                 || text.Contains(" ")
                 || text.Contains("#")
                 || text.Contains("$")
                 || text.Contains("%")
                 || text.Contains("~")
                 || text.Contains("&")
                 || text.Contains("(")
                 || text.Contains(")")
                 || text.Contains("^")
                 || text.Contains("!")
                 || text.Contains("￥"))
                {
                    return new ValidationResult(false, "不能包含下列任何字符空格\\/:*?<>|~#$%^&()!￥'\"");
                }
            }
            return new ValidationResult(true, null);
        }
    }
}
