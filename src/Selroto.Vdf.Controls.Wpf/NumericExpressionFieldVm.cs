/*
 * Edits a numeric filter expression that is stored in the field's Value as one string made of an
 * operator symbol and two decimals. Each getter first calls DecodeExpression, so the cached
 * operator and numbers follow any change made to Value elsewhere. Each setter changes one cached
 * part, writes all three back into Value, then raises its change notification. Check selects
 * fields whose XSD type is "numericexpression".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf
{
    public class NumericExpressionFieldVm:FieldVm
    {
        /// <summary>
        /// Maps the display names offered by OperatorsList to the symbols written into Value;
        /// decoding looks up a name by its symbol.
        /// </summary>
        private static IDictionary<string,string> numOperators = new Dictionary<string, string>() 
        {
             {"Equals To", "="},
             {"Bigger Than", ">"},
             {"Smaller Than", "<" },
             {"Between", "~"}
        };
        /// <summary>
        /// These defaults hold until a Value decodes: "Equals To", 0 and 999999.
        /// </summary>
        string numOperator = numOperators.Keys.First();
        decimal value1 = 0.0M;
        decimal value2 = 999999.0M;


        public NumericExpressionFieldVm(FieldVmContext context)
            : base(context)
        {
            // Loads any existing Value over the defaults; a null Value, or one without a ';',
            // leaves the defaults in place.
            DecodeExpression();
        }

        public IList<string> OperatorsList 
        { 
            get
            { 
                return numOperators.Keys.ToList();
            }
        }
        public string Operator
        {
            get
            {
                 DecodeExpression();
                 return numOperator;
            }
            set 
            {
                numOperator = value;
                Value = EncodeExpression();
                FirePropertyChanged("Operator");
                // IsBeetweenView depends on the operator, so the view is told it may have changed
                // too.
                FirePropertyChanged("IsBeetweenView");
            }
        }
        public decimal Value1
        {
            get
            {
                DecodeExpression();
                return value1;
            }
            set 
            {
                value1 = value;
                Value = EncodeExpression();
               FirePropertyChanged("Value1");
            }
        }
        public decimal Value2
        {
            get
            {
                DecodeExpression();
                return value2;
            }
            set 
            {
                value2 = value;
                Value = EncodeExpression();
                FirePropertyChanged("Value2");
            }
        }

        public bool IsBeetweenView
        {
            get 
            {
                // Compares against the fourth key in the listed order, "Between", the only
                // operator whose second number matters to the view.
                var kvp = numOperators.ElementAt(3);
                return numOperator == kvp.Key; 
            }
        }

        /// <summary>
        /// Returns true if the FieldDef of the Field is of type "numericexpression"
        /// </summary>
        /// <param name="field">A Field of a VDF tree.<param>
        /// <returns>true or false.</returns>
        public static bool Check(Field field)
        {
            return field.Definition != null && field.Definition.TypeDef.XsdType == "numericexpression";
        }


        private string EncodeExpression()
        {
            string value = string.Empty;
            numOperators.TryGetValue(numOperator, out value);
            // Stored as "symbol;value1;value2", for example "~;10;20" for Between 10 and 20,
            // formatted in the invariant culture.
            return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", value, value1, value2);
        }

        private bool DecodeExpression()
        {
            if (Value == null)
                return false;
            var separator = new char[] { ';' };
            var lst = Value.Split(separator);
            // Fewer than two parts counts as undecodable, and the cached operator and numbers are
            // kept.
            if (lst.Count() < 2)
                return false;

            string s = lst[0];
            // A symbol not in the table matches no entry, and FirstOrDefault returns a default
            // pair, so numOperator becomes null.
            KeyValuePair<string, string> kvp = numOperators.FirstOrDefault(item => item.Value == s);
            numOperator = kvp.Key;
            value1 = ParseStoredNumber(lst[1]);
            // With only two parts, for example "=;5", value2 keeps its previous value.
            if (lst.Count() > 2)
                value2 = ParseStoredNumber(lst[2]);
            return true;
        }

        /// <summary>
        /// Reads the invariant form first; values stored before in the current culture's form,
        /// such as "10,5", are still read with the current culture.
        /// </summary>
        private static decimal ParseStoredNumber(string text)
        {
            decimal result;
            if (decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                return result;
            // Throws FormatException when the text fits neither the invariant nor the current
            // culture.
            return decimal.Parse(text);
        }
    }
}
